/*
 * Small 3×3 linear-algebra helpers for rotations described by a three-component rotation vector.
 * skew builds the cross-product matrix, which RotationTransform combines with the identity to
 * build a Rhino Transform. UpdateAlpha composes a rotation vector with an increment.
 */
using System;
using Rhino.Geometry;

namespace BATS
{
    public static class MathUtils
    {
        // Matrix
        public static double dot(double[] a, double[] b)
        {
            double answer = 0;
            // Iterates over a's length, so b must be at least as long.
            for (int i = 0; i < a.Length; i++)
            {
                answer += a[i] * b[i];
            }

            return answer;
        }
        /// <summary>
        /// Cross-product matrix: multiplying skew(a) by v gives a × v.
        /// </summary>
        public static double[,] skew(double[] a)
        {
            double[,] S = {
                {0, -a[2], a[1]},
                {a[2], 0, -a[0]},
                {-a[1], a[0], 0}
            };

            return S;
        }

        /// <summary>
        /// The result takes b's dimensions, so a must be at least as large.
        /// </summary>
        public static double[,] addMatrix(double[,] a, double[,] b)
        {
            double[,] ans = new double[b.GetLength(0), b.GetLength(1)];

            for (int i = 0; i < b.GetLength(0); i++)
            {
                for (int j = 0; j < b.GetLength(1); j++)
                {
                    ans[i, j] = a[i, j] + b[i, j];
                }
            }
            return ans;

        }
        public static double[,] multiplyMatrix(double[,] a, double[,] b)
        {
            int rowA = a.GetLength(0);
            int colA = a.GetLength(1);
            int rowB = b.GetLength(0);
            int colB = b.GetLength(1);

            double add = 0;
            double[,] ans = new double[rowA, colB];

            // Checked after the result array is allocated, so mismatched sizes throw before any
            // product is computed.
            if (colA != rowB)
            {
                throw new Exception("Matrix multiplication is impossible");
            }

            for (int i = 0; i < rowA; i++)
            {
                for (int j = 0; j < colB; j++)
                {
                    add = 0;
                    for (int k = 0; k < colA; k++)
                    {
                        add += a[i, k] * b[k, j];
                    }
                    ans[i, j] = add;
                }
            }
            return ans;

        }

        public static double[,] matrixScalarMultiply(double a, double[,] b)
        {
            double[,] ans = new double[b.GetLength(0), b.GetLength(1)];
            for (int i = 0; i < b.GetLength(0); i++)
            {
                for (int j = 0; j < b.GetLength(1); j++)
                {
                    ans[i, j] = a * b[i, j];
                }
            }
            return ans;
        }




        /// <summary>
        /// Composes the rotation vector alpha with the increment d as (alpha + d + ½ alpha×d) / (1
        /// - alpha·d / 4). Vector3d is a struct, so the writes to alpha stay local, and the caller
        /// gets the new vector returned.
        /// </summary>
        public static Vector3d UpdateAlpha(Vector3d alpha, Vector3d incralpha)
        {
            double a1 = alpha[0];
            double a2 = alpha[1];
            double a3 = alpha[2];

            // Equals 1 / (1 - alpha·d / 4); when alpha·d is 4 the denominator is zero.
            double scalar = -4 / (-4 + a1 * incralpha[0] + a2 * incralpha[1] + a3 * incralpha[2]);

            double w1 = a1 + incralpha[0] + 0.5 * (-(a3 * incralpha[1]) + a2 * incralpha[2]);
            double w2 = a2 + incralpha[1] + 0.5 * (a3 * incralpha[0] - a1 * incralpha[2]);
            double w3 = a3 + 0.5 * (-(a2 * incralpha[0]) + a1 * incralpha[1]) + incralpha[2];


            alpha[0] = scalar * w1;
            alpha[1] = scalar * w2;
            alpha[2] = scalar * w3;


            return new Vector3d(alpha[0], alpha[1], alpha[2]);
        }

        public static double[,] IdentityMatrix()
        {
            double[,] I = {
                {1, 0, 0},
                {0, 1, 0},
                {0, 0, 1}
            };

            return I;
        }

        public static Transform RotationTransform(double[] alpha)
        {
            var scalar = ((4) / (4 + dot(alpha, alpha)));
            double[,] S = skew(alpha);
            double[,] S2 = matrixScalarMultiply(0.5, multiplyMatrix(S, S));

            // Q = I + 4/(4+|α|²)·(S + ½S²). For α = (0,0,2): the scalar is 0.5, and S + ½S² is
            // [[-2,-2,0],[2,-2,0],[0,0,0]]. Q comes out as [[0,-1,0],[1,0,0],[0,0,1]], a quarter
            // turn about z.
            var Q = addMatrix(IdentityMatrix(), matrixScalarMultiply(scalar, addMatrix(S, S2)));

            // The 3×3 rotation block is set, and M33 = 1 makes it a proper affine transform; the
            // other entries stay 0.
            return new Transform()
            {
                M33 = 1,
                M00 = Q[0, 0],
                M01 = Q[0, 1],
                M02 = Q[0, 2],
                M10 = Q[1, 0],
                M11 = Q[1, 1],
                M12 = Q[1, 2],
                M20 = Q[2, 0],
                M21 = Q[2, 1],
                M22 = Q[2, 2],
            };
        }

        public static double[] ToArray(this Vector3d v)
        {
            return new[] { v.X, v.Y, v.Z };
        }

        /// <summary>
        /// Reads only the first three entries; a shorter array throws.
        /// </summary>
        public static Vector3d ToVector3d(this double[] a)
        {
            return new Vector3d(a[0], a[1], a[2]);
        }

       

    }
}
