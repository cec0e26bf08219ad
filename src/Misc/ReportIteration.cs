/*
 * Carries one solver iteration's residual, KETranslation, KERotation, iteration count, and node
 * coordinates and rotations as a mutable record struct; copying it copies the list references, not
 * the lists.
 */
using Rhino.Geometry;

using System.Collections.Generic;

namespace BATS.Misc

{
    internal record struct ReportIteration(double Residual, double KETranslation, double KERotation, int iteration, List<Point3d> coordinates, List<Vector3d> rotations)
    {
        public double Residual { get; set; } = Residual;
        public double KETranslation { get; set; } = KETranslation;
        public double KERotation { get; set; } = KERotation;
        public int iteration { get; set; } = iteration;
        public List<Point3d> coordinates { get; set; } = coordinates;
        public List<Vector3d> rotations { get; set; } = rotations;
    }
}
