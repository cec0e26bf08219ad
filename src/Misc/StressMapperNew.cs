/*
 * Maps membrane principal stresses and directions from a reference mesh onto other nodes or
 * membranes. The constructor first builds nodal values by area-weighted averaging of the first and
 * second principal stresses and the first principal direction of every membrane touching each
 * node. AssignElementStress and InterpolateNodalStresses then blend the three nearest reference
 * nodes by inverse squared distance through InterpolateStresses. AssignElementStress also rotates
 * the principal pair into the target membrane's own axes.
 */
using BATS.Elements;

using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BATS.Misc

{
    internal class StressMapperNew
    {
        public double[] stressesArray { get; set; } = [];
        public Vector3d[] directionArray { get; set; } = [];
        public List<Point3d> points { get; set; } = [];
        public RTree referenceNodeTree { get; set; } = new();
        public double tolerance;
        
        public StressMapperNew(List<Node> refNodes, List<Element> elements, double tol)
        {

            tolerance = tol;
            // Two doubles per node hold the first and second principal stress, alongside one
            // direction vector per node. All are indexed by node.Index, which must match the
            // node's position in refNodes.
            stressesArray = new double[2 * refNodes.Count];
            directionArray = new Vector3d[refNodes.Count];
            points = [.. refNodes.Select(n => n.Point)];

            foreach (Node node in refNodes)
                referenceNodeTree.Insert(node.Point, node.Index);


            double[] weights = new double[refNodes.Count];
            foreach (Membrane membrane in elements.OfType<Membrane>())
            {
                // principal_stress, first_principal_direction and area are read only after
                // UpdateElement has run on that membrane.
                membrane.UpdateElement();
                Vector3d dir = membrane.first_principal_direction;
                dir.Unitize();

                foreach (Node node in membrane.Nodes)
                {
                    weights[node.Index] += membrane.area;
                    stressesArray[2 * node.Index] += membrane.principal_stress[0] * membrane.area;
                    stressesArray[(2 * node.Index) + 1] += membrane.principal_stress[1] * membrane.area;
                    directionArray[node.Index] += dir * membrane.area;
                }
            }

            // This division turns the area-weighted sums into averages: a node shared by membranes
            // of area 2 and 1, with σ₁ of 30 and 60, gets (60 + 60)/3 = 40. A node touched by no
            // membrane has weight 0 and ends up NaN.
            for (int ind = 0; ind < refNodes.Count; ind++)
            {
                for (int i = 0; i < 2; i++)
                    stressesArray[(2 * (ind)) + i] /= weights[ind];

                directionArray[ind] /= weights[ind];
            }
        }

        public void AssignElementStress(ref Membrane membrane)
        {
            // Get new nodes
            List<int[]> neighbourIndexes = [.. RTree.Point3dKNeighbors(points, membrane.Points, 3)];

            // Compute the average of interpolated stresses at the element's nodes
            double s1 = 0, s2 = 0;
            Vector3d dir = Vector3d.Zero;
            for (int i = 0; i < membrane.Points.Length; i++)
            {
                int[] indexes = neighbourIndexes[i];

                // Interpolate the stress at the point
                (var stress, var direction) = InterpolateStresses(membrane.Points[i], indexes);

                // Add it to the average
                s1 += stress[0] / membrane.Points.Length;
                s2 += stress[1] / membrane.Points.Length;
                dir += direction / membrane.Points.Length;
            }

            // Project the direction vector onto the plane
            var plane = membrane.plane;
            // Projecting onto the plane removes the out-of-plane part of the averaged direction,
            // so the angle to first_axis is measured within the plane.
            dir.Transform(Transform.PlanarProjection(plane));

            // Transform to tension field / compression field format using the plane
            var angle = Vector3d.VectorAngle(dir, membrane.first_axis, plane);
            // Rotates the principal pair into the element axes. An angle of 0 gives [s1, s2, 0],
            // and 90° gives [s2, s1, about 0]; the third entry is the shear term.
            double[] newStress = [s1 * Math.Pow(Math.Cos(angle), 2) + s2 * Math.Pow(Math.Sin(angle), 2),
                                  s1 * Math.Pow(Math.Sin(angle), 2) + s2 * Math.Pow(Math.Cos(angle), 2),
                                  (s2 - s1) * Math.Sin(angle) * Math.Cos(angle)];

            // Check for NaN in the current result
            if (newStress.Any(d => double.IsNaN(d)))
            {
                for (int i = 0; i < 3; i++)
                {
                    newStress[i] = 0;
                }
            }

            // Assign the stress and update element 
            membrane.stress = newStress;
            membrane.UpdateElement();
        }

        public void InterpolateNodalStresses(ref List<Node> nodes)
        {
            var Ns = RTree.Point3dKNeighbors(points, nodes.Select(n => n.Point), 3).ToList();

            for (int i = 0; i < Ns.Count; i++)
            {
                int[] indexes = Ns[i];

                var result = InterpolateStresses(nodes[i].Point, indexes).Item1;

                // Writes into each node's existing NodalStress array, so that array must already
                // hold at least three entries; the third entry is set to zero.
                nodes[i].NodalStress[0] = result[0];
                nodes[i].NodalStress[1] = result[1];
                nodes[i].NodalStress[2] = 0;
            }
        }

        /// <summary>
        /// Uses the same inverse-square weighting as StressMapper, over two stress components plus
        /// the direction vector. The returned direction is a weighted average and is not
        /// re-unitized.
        /// </summary>
        public (double[], Vector3d) InterpolateStresses(Point3d point, int[] interpolationIndexes)
        {
            double[] stress = new double[2];
            Vector3d dir = Vector3d.Zero;

            double totalWeight = 0;

            foreach (var ind in interpolationIndexes)
            {
                var distance = points[ind].DistanceToSquared(point);
                if (distance <= tolerance * tolerance)
                {
                    for (int i = 0; i < 2; i++)
                        stress[i] = stressesArray[(2 * ind) + i];
                    dir = directionArray[ind];

                    return (stress, dir);
                }
                distance = 1/distance;

                for (int i = 0; i < 2; i++)
                    stress[i] += (stressesArray[(2 * ind) + i] * distance);
                dir += directionArray[ind] * distance;
                totalWeight += distance;
            }

            for (int i = 0; i < 2; i++)
                stress[i] = stress[i] / totalWeight;

            dir /= totalWeight;

            return (stress, dir);
        }
    }
}
