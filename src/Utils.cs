/*
 * Numeric helpers: piecewise-linear lookup in tabulated curves, principal-stress direction, vertex
 * lists from mesh faces, and blending of values and nodes along an element. linear finds the
 * bracketing table segment and passes it to interpolate. The quadratic methods weight three
 * samples, at start, middle and end, by a relative position from 0 to 1.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using System.Linq;
using Grasshopper;

//---------------------------------This file contains different Classes-----------------------------------------
//Classes are: Utils/InterpolationNode
//--------------
namespace BATS
{
    public static class Utils
    {
        /// <summary>
        /// Expects xd in ascending order and yd of the same length; an x outside the table, or a
        /// table with fewer than two points, returns 0 rather than an extrapolated value.
        /// </summary>
        public static double linear(double x, List<double> xd, List<double> yd)
        {

            //this function return the the new y values for x in break rotation values
            double y1 = 0;
            int count = xd.Count;

            for (int i = 0; i < count - 1; i++)
            {
                if (x >= xd[i] && x <= xd[i+1])
                {
                    y1 = interpolate(x,xd[i],xd[i+1],yd[i],yd[i+1]);
                    return y1;

                }
            }
            return y1;
        }
        /// <summary>
        /// Example: x = 1.5 between (1, 10) and (2, 20) gives 10 + 0.5·10/1 = 15. A zero-width
        /// segment returns the average of y0 and y1 instead of dividing by zero.
        /// </summary>
        public static double interpolate(double x, double x0, double x1, double y0, double y1)
        {
            if (x1 - x0 == 0)
            {
                return (y0+y1)/2;
            }
            return (y0 + (x - x0) * (y1 - y0) / (x1 - x0));
        }
        public static double principalAngle(double[] s)
        {
            // With no shear the formula divides by zero; its limit is pi/2 when s[0] is the larger
            // normal stress and 0 when s[1] is.
            if (s[2] == 0) return s[0] >= s[1] ? Math.PI / 2 : 0;
            double t = -(-s[0] + s[1] + Math.Sqrt(4 * s[2] * s[2] + Math.Pow(s[0] - s[1], 2))) / (2 * s[2]);
            double rt = 1.0 / (Math.Sqrt(1 + t * t));
            // rt is positive, so this equals atan2(1, t), the angle in (0, π) whose cotangent is
            // t.
            double angle = Math.Atan2(rt, t * rt);
            return angle;
        }
        /// <summary>
        /// Yields 3 indices for a triangle, 4 for a quad, and an empty array otherwise.
        /// </summary>
        public static int[] VerticesfromFace(MeshFace mf)
        {
            int[] vertices= new int[0];
            if (mf.IsTriangle)
            {
                vertices = new int[]{ mf.A, mf.B, mf.C};
            }
            if (mf.IsQuad)
            {
                vertices = new int[] {mf.A, mf.B, mf.C,mf.D};
            }
            return vertices;
        }
    }

    
   
    public class  InterpolationNode
    {
        public static double interpolateValue(double relPos, double[] values)
        {
            //we use quadratic interpolation in this case. 
            // f(x)=f(0)*0.5*(x-1)- f(1)*(x^2-1)+0.5*(1+x)

            double x = relPos * 2 - 1;
            // Lagrange weights for x = -1, 0, 1: relPos 0, 0.5 and 1 give (1,0,0), (0,1,0) and
            // (0,0,1), so the curve passes through the start, middle and end values, and the
            // weights sum to 1.
            double[] LagrangePolynomials = {0.5 * ( x * (x - 1)), (1 - x * x), 0.5 * ( x * (1 + x))};
            double sum = 0;
            for (int i = 0; i < values.Length; i++)
            {
                sum += LagrangePolynomials[i] * values[i];
            }
            return sum;

        }
        public static Node InterpolatedNode(double relPos, Node[] nodes)
        {
            //we use quadratic interpolation in this case. 
            // f(x)=f(0)*0.5*(x-1)- f(1)*(x^2-1)+0.5*(1+x)

            double x = relPos * 2 - 1;
            double[] LagrangePolynomials = { 0.5 * (x * (x - 1)), (1 - x * x), 0.5 * (x * (1 + x)) };
            Point3d Pnt = Point3d.Origin;
            Vector3d displacement = Vector3d.Zero;
            Vector3d rotation = Vector3d.Zero;
            // The reference rotation is that of the node with the smallest rotation length. Each
            // rotation goes through MathUtils.UpdateAlpha with its negation before weighting, and
            // the weighted sum goes back through it with the reference itself.
            Vector3d alpha = nodes.OrderBy(n => n.Rotation.Length).First().Rotation;

            for (int i = 0; i < nodes.Length; i++) {
                Pnt += LagrangePolynomials[i] * nodes[i].Point;
                displacement += LagrangePolynomials[i] * nodes[i].Displacement;
                Vector3d r = MathUtils.UpdateAlpha(nodes[i].Rotation, -alpha);
                rotation += LagrangePolynomials[i] * r;

            }
            rotation = MathUtils.UpdateAlpha(rotation, alpha);
            Node outNode= new Node(Pnt)
            {
                Displacement = displacement,
                Rotation = rotation
            };

            return outNode;

        }
        /// <summary>
        /// relPos 0 returns the values of nodes[0] and 1 returns those of nodes[1]; rotations are
        /// blended directly, without the reference step.
        /// </summary>
        public static Node InterpolatedNodeLinear(double relPos, Node[] nodes)
        {
            //we use linear interpolation in this case.
            Point3d Pnt = (1-relPos) * nodes[0].Point + relPos*nodes[1].Point;
            Vector3d displacement = (1 - relPos) * nodes[0].Displacement + relPos * nodes[1].Displacement;
            Vector3d rotation = (1 - relPos) * nodes[0].Rotation + relPos * nodes[1].Rotation;


            Node outNode = new Node(Pnt)
            {
                Displacement = displacement,
                Rotation = rotation
            };

            return outNode;

        }

    }


}
