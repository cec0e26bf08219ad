/*
 * Transfers three-component stresses from a reference set of nodes onto other nodes or onto
 * membrane elements, using inverse-distance-squared interpolation. The constructor caches each
 * reference node's point and stress. AssignElementStress and InterpolateNodalStresses then find
 * the three nearest reference points for each target point and call InterpolateStresses to blend
 * their stresses.
 */
using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

using BATS.Elements;

namespace BATS.Misc
{
    public class StressMapper
    { 
        public double[] stressesArray { get; set; } = [];
        public List<Point3d> points { get; set; } = [];
        public RTree referenceNodeTree { get; set; } = new();
        public double tolerance;
        /// <summary>
        /// Stress lookups use node.Index, but neighbour searches return positions in points, so
        /// each reference node's Index must equal its position in refNodes.
        /// </summary>
        public StressMapper(List<Node> refNodes, double tol)
        {

            tolerance = tol;
            stressesArray = new double[3 * refNodes.Count];
            points = [.. refNodes.Select(n => n.Point)];

            foreach (Node node in refNodes)
            {
                // Insert the node into a tree to find the xyz it relates to
                referenceNodeTree.Insert(node.Point, node.Index);

                // Insert the stress into the array to find it later and interpolate
                for (int i = 0; i < 3; i++)
                {
                    // Each node takes three consecutive doubles, so node 4's components sit at
                    // indices 12, 13 and 14.
                    stressesArray[(3 * node.Index) + i] = node.NodalStress[i];
                }
            }
        }

        /// <summary>
        /// Averages the stresses interpolated at each of the element's points with equal weight, so
        /// a triangle gives each point a third. It then stores that average as the membrane's
        /// stress before calling UpdateElement.
        /// </summary>
        public void AssignElementStress(ref Membrane membrane)
        {
            // Get new nodes
            List<int[]> neighbourIndexes = [.. RTree.Point3dKNeighbors(points, membrane.Points, 3)];

            // Compute the average of interpolated stresses at the element's nodes
            double[] averagedStresses = new double[3];
            for (int i = 0; i < membrane.Points.Length; i++)
            {
                int[] indexes = neighbourIndexes[i];

                // Interpolate the stress at the point
                double[] interpolatedStress = InterpolateStresses(membrane.Points[i], indexes);

                // Add it to the average
                for (int j = 0; j < 3; j++)
                {
                    averagedStresses[j] += interpolatedStress[j] / membrane.Points.Length;
                }
            }

            // Check for NaN in the current result
            if (membrane.stress.Any(d => double.IsNaN(d)))
            {
                for (int i = 0; i < 3; i++)
                {
                    membrane.stress[i] = 0;
                }
            }

            // Assign the stress and update element 
            membrane.stress = averagedStresses;
            membrane.UpdateElement();
        }

        public void InterpolateNodalStresses(ref List<Node> nodes)
        {
            // Point3dKNeighbors returns one index array per node, in input order, which is why row
            // i pairs with nodes[i]. Each node receives a new three-element array.
            List<int[]> neighbourIndexes = [.. RTree.Point3dKNeighbors(points, nodes.Select(n => n.Point), 3)];

            for (int i = 0; i < neighbourIndexes.Count; i++)
            {
                int[] interpolationIndexes = neighbourIndexes[i];
                nodes[i].NodalStress = InterpolateStresses(nodes[i].Point, interpolationIndexes);
            }
        }

        /// <summary>
        /// Weights each neighbour by 1/d², with d² the squared distance. Neighbours at d² = 1 and
        /// d² = 4 holding 10 and 20 give (10·1 + 20·0.25)/1.25 = 12.
        /// </summary>
        public double[] InterpolateStresses(Point3d point, int[] interpolationIndexes)
        {
            double[] result = new double[3];

            double totalWeight = 0;

            foreach (var ind in interpolationIndexes)
            {
                double distance = points[ind].DistanceToSquared(point);
                // A neighbour within tolerance returns its stored stress unchanged, which also
                // avoids dividing by a zero distance; this overwrites any sums built from earlier
                // neighbours.
                if (distance <= tolerance * tolerance)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        result[i] = stressesArray[(3 * ind) + i];
                    }
                    return result;
                }

                distance = 1/distance;

                for (int i = 0; i < 3; i++)
                {
                    result[i] += (stressesArray[(3 * ind) + (i)] * distance);
                }
                totalWeight += distance;
            }

            for (int i = 0; i < 3; i++)
            {
                // An empty index array leaves totalWeight at zero, so each component becomes 0/0,
                // which is NaN.
                result[i] = result[i] / totalWeight;
            }

            return result;
        }
    }
}
