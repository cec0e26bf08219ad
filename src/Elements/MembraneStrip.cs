/*
 * Flattens a strip of membrane elements. The in-place mesh is projected onto a fitting plane, the
 * membranes' nodes take the projected positions, and a model built from the flat mesh is solved.
 * FlattenStrip drives this: BoxPlaneAligned supplies the plane when none is set, and
 * ToFlatteningModel builds the model with two supports. SolveFlattening runs the model in the
 * plane's frame and writes the solved positions into MeshFlattened. Vertex indices tie these steps
 * together, so the in-place and flattened meshes must keep the same vertex count and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoOBBComputation;
using BATS.Interfaces;

namespace BATS.Elements
{
    /// <summary>
    /// Class to process membrane strips
    /// </summary>
    public class MembraneStrip : IDeepCloneable<MembraneStrip>
    {
        public double[][] FaceStress { get; set; }
        public Mesh MeshInPlace { get; set; } = new Mesh();
        public Mesh MeshFlattened { get; set; } = new Mesh();
        public Box MeshBox { get; set; } = Box.Empty;
        /// <summary>
        /// Plane.Unset marks the plane as not computed; FlattenStrip computes it once and reuses it
        /// on later calls.
        /// </summary>
        public Plane MeshPlane { get; set; } = Plane.Unset;

        /// <summary>
        /// Each membrane's RefNodes index vertices of the in-place mesh.
        /// </summary>
        public Dictionary<Guid, Membrane> membranes = new Dictionary<Guid, Membrane>();

        public string stripID { get; set; }
        public Materials.Material material { get; set; }
        public CrosSec.CroSec_Plane crosec { get; set; }

        /// <summary>
        /// Null until ToFlatteningModel has run.
        /// </summary>
        public Model FlatteningModel;

        public MembraneStrip(Mesh inplaceMesh, string id, Materials.Material material, CrosSec.CroSec_Plane crosec)
        {
            this.MeshInPlace = inplaceMesh;
            this.stripID = id;
            this.material = material;
            this.crosec = crosec;
        }


        public MembraneStrip DeepClone()
        {
            var copy = new MembraneStrip(MeshInPlace.DuplicateMesh(),stripID,material.DeepClone(),(CrosSec.CroSec_Plane)crosec.DeepClone());
            copy.membranes = membranes.ToDictionary(x => x.Key, x => (Membrane)x.Value.DeepClone());
            copy.MeshFlattened = MeshFlattened.DuplicateMesh();
            copy.MeshPlane = new Plane(MeshPlane);
            if (FlatteningModel != null)
                copy.FlatteningModel = FlatteningModel.DeepClone();
            return copy;

        }

        /// <summary>
        /// Method to flatten a membrane strip.
        /// This method generates two elements: a flattened mesh and its plane.
        /// The flattened mesh is mapped into the plane and is aligned with the largest bounding box axis.
        /// The normal resultant of the normals of the in-place mesh, stored in normalGuide, may be used as a guide to orient the plane.
        /// </summary>
        public void FlattenStrip(OptionsParser options)
        {

            Mesh flatMesh = MeshInPlace.DuplicateMesh();

            if (!MeshPlane.IsValid)
            {
                // Summing every vertex normal gives an average facing direction, which
                // BoxPlaneAligned uses to orient the plane's second axis.
                var normalGuide = Vector3d.Zero;
                flatMesh.Normals.ComputeNormals();
                foreach (var normal in flatMesh.Normals)
                {
                    normalGuide += normal;
                }
                normalGuide.Unitize();

                var box = RhinoMeshBoundingBox.FindBestFitBoundingBox(flatMesh, 1E-10);
                MeshBox = box;
                var plane = BoxPlaneAligned(box, normalGuide);
                MeshPlane = plane;
            }

            // The projection keeps world coordinates and removes only the offset along the plane
            // normal.
            flatMesh.Transform(Transform.PlanarProjection(MeshPlane));

            MeshFlattened = flatMesh;
            var flatteningPoints = MeshFlattened.Vertices.ToPoint3dArray();

            foreach (var membrane in membranes.Values)
            {
                for (int j = 0; j < membrane.Nodes.Length; j++)
                {
                    // Node j takes the projected vertex at its reference node's index, and Point
                    // and setCoord are kept in step.
                    var flatteningNode = flatteningPoints[membrane.RefNodes[j].Index];
                    membrane.Nodes[j].Point = flatteningNode;
                    membrane.Nodes[j].setCoord(new[] { flatteningNode.X, flatteningNode.Y, flatteningNode.Z });
                }
            }
            SolveFlattening(options);

        }

        /// <summary>
        /// Takes the longest box axis as X; on a tie between dx and dy, Y is picked when dy exceeds
        /// dz. The guide is flipped to non-negative Z so the result does not depend on whether mesh
        /// normals point up or down. The second axis is perpendicular to both the long axis and the
        /// guide.
        /// </summary>
        public Plane BoxPlaneAligned(Box box, Vector3d normalGuide)
        {
            var longAxis = Vector3d.Unset;
            var midAxis = Vector3d.Unset;

            var dx = box.X.Length;
            var dy = box.Y.Length;
            var dz = box.Z.Length;

            if (dx > dy && dx > dz)
            {
                longAxis = box.Plane.XAxis;
            }
            else if (dy > dz)
            {
                longAxis = box.Plane.YAxis;
            }
            else
            {
                longAxis = box.Plane.ZAxis;
            }
            if (normalGuide.Z < 0) normalGuide = normalGuide * -1;

            midAxis = Vector3d.CrossProduct(longAxis, normalGuide);

            var plane = new Plane(box.Center, longAxis, midAxis);
            return plane;
        }

        public void ToFlatteningModel()
        {
            List<Node> meshNodes = new List<Node>();
            for (int i = 0; i < MeshFlattened.Vertices.Count; i++)
            {
                // Each node remembers the in-place vertex at the same index as its reference
                // point.
                var node = new Node(MeshFlattened.Vertices[i], i);
                node.RefPoint = MeshInPlace.Vertices[i];
                meshNodes.Add(node);
            }
            foreach (var membrane in membranes.Values)
            {
                // Each membrane's current stress becomes its initial stress for the solve.
                membrane.initial_stress = membrane.stress;
            }
            var elements = membranes.Values.Cast<Element>().ToList();

            var pointX = MeshFlattened.Vertices.ToPoint3dArray().Select(p => p.X).ToList();
            // Supports go at the vertices with the smallest and largest world X, taking the first
            // match on ties. They differ only in the first restraint flag.
            var node1index = pointX.FindIndex(p => p == pointX.Min());
            var node2index = pointX.FindIndex(p => p == pointX.Max());

            var sup1 = new Supp(MeshFlattened.Vertices[node1index], node1index, Plane.WorldXY, Vector3d.Zero, new[] { true, true, true, true, true, true });
            var sup2 = new Supp(MeshFlattened.Vertices[node2index], node2index, Plane.WorldXY, Vector3d.Zero, new[] { false, true, true, true, true, true });


            Model model = new Model();
            model.nodes = meshNodes;
            model.refNodes = MeshInPlace.Vertices.ToPoint3dArray().Select(pt => new Node(pt)).ToList();
            model.elements = elements.ToDictionary(element => element.UniqueId, element => element);
            foreach (Membrane membrane in model.elements.Values)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Each membrane's three nodes are renumbered to their indices within the
                    // strip.
                    membrane.Nodes[i].Index = membrane.stripIndexes[i];


                }
            }
            model.supports = new List<Supp> { sup1, sup2 };
            model.Name = "Strip";

            FlatteningModel = model;
        }

        public void SolveFlattening(OptionsParser options)
        {
            ToFlatteningModel();

            // Nodes and reference nodes are moved into MeshPlane's frame before solving. The later
            // ChangeBasis swaps the same two planes to return the solved nodes, but not the
            // reference nodes, to world coordinates.
            var toFlatPlane = Transform.ChangeBasis(Plane.WorldXY, MeshPlane);
            for (int i = 0; i < FlatteningModel.nodes.Count; i++)
            {
                var pt = FlatteningModel.nodes[i].Point;
                var refPt = FlatteningModel.refNodes[i].Point;
                pt.Transform(toFlatPlane);
                refPt.Transform(toFlatPlane);
                FlatteningModel.nodes[i].setCoord(new[] { pt.X, pt.Y, pt.Z });
                FlatteningModel.nodes[i].Point = pt;
                FlatteningModel.refNodes[i].setCoord(new[] { refPt.X, refPt.Y, refPt.Z });
                FlatteningModel.refNodes[i].Point = refPt;
            }
            FlatteningModel.SolveFlattening(ref options);

            var backtoWorld = Transform.ChangeBasis(MeshPlane, Plane.WorldXY);

            for (int i = 0; i < FlatteningModel.nodes.Count; i++)
            {
                var pt = FlatteningModel.nodes[i].Point;
                pt.Transform(backtoWorld);
                FlatteningModel.nodes[i].setCoord(new[] { pt.X, pt.Y, pt.Z });
                FlatteningModel.nodes[i].Point = pt;
                // Solved positions go back into the flattened mesh at the same index, narrowed to
                // single precision.
                MeshFlattened.Vertices[i] = new Point3f((float)pt.X, (float)pt.Y, (float)pt.Z);
            }

        }
    }
}
