using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace RhinoOBBComputation
{
    /// <summary>
    /// Provides methods to compute a "best fit" bounding box for a set of points or a mesh.
    /// </summary>
    public class RhinoMeshBoundingBox
    {
        /// <summary>
        /// Not read anywhere in the code shown. The power iterations use the tolerance argument,
        /// which defaults to EPSILON.
        /// </summary>
        private const double CONVERGENCE_TOLERANCE = 1e-6;
        private const double EPSILON = 1e-10;
        /// <summary>
        /// Caps each power iteration at 20 matrix products. When two eigenvalues are close, the
        /// returned axis may not have converged by then.
        /// </summary>
        private const int MAX_ITERATIONS = 20;
        /// <summary>
        /// At 10000 points or more, ComputeLocalBounds splits the projection across Parallel.For.
        /// </summary>
        private const int PARALLEL_THRESHOLD = 10000;



        /// <summary>
        /// Computes an approximate "best fit" Box (oriented bounding box) for the specified mesh.
        /// </summary>
        /// <param name="mesh">The mesh whose vertices will be used to compute the box.</param>
        /// <param name="tolerance">A tolerance for numerical convergence in PCA.</param>
        /// <returns>A Rhino.Geometry.Box that encloses the mesh as tightly as possible.</returns>
        public static Box FindBestFitBoundingBox(Mesh mesh, double tolerance = EPSILON)
        {
            // Fewer than 3 vertices, or a null mesh, both throw ArgumentException.
            if (mesh == null || mesh.Vertices.Count < 3)
                throw new ArgumentException("Need at least 3 vertices to compute a bounding box");

            // Convert mesh vertices to an array of Point3d
            Point3d[] points = new Point3d[mesh.Vertices.Count];
            // Copies the vertices into double precision so the point overload can do all the
            // arithmetic.
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                points[i] = mesh.Vertices[i];
            }

            // Delegate to point-based method
            return FindBestFitBoundingBox(points, tolerance);
        }

        /// <summary>
        /// Computes an approximate "best fit" Box (oriented bounding box) for an array of Point3d.
        /// </summary>
        /// <param name="points">The input points.</param>
        /// <param name="tolerance">A tolerance for numerical convergence in PCA.</param>
        /// <returns>A Rhino.Geometry.Box oriented along the principal axes (PCA).</returns>
        public static Box FindBestFitBoundingBox(Point3d[] points, double tolerance = EPSILON)
        {
            // Three or more points can still be collinear or coincident. The covariance then has
            // rank 1 or 0, and the later axes come from whatever the iterations settle on.
            if (points == null || points.Length < 3)
                throw new ArgumentException("Need at least 3 points to compute a bounding box");

            // Step 1: Compute centroid
            Point3d centroid = ComputeCentroid(points);

            // Step 2: Compute covariance, then principal axes via PCA
            double[] covariance = ComputeCovarianceMatrix(points, centroid);
            // The returned axes are orthonormal. axes[2] is built as axes[0] × axes[1], so the
            // frame is right-handed.
            Vector3d[] axes = ComputePrincipalAxes(covariance, tolerance);

            // Step 3: In the local coordinates, find min/max bounding
            BoundingBox localBounds = ComputeLocalBounds(points, centroid, axes);

            // Step 4: Build a Rhino.Geometry.Box from the local bounding box + orientation
            Box orientedBox = CreateOrientedBox(centroid, axes, localBounds);
            return orientedBox;
        }

        /// <summary>
        /// Computes the average (centroid) of an array of points.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Point3d ComputeCentroid(Point3d[] points)
        {
            Point3d centroid = Point3d.Origin;
            for (int i = 0; i < points.Length; i++)
            {
                centroid += points[i];
            }
            // Divides by N, which is safe because the caller guarantees N ≥ 3.
            centroid /= points.Length;
            return centroid;
        }

        /// <summary>
        /// Computes the covariance matrix of the given points with respect to a given centroid.
        /// </summary>
        /// <param name="points">The input points.</param>
        /// <param name="centroid">The centroid of the points.</param>
        /// <returns>A 3x3 covariance matrix in a 1D array of size 9.</returns>
        private static double[] ComputeCovarianceMatrix(Point3d[] points, Point3d centroid)
        {
            // Row-major layout: [0]=xx, [1]=xy, [2]=xz, [4]=yy, [5]=yz, [8]=zz. The lower triangle
            // stays 0 during accumulation and is mirrored afterwards.
            double[] covariance = new double[9];

            for (int i = 0; i < points.Length; i++)
            {
                Vector3d diff = points[i] - centroid;

                // Accumulate second-order moments
                covariance[0] += diff.X * diff.X;
                covariance[1] += diff.X * diff.Y;
                covariance[2] += diff.X * diff.Z;

                covariance[4] += diff.Y * diff.Y;
                covariance[5] += diff.Y * diff.Z;

                covariance[8] += diff.Z * diff.Z;
            }

            // Divide each term by N to get the average.
            double scale = points.Length;
            // This is the population covariance (divide by N). A uniform scale does not change the
            // eigenvectors, so only the axes matter here.
            for (int i = 0; i < 9; i++)
                covariance[i] /= scale;

            // Symmetric matrix, so fill the remaining symmetric entries
            covariance[3] = covariance[1];
            covariance[6] = covariance[2];
            covariance[7] = covariance[5];

            return covariance;
        }

        /// <summary>
        /// Performs a matrix-vector multiplication for a 3×3 matrix stored row-major 
        /// in a double[9] times a 3D vector.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void MatrixVectorMultiply(double[] matrix, ref Vector3d vector, out Vector3d result)
        {
            // Reads all nine entries, so it depends on the mirrored lower triangle being filled
            // in.
            result = new Vector3d(
                matrix[0] * vector.X + matrix[1] * vector.Y + matrix[2] * vector.Z,
                matrix[3] * vector.X + matrix[4] * vector.Y + matrix[5] * vector.Z,
                matrix[6] * vector.X + matrix[7] * vector.Y + matrix[8] * vector.Z
            );
        }

        /// <summary>
        /// Computes an analytic expansion of the eigenvectors of a symmetric 3×3 matrix.
        /// Faster calculation by explicitly solving eigenvalue problem.
        /// </summary>
        private static Vector3d[] ComputeEigenvectorsAnalytical(double[] cov)
        {
            // Extract components of the covariance matrix
            double a11 = cov[0], a12 = cov[1], a13 = cov[2];
            double a22 = cov[4], a23 = cov[5];
            double a33 = cov[8];

            // Compute eigenvalues analytically
            double p1 = a11 + a22 + a33;
            double q = (a11 * a22 + a11 * a33 + a22 * a33 - a12 * a12 - a13 * a13 - a23 * a23) / 3.0;
            double r = (2.0 * p1 * p1 - 9.0 * p1 * q + 27.0 * (
                a11 * (a22 * a33 - a23 * a23) -
                a12 * (a12 * a33 - a13 * a23) +
                a13 * (a12 * a23 - a13 * a22)
            )) / 27.0;

            double[] eigenvalues = new double[3];

            double discriminant = q * q * q + r * r / 4.0;

            // Calculate eigenvalues
            if (discriminant > 0)
            {
                double a = -r / 2.0 + Math.Sqrt(discriminant);
                double b = -r / 2.0 - Math.Sqrt(discriminant);

                a = Math.Sign(a) * Math.Pow(Math.Abs(a), 1.0 / 3.0);
                b = Math.Sign(b) * Math.Pow(Math.Abs(b), 1.0 / 3.0);

                eigenvalues[0] = a + b + p1 / 3.0;
                eigenvalues[1] = -(a + b) / 2.0 + p1 / 3.0;
                eigenvalues[2] = eigenvalues[1];
            }
            else
            {
                double phi = Math.Acos(-r / (2.0 * Math.Sqrt(-q * q * q)));
                double m = 2.0 * Math.Sqrt(-q);

                eigenvalues[0] = m * Math.Cos(phi / 3.0) + p1 / 3.0;
                eigenvalues[1] = m * Math.Cos((phi + 2.0 * Math.PI) / 3.0) + p1 / 3.0;
                eigenvalues[2] = m * Math.Cos((phi + 4.0 * Math.PI) / 3.0) + p1 / 3.0;
            }

            // Sort eigenvalues in descending order
            Array.Sort(eigenvalues, (x, y) => y.CompareTo(x));

            // Calculate corresponding eigenvectors
            Vector3d[] eigenvectors = new Vector3d[3];
            for (int i = 0; i < 3; i++)
            {
                double lambda = eigenvalues[i];

                // Form the characteristic equation matrix
                double a = a11 - lambda;
                double b = a12;
                double c = a13;
                double d = a12;
                double e = a22 - lambda;
                double f = a23;
                double g = a13;
                double h = a23;
                double i_ = a33 - lambda;

                // Find the null space vector
                Vector3d v1 = new Vector3d(a, b, c);
                Vector3d v2 = new Vector3d(d, e, f);
                Vector3d v3 = new Vector3d(g, h, i_);

                // Cross product of any two non-parallel vectors gives eigenvector
                Vector3d cross1 = Vector3d.CrossProduct(v1, v2);
                Vector3d cross2 = Vector3d.CrossProduct(v2, v3);
                Vector3d cross3 = Vector3d.CrossProduct(v3, v1);

                // Select the cross product with largest magnitude
                double mag1 = cross1.Length;
                double mag2 = cross2.Length;
                double mag3 = cross3.Length;

                Vector3d eigenvector;
                if (mag1 >= mag2 && mag1 >= mag3 && mag1 > EPSILON)
                    eigenvector = cross1;
                else if (mag2 >= mag1 && mag2 >= mag3 && mag2 > EPSILON)
                    eigenvector = cross2;
                else if (mag3 > EPSILON)
                    eigenvector = cross3;
                else
                    eigenvector = i == 0 ? new Vector3d(1, 0, 0) :
                                i == 1 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1);

                // Normalize the eigenvector
                eigenvector.Unitize();
                eigenvectors[i] = eigenvector;
            }

            // Ensure right-handed coordinate system
            if ((Vector3d.CrossProduct(eigenvectors[0], eigenvectors[1]) * eigenvectors[2]) < 0)
            {
                eigenvectors[2] = -eigenvectors[2];
            }

            return eigenvectors;
        }

        /// <summary>
        /// Uses a simplified approach to compute three principal axes of the covariance matrix.
        /// Calculated by power method iteration.
        /// </summary>
        /// <param name="covariance">The 3×3 covariance matrix (1D array version).</param>
        /// <param name="tolerance">Convergence tolerance.</param>
        /// <returns>An array of three unit vectors representing the principal axes.</returns>
        private static Vector3d[] ComputePrincipalAxes(double[] covariance, double tolerance)
        {
            Vector3d[] axes = new Vector3d[3];

            // Power iteration for the first principal axis.
            Vector3d v = new Vector3d(1, 1, 1);
            v.Unitize();
            Vector3d lastV = v;
            Vector3d tempV = v;

            bool converged = false;
            for (int iteration = 0; iteration < MAX_ITERATIONS && !converged; iteration++)
            {
                lastV = tempV;

                // Matrix-vector multiply
                MatrixVectorMultiply(covariance, ref tempV, out tempV);

                // Unitize fails on a zero-length product, for example when all points coincide;
                // the iteration then stops and keeps the last unit vector.
                if (!tempV.Unitize())
                {
                    tempV = lastV;
                    break;
                }

                // Convergence check (we can look at how much the dominant eigenvector changes)
                double cosTheta = Math.Abs(Math.Abs(tempV * lastV) - 1.0);
                converged = (cosTheta < tolerance);
            }

            axes[0] = tempV;
            // Start the second axis from a vector perpendicular to the first
            Vector3d arbitrary = Vector3d.Zero;
            // Both choices have a dot product with axes[0] of exactly zero (−zx + xz). Dropping
            // the smaller of X or Y avoids a near-zero vector, e.g. axis (0,0,1) gives (0,−1,0).
            if (Math.Abs(axes[0].X) > Math.Abs(axes[0].Y))
                arbitrary = new Vector3d(-axes[0].Z, 0, axes[0].X);
            else
                arbitrary = new Vector3d(0, -axes[0].Z, axes[0].Y);

            arbitrary.Unitize();

            // Power iteration for the second principal axis
            tempV = arbitrary;
            v = tempV;
            converged = false;

            for (int iteration = 0; iteration < MAX_ITERATIONS && !converged; iteration++)
            {
                lastV = tempV;

                MatrixVectorMultiply(covariance, ref tempV, out tempV);

                // Orthogonalize against axes[0]
                double dot = tempV * axes[0];
                tempV -= axes[0] * dot;

                // A zero product, for example from collinear points, keeps the last unit vector.
                if (!tempV.Unitize())
                {
                    tempV = lastV;
                    break;
                }

                dot = Math.Abs(tempV * lastV);
                converged = (Math.Abs(dot - 1.0) < tolerance);
            }

            axes[1] = tempV;

            // The third axis is the cross product of the first two
            axes[2] = Vector3d.CrossProduct(axes[0], axes[1]);
            axes[2].Unitize();

            return axes;
        }

        /// <summary>
        /// Computes the local bounds of the point set after projecting them onto the given axes.
        /// </summary>
        private static BoundingBox ComputeLocalBounds(Point3d[] points, Point3d centroid, Vector3d[] axes)
        {
            BoundingBox bounds = new BoundingBox();

            if (points.Length >= PARALLEL_THRESHOLD)
            {
                object[] slotLocks = new object[System.Environment.ProcessorCount];
                BoundingBox[] threadBounds = new BoundingBox[System.Environment.ProcessorCount];
                for (int i = 0; i < threadBounds.Length; i++)
                {
                    threadBounds[i] = new BoundingBox();
                    slotLocks[i] = new object();
                }

                Parallel.For(0, points.Length, (i, state) =>
                {
                    // The slot comes from the task id modulo the processor count. Several tasks
                    // can map to the same slot, hence the per-slot lock.
                    int threadIdx = Task.CurrentId.GetValueOrDefault() % System.Environment.ProcessorCount;
                    Vector3d diff = points[i] - centroid;

                    // Project onto each principal axis to get local coordinates
                    double u = diff * axes[0];
                    double v = diff * axes[1];
                    double w = diff * axes[2];

                    // Union into threadBounds
                    Point3d localPt = new Point3d(u, v, w);
                    lock (slotLocks[threadIdx])
                    {
                        threadBounds[threadIdx].Union(localPt);
                    }
                });

                // Merge thread-specific results
                for (int i = 0; i < threadBounds.Length; i++)
                {
                    // The per-slot boxes are merged in local coordinates, matching the
                    // single-threaded branch.
                    bounds.Union(threadBounds[i]);
                }
            }
            else
            {
                // Single-threaded approach
                for (int i = 0; i < points.Length; i++)
                {
                    Vector3d diff = points[i] - centroid;
                    double u = diff * axes[0];
                    double v = diff * axes[1];
                    double w = diff * axes[2];

                    Point3d localPt = new Point3d(u, v, w);
                    bounds.Union(localPt);
                }
            }

            return bounds;
        }

        /// <summary>
        /// Creates a Box from a oriented plane plus local bounding coordinates.
        /// </summary>
        private static Box CreateOrientedBox(Point3d centroid, Vector3d[] axes, BoundingBox localBounds)
        {
            // Mid-point of local bounding box in local space
            Point3d localCenter = new Point3d(
                (localBounds.Min.X + localBounds.Max.X) * 0.5,
                (localBounds.Min.Y + localBounds.Max.Y) * 0.5,
                (localBounds.Min.Z + localBounds.Max.Z) * 0.5
            );

            // Convert local center back to world coords:
            Point3d worldCenter = centroid +
                                  axes[0] * localCenter.X +
                                  axes[1] * localCenter.Y +
                                  axes[2] * localCenter.Z;

            // Construct the oriented plane
            Plane orientedPlane = new Plane(worldCenter, axes[0], axes[1]);

            // Half extents, to get min/max in each local axis
            double halfWidthX = 0.5 * (localBounds.Max.X - localBounds.Min.X);
            double halfWidthY = 0.5 * (localBounds.Max.Y - localBounds.Min.Y);
            double halfWidthZ = 0.5 * (localBounds.Max.Z - localBounds.Min.Z);

            Interval xInt = new Interval(-halfWidthX, halfWidthX);
            Interval yInt = new Interval(-halfWidthY, halfWidthY);
            Interval zInt = new Interval(-halfWidthZ, halfWidthZ);

            // Return a Box that is effectively centred at 'orientedPlane.Origin'
            // and spanned by the X/Y/Z intervals in that plane's coordinate system
            return new Box(orientedPlane, xInt, yInt, zInt);
        }

        /// <summary>
        /// Optionally, get OBB corner planes if needed for specialized overlap checks or drawing.
        /// </summary>
        public static Plane[] GetBoxPlanes(Box box)
        {
            Plane[] planes = new Plane[6];

            // "planes[0]" is the right face, "planes[1]" the left face, etc.

            Point3d p1, p2, p3, p4, p5, p6;
            // Corner 0 lies on all three minimum faces. Corners 1, 2 and 4 lie on the maximum X, Y
            // and Z faces respectively.
            Point3d[] bPoints = box.GetCorners();
            p1 = bPoints[0 + 1];
            p2 = bPoints[0];
            p3 = bPoints[0 + 2];
            p4 = bPoints[0];
            p5 = bPoints[0 + 4];
            p6 = bPoints[0];

            Vector3d X = box.Plane.XAxis;
            Vector3d Y = box.Plane.YAxis;
            Vector3d Z = box.Plane.ZAxis;

            // Every face normal points outward from the box.
            planes[0] = new Plane(p1, X);
            planes[1] = new Plane(p2, -X);
            planes[2] = new Plane(p3, Y);
            planes[3] = new Plane(p4, -Y);
            planes[4] = new Plane(p5, Z);
            planes[5] = new Plane(p6, -Z);

            return planes;
        }

        public RhinoMeshBoundingBox() { }
    }
}
