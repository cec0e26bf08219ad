/*
 * Node of a model, holding a position, an index, displacement and rotation vectors and a
 * three-entry stress array, with setters from raw arrays, an index lookup in a point list and a
 * deep clone.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Rhino.Collections;

using BATS.Interfaces;

namespace BATS
{
  [Serializable]
  public class Node : IDeepCloneable<Node>
  {
    public Node() { }

    // Nodal Constructors

    public Node(Point3d Point)
    {
      this.Point = Point;
    }
    public Node(Point3d Point, int Index)
    {
      this.Point = Point;
      this.Index = Index;
      haveRot = 0;
    }
    public Node(int Index)
    {
      this.Index = Index;
    }
    public Point3d Point { get; set; }
    public Point3d RefPoint { get; set; }

    public int Index { get; set; }

    public int StripIndex { get; set; }

    public int haveRot = 0;

    public double[] NodalStress = new double[3];

    /// <summary>
    /// Mohr's circle with NodalStress read as [sx, sy, txy]: centre (sx+sy)/2 and radius
    /// sqrt(((sx-sy)/2)^2 + txy^2), giving [centre+radius, centre-radius]. For [3, 1, 0] this gives
    /// [3, 1]; for [0, 0, 2] it gives [2, -2].
    /// </summary>
    public double[] NodalPrincipalStresses
    {
      get
      {
        var sm = 0.5 * (NodalStress[0] + NodalStress[1]);
        var df = Math.Sqrt(Math.Pow(0.5 * (NodalStress[0] - NodalStress[1]), 2d) + Math.Pow(NodalStress[2], 2d));

        var s1 = sm + df;
        var s2 = sm - df;
        return new[] { s1, s2 };
      }
    }
    public Vector3d PrincipalStress1 { get; set; }

    public Vector3d PrincipalStress2 { get; set; }

    public Vector3d Displacement { get; set; }

    public Vector3d Rotation { get; set; }

    public void setNodalStress(double[] ns)
    {
      // Stores the caller's array itself, so later writes to that array show up in this node.
      NodalStress = ns;
    }
    public void setDisplacement(double[] u)
    {
      Displacement = new Vector3d(u[0], u[1], u[2]);
    }

    public void setCoord(double[] u)
    {
      Point = new Point3d(u[0], u[1], u[2]);
    }
    public void setCoord(Point3d u)
    {
      Point = u;
    }

    // Function to get index of node in a point3dlist
    public void SetIndex(Point3dList nodes, double tol)
    {
      // Index changes only when the nearest listed point lies closer than tol; otherwise it keeps
      // its old value.
      var ind = Point3dList.ClosestIndexInList(nodes, Point);
      if (Point.DistanceTo(nodes[ind]) < tol)
      {
        Index = ind;
      }
    }

    public virtual Node DeepClone()
    {
      // The clone gets a new NodalStress array, so writing into one copy's array does not reach
      // the other.
      return new Node
      {
        Point = new Point3d(Point),
        Index = Index,
        Rotation = Rotation,
        Displacement = Displacement,
        haveRot = haveRot,
        NodalStress = NodalStress.Select(x => x).ToArray()
      };
    }

    public void setRotation(double[] rot)
    {
      Rotation = new Vector3d(rot[0], rot[1], rot[2]);
    }
  }
}
