/*
 * Grasshopper component that gives each mesh face a unit fiber direction and an angle, starting
 * from a given angle on face 0 and carrying the direction across shared edges. It first builds
 * per-face vertex lists, per-face edges and a vertex-to-faces map, and from these a face adjacency
 * list. A breadth-first pass over that adjacency rotates the parent face's direction about the
 * shared edge into each newly reached face's plane. It then measures the angle from that face's
 * first edge, and outputs both as lists indexed by face.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


using Grasshopper.Kernel;
using Rhino.Geometry;



namespace BATS
{
  class FiberOrientation : GH_Component
  {

    public FiberOrientation()
      : base("FiberOrientation", "FiberOrient", "Defines the fiber orientation of a MembraneMesh based on a start direction", "BATS", "1.Assembly")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
      pManager.AddNumberParameter("theta", "t", "theta", GH_ParamAccess.item, (Math.PI / 4));
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.Register_VectorParam("Ed", "Ed", "Ed", GH_ParamAccess.list);
      pManager.Register_DoubleParam("thetas", "rs", "", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Defining variables
      var inMesh = new Mesh();
      double start_angle = 0;

      if (!DA.GetData(0, ref inMesh) || inMesh.Faces.Count == 0) return;
      DA.GetData(1, ref start_angle);

      List<List<int>> faces = new List<List<int>>();
      List<List<int>> vert_faces;

      var angs = new double[inMesh.Faces.Count];
      var Deds = new Vector3d[inMesh.Faces.Count];
      angs[0] = start_angle;

      // vert_faces[v] lists every face index that uses vertex v; it is filled in the face loop
      // below and lets the neighbour search look only at the faces around one vertex.
      vert_faces = new List<List<int>>();
      for (int i = 0; i < inMesh.Vertices.Count; i++)
      {
        vert_faces.Add(new List<int>());
      }

      List<List<List<int>>> face_edges = new List<List<List<int>>>();
      List<List<int>> face_neighbours = new List<List<int>>();
      int x = 0;
      // Unifying normals before any FaceNormals lookup keeps the neighbour planes built from those
      // normals below facing the same way as their parents'.
      inMesh.UnifyNormals();
      foreach (var f in inMesh.Faces)
      {
        // A quad keeps its fourth vertex, so its edges are AB, BC, CD and DA.
        faces.Add(Utils.VerticesfromFace(f).ToList());
        var edges = new List<List<int>>();
        for (int k = 0; k < faces[x].Count; k++)
          edges.Add(new List<int> { faces[x][k], faces[x][(k + 1) % faces[x].Count] });
        face_edges.Add(edges);
        foreach (var v in faces[x]) vert_faces[v].Add(x);
        x++;
      }
      x = 0;
      // A face counts as a neighbour of face x when it holds both ends A and B of one of x's
      // edges; it is found by scanning the faces around A for B. Repeats are harmless because the
      // processed check below skips them.
      foreach (var face in face_edges)
      {
        var temp_ngb = new List<int>();
        foreach (var ngb in face)
        {
          var A = ngb[0];
          var B = ngb[1];
          foreach (var near_face in vert_faces[A])
          {
            var AB_found = false;
            if (near_face != x)
            {
              for (int y = 0; y < faces[near_face].Count; y++)
              {
                if (faces[near_face][y] == B)
                {
                  AB_found = true;
                }
              }
              if (AB_found)
              {
                temp_ngb.Add(near_face);
              }
            }
          }
        }
        x++;
        face_neighbours.Add(temp_ngb);
      }

      // Beginning of cycle

      int n = 1;
      var Processedfaces = new List<int>();
      Processedfaces.Add(0);
      var ProcessingQueue = new List<int>();
      ProcessingQueue.Add(0);
      var tempQueue = new List<int>();

      // Face 0's direction is its first edge, vertex 0 to 1, rotated by the start angle about its
      // normal; with the default pi/4 it lies 45 degrees from that edge within the face.
      var AB = new Vector3d(inMesh.Vertices[faces[0][1]] - inMesh.Vertices[faces[0][0]]);
      AB.Rotate(angs[0], inMesh.FaceNormals[0]);
      AB.Unitize();
      Deds[0] = AB;
      // Breadth-first spread from face 0, until every face is reached or no new face is; faces
      // that cannot be reached keep angle 0 and a zero vector.
      while (n < inMesh.Faces.Count && ProcessingQueue.Count > 0)
      {
        tempQueue = new List<int>();
        foreach (int face in ProcessingQueue)
        {

          var AB_ = new Vector3d(inMesh.Vertices[faces[face][1]] - inMesh.Vertices[faces[face][0]]);
          AB_.Unitize();
          var f_normal = new Vector3d(inMesh.FaceNormals[face]);
          var AB_x_normal = Vector3d.CrossProduct(AB_, f_normal);

          var Ed_from = Deds[face];
          foreach (int near_face in face_neighbours[face])
          {
            if (!Processedfaces.Contains(near_face))
            {

              n++;

              int c1_neighbourg = 0;
              int c2_neighbourg = 0;
              int count_vert = 0;
              // Collects the vertices the two faces share: c1 takes the first match and c2 the
              // last, in the parent face's vertex order.
              for (int i = 0; i < faces[face].Count; i++)
              {
                for (int j = 0; j < faces[near_face].Count; j++)
                {
                  if (faces[face][i] == faces[near_face][j])
                    if (count_vert == 0)
                    {
                      c1_neighbourg = faces[face][i];
                      count_vert++;
                    }
                    else
                    {
                      c2_neighbourg = faces[face][i];
                    }
                }
              }
              count_vert = 0;


              Vector3d x_vector;
              Vector3d y_vector;
              Vector3d z_vector;

              Vector3d ym;
              Vector3d zm;


              Vector3d xp;
              Vector3d yp;

              // The parent frame has x along the shared edge and y in the parent's plane; the
              // neighbour frame keeps that x with y in the neighbour's plane, so PlaneToPlane
              // between them rotates the parent's direction about the shared edge into the
              // neighbour's plane.
              x_vector = new Vector3d(inMesh.Vertices[c2_neighbourg] - inMesh.Vertices[c1_neighbourg]);
              x_vector.Unitize();
              y_vector = Vector3d.CrossProduct(f_normal, x_vector);
              z_vector = new Vector3d(x_vector);

              zm = new Vector3d(inMesh.FaceNormals[near_face]);
              ym = Vector3d.CrossProduct(zm, z_vector);


              // xp and yp are the neighbour's in-plane reference axes: xp along its first edge and
              // yp = xp x normal.
              xp = new Vector3d(inMesh.Vertices[faces[near_face][1]] - inMesh.Vertices[faces[near_face][0]]);
              xp.Unitize();
              yp = Vector3d.CrossProduct(xp, zm);
              yp.Unitize();

              var dx = Vector3d.Multiply(0.5, new Vector3d(inMesh.Vertices[c2_neighbourg] - inMesh.Vertices[c1_neighbourg]));
              var or = Transform.Translation(dx);
              var O = new Point3d(inMesh.Vertices[c1_neighbourg]);
              O.Transform(or);

              Point3d Origin = new Point3d(0, 0, 0);
              Plane plane = new Plane(Origin, x_vector, y_vector);
              Plane planem = new Plane(Origin, z_vector, ym);


              var Ed_ = Ed_from;
              var m1 = Transform.PlaneToPlane(plane, planem);
              Ed_.Transform(m1);
              Ed_.Unitize();


              var angle_x_p = Vector3d.Multiply(-Ed_, yp);
              var angle_y_p = Vector3d.Multiply(Ed_, xp);

              Deds[near_face] = Ed_;

              // With Ed = cos(a) xp + sin(a) (normal x xp), Ed·xp = cos(a) and -Ed·yp = sin(a), so
              // Atan2 returns a in (-pi, pi]; a direction equal to xp gives 0, matching how face
              // 0's angle is measured.
              angs[near_face] = Math.Atan2(angle_x_p, angle_y_p);

              // Marking the face as soon as it is reached stops a later parent in the same wave
              // from overwriting its direction.
              Processedfaces.Add(near_face);
              tempQueue.Add(near_face);
            }
          }


        }
        ProcessingQueue.Clear();
        ProcessingQueue = tempQueue;
      }
      DA.SetDataList(0, new List<Vector3d>(Deds));
      DA.SetDataList(1, new List<double>(angs));

    }
    protected override Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("06e7962e-7b4b-44b0-a919-14ad1cfd7e45");
  }

}
