/*
 * Turns a polyline into a chain of trusses, one per segment, and can turn that chain back into a
 * polyline. All trusses share the patch's prestress and type, and each is tagged with the patch's
 * UniqueId. AdaptPatchToMesh first rebuilds the polyline from the current truss nodes, so Nodes
 * must be assigned on every truss before it is called. It then swaps the vertices for nearby mesh
 * vertices, rebuilds the trusses and carries the old stresses over by averaging and
 * inverse-distance weighting.
 */
using Rhino.Collections;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BATS.Materials;
using BATS.CrosSec;

namespace BATS.Elements
{
    /// <summary>
    /// The TrussPatch is package made out of one or multiple truss objects as contained in a Polyline
    /// </summary>
    public class TrussPatch : LinearPatch
    {
        private double preStress;
        private int type;
        public Truss[] Trusses
        {
            get
            {
                // Each element is cast, so an element that is not a Truss throws
                // InvalidCastException here.
                return elements.Select(e => (Truss)e).ToArray();
            }
            set
            {
                elements = value;
            }
        }

        #region constructor
        public TrussPatch(Polyline poly, Material material, CroSec profile, string name, double s0, int type, bool compute = true)
            : base(poly, material, profile, name)
        {
            this.preStress = s0;
            this.type = type;

            if (compute)
            {
                ComputeElementsFromPolyline();
            }
        }
        #endregion

        #region methods
        public override void ComputeElementsFromPolyline()
        {
            List<Truss> trussList = new List<Truss>();
            // A polyline with n points yields n - 1 trusses; for example, 4 points give 3 trusses,
            // and 0 or 1 point gives none.
            for (int i = 0; i < Polyline.Count - 1; i++)
            {
                // The patch's own Material and CrossSection objects are handed to every truss, not
                // clones of them.
                var truss = new Truss(Identifier, Material, CrossSection, preStress, type,
                    new Point3d[] { Polyline[i], Polyline[i + 1] });
                truss.PatchId = UniqueId;
                trussList.Add(truss);
            }
            Trusses = trussList.ToArray();
        }

        public override void ComputePolylineFromElements()
        {
            List<Point3d> pts = new List<Point3d>();
            foreach (Truss truss in Trusses)
            {
                pts.Add(truss.Nodes[0].Point);
            }
            // Last throws on an empty Trusses array. The end point of the final truss closes the
            // chain.
            pts.Add(Trusses.Last().Nodes[1].Point);

            Polyline = new Polyline(pts);
        }

        public override void AdaptPatchToMesh(Mesh mesh, double tolerance = 0.1)
        {
            Point3d[] oldPoints;
            double[] stresses;

            ComputePolylineFromElements();

            // Only mesh vertices within tolerance of the polyline are kept, ordered by their
            // parameter along it, and they become the new vertices.
            Point3d[] points = mesh.Vertices.ToPoint3dArray()
                .Where(p => Polyline.ClosestPoint(p).DistanceTo(p) < tolerance)
                .OrderBy(p => Polyline.ClosestParameter(p)).ToArray();

            stresses = new double[Polyline.Count];
            double[] lenght = new double[Polyline.Count];

            oldPoints = Polyline.ToArray();

            for (int i = 0; i < Polyline.Count - 1; i++)
            {
                // Global stress for vertex is the sum of all stresses
                // in the truss elements around this point weighed by the truss's lenght
                // to realize that a long truss who has low stress is still "heavy"

                stresses[i] += (Trusses[i].stress * Trusses[i].lenght);
                // Each vertex gets the length-weighted mean stress of its trusses. For example,
                // stress 10 over length 2 and stress 4 over length 1 give (20 + 4) / 3 = 8. End
                // vertices take their single truss's stress.
                lenght[i] += Trusses[i].lenght;
                stresses[i + 1] += (Trusses[i].stress * Trusses[i].lenght);
                lenght[i + 1] += Trusses[i].lenght;
            }
            for (int i = 0; i < lenght.Length; i++)
            {
                stresses[i] /= lenght[i];
            }

            Polyline newPolyline = new Polyline(points);
            Polyline = newPolyline;
            ComputeElementsFromPolyline();

            // Extract the stress values

            foreach (Truss truss in Trusses)
            {
                truss.stress = 0;
                var trussPoints = truss.Points;

                // For each truss end, this finds the indices of the two nearest old vertices.
                var nearestPointsIndice = RTree.Point3dKNeighbors(oldPoints, trussPoints, 2).ToList();

                // Get a weighted value of the old polyline stresses for each truss element
                // Search the 2 nearest old points for each end of the truss
                // Add up the stress values of these points weighing them by their inverse distance

                double getTrussStress(List<int[]> nearestPoints, Point3d[] endPoints)
                {
                    double weightedStress = 0;
                    double totalWeight = 0;
                    for (int i = 0; i < nearestPoints.Count; i++)
                    {
                        for (int j = 0; j < nearestPoints[i].Length; j++)
                        {
                            double distance = oldPoints[nearestPoints[i][j]].DistanceTo(endPoints[i]);
                            
                            if (distance < tolerance)
                            {
                                // An old vertex within tolerance of an end is taken as it is, and
                                // weighting is skipped.
                                return stresses[nearestPoints[i][j]];
                            }
                            // Inverse-distance weighting: stresses 6 at distance 1 and 3 at
                            // distance 2 give (6 + 1.5) / (1 + 0.5) = 5.
                            weightedStress += stresses[nearestPoints[i][j]] / distance;
                            totalWeight += 1 / distance;
                        }
                    }
                    weightedStress /= totalWeight;
                    return weightedStress;
                }

                truss.stress = getTrussStress(nearestPointsIndice, trussPoints);
                // The normal force is recomputed from the new stress and the cross-section area.
                truss.normal_force = truss.stress * truss.CrossSection.A;
            }
        }

        public override Element DeepClone()
        {
            // compute is false, so the constructor builds no trusses; the elements are replaced
            // with deep clones instead.
            var trussPatch = new TrussPatch(Polyline, Material, CrossSection, Identifier, preStress, type, false)
            {
                UniqueId = UniqueId,
                elements = elements.Select(e => e.DeepClone()).ToArray()
            };
            return trussPatch;
        }
        #endregion
    }
}
