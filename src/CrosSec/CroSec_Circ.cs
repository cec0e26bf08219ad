using System;
using Rhino.Geometry;

namespace BATS.CrosSec
{
    /// <summary>
    /// Circular Cross-section with given diameter
    /// </summary>
    [Serializable]
    public class CroSec_Circ : CroSec
    {
        public double diameter;
        #region
        public CroSec_Circ(double diam)
        {
            this.diameter = diam;

            //defines cross-sectional area
            this.A = Math.PI * Math.Pow(this.diameter, 2) / 4;

            //defines cross-sectional moment of inertia
            this.Iy = Math.PI * Math.Pow(this.diameter, 4) / 64; //cross-sectional moment of inertia around strong axis (yy)
            this.Iz = this.Iy; //weak axis (zz)

            //defines cross-sectional moment of inertia for torsion
            this.It = Math.PI * Math.Pow(this.diameter, 4) / 32;

            //elastic moment of Resistance
            this.Wy = this.Iy * (2 / this.diameter);
            this.Wz = this.Iz * (2 / this.diameter);

            //defines the cross-sectional radius
            ry = Math.Sqrt(Iy / A);
            rz = Math.Sqrt(Iz / A);
        }

        /// <summary>
        /// Circle with center point origin and diameter value.
        /// </summary>
        public override Curve GetShape()
        {
            return new Circle(0.5 * this.diameter).ToNurbsCurve();
        }
        /// <summary>
        /// Get shape points as polygon points of the circle
        /// </summary>
        public override Point3d[] ShapePoints()
        {
            double r = 0.5 * this.diameter;

            // Eight points spaced 45 degrees apart, starting on the +x axis.
            Point3d[] pts = new Point3d[8];
            double angle = Math.PI / 4;
            for (int i = 0; i < 8; i++)
            {
                double beta = i * angle;
                pts[i] = new Point3d(r * Math.Cos(beta), r * Math.Sin(beta), 0);
            }

            return pts;
        }
        /// <summary>
        /// DeepClone of the cross section
        /// </summary>
        /// <returns></returns>
        public override CroSec DeepClone()
        {
            return new CroSec_Circ(this.diameter);
        }
        #endregion

    }
}
