/*
 * Splits a polyline into a chain of beams that share end points, and rebuilds the polyline from
 * those beams. ComputeElementsFromPolyline and ComputePolylineFromElements are inverse steps over
 * the elements array inherited from LinearPatch, which Beams views as Beam instances.
 */
using BATS.CrosSec;
using BATS.Materials;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BATS.Elements
{
    public class BeamPatch : LinearPatch
    {
        private int BeamNodes { get; set; }
        /// <summary>
        /// Each read casts into a new array, so assigning an item of the returned array leaves the
        /// stored elements unchanged.
        /// </summary>
        private Beam[] Beams { get { return elements.Select(e => (Beam)e).ToArray(); } set { elements = value; } }

        public BeamPatch(Polyline poly, Material material, CroSec profile, string name, Vector3d zOrientation, int beamNodes = 3, bool compute = true) : base(poly, material, profile, name)
        {
            this.BeamNodes = beamNodes;
            this.ZOrientation = zOrientation;
            if (compute) this.ComputeElementsFromPolyline();
        }

        public Vector3d ZOrientation { get; set; } = Vector3d.ZAxis;


        public override void ComputeElementsFromPolyline()
        {
            // Each beam covers BeamNodes - 1 segments, so the segment count must divide evenly.
            // With BeamNodes 3, a 7-point polyline has 6 segments and gives beams starting at 0, 2
            // and 4, covering points 0–2, 2–4 and 4–6.
            if ((Polyline.Count - 1) % (BeamNodes - 1) != 0)
            {
                throw new Exception("Incorrect number of points in the polyline. Points in beam polylines must follow the rule n = 2b + 1, where b is the number of beam elements and n the number of points in the polyline");
            }
            var beamList = new List<Beam>();
            var segmentsPerBeam = BeamNodes - 1;

            for (int i = 0; i < (Polyline.Count - 1); i += segmentsPerBeam)
            {
                var points = new List<Point3d>();
                for (int j = 0; j < BeamNodes; j++)
                {
                    points.Add(Polyline[i + j]);
                }
                // Each beam takes the patch name as its identifier.
                var beam = new Beam(Identifier, points.ToArray(), this.Material, this.CrossSection, ZOrientation);
                beam.PatchId = this.UniqueId;
                beamList.Add(beam);
            }
            Beams = beamList.ToArray();
        }

        /// <summary>
        /// Takes all but the last point of each beam, because that point repeats as the next beam's
        /// first, then appends the last beam's final point. At least one beam must exist.
        /// </summary>
        public override void ComputePolylineFromElements()
        {
            List<Point3d> pts = new List<Point3d>();
            foreach (Beam beam in Beams)
            {
                for (int i = 0; i < BeamNodes - 1; i++)
                {
                    pts.Add(beam.Points[i]);
                }
            }
            pts.Add(Beams.Last().Points[BeamNodes - 1]);
            this.Polyline = new Polyline(pts);
        }

        /// <summary>
        /// Keeps the mesh vertices within tolerance of the polyline, orders them by parameter along
        /// it, and regenerates beams, so the vertex count found must satisfy the segment rule.
        /// </summary>
        public override void AdaptPatchToMesh(Mesh mesh, double tolerance = 0.1)
        {
            var points = mesh.Vertices.ToPoint3dArray()
                        .Where(p => this.Polyline.ClosestPoint(p).DistanceTo(p) < tolerance)
                        .OrderBy(p => Polyline.ClosestParameter(p)).ToArray();
            var poly = new Polyline(points);
            this.Polyline = poly;
            this.ComputeElementsFromPolyline();
        }

        public override Element DeepClone()
        {
            // compute is false so no beams are regenerated; the cloned elements are assigned
            // directly.
            return new BeamPatch(Polyline, Material, CrossSection, Identifier, ZOrientation, BeamNodes, false) { UniqueId = UniqueId, elements = elements.Select(e => e.DeepClone()).ToArray() };
        }
    }
}
