using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace BATS.CrosSec
{
    /// <summary>
    /// Rectangular cross section with given height and width values.
    /// </summary>
    [Serializable]
    public class CroSec_Rect : CroSec
    {
        public double width;
        public double height;
        #region constructor
        public CroSec_Rect()
        {

        }
        public CroSec_Rect(double height, double width)
        {

            this.width = width;
            this.height = height;

            // Define the axial stiffness number
            this.A = this.width * this.height;

            //defines cross-sectional moment of inertia
            this.Iy = this.width * Math.Pow(this.height, 3) / 12; // cross-sectional moment of inercia around strong axis (yy)
            this.Iz = this.height * Math.Pow(this.width, 3) / 12; //and weak axis (zz)

            // defines cross-sectional moment of inertia for torsion
            this.It = GetIt();

            // elastic moment of Resistance 
            Wy = Iy * (2 / this.height);
            Wz = Iz * (2 / this.width);

            // Defines the cross-sectional radius
            this.ry = Math.Sqrt(Iy / A);
            this.rz = Math.Sqrt(Iz / A);
        }
        #endregion constructor
        public double GetIt()
        {
            // this equation reads the lynear equation for the Torsional constant of continous cross-sections.
            List<double> torsionCoefficients = new List<double> { 0.141, 0.196, 0.229, 0.249, 0.263, 0.281, 0.291, 0.299, 0.312, 0.333 };
            // Side ratios from 1 up to a very large value, used as an upper bound, paired with
            // torsion coefficients from 0.141 to 1/3.
            List<double> sideRatios = new List<double> { 1, 1.5, 2, 2.5, 3, 4, 5, 6, 10, Math.Pow(10, 100) };
            double shortside = Math.Min(width, height);
            double longside = Math.Max(width, height);

            // It = k · b · t³, where b is the long side and t the short one. For 2 × 1, the ratio
            // 2 gives k = 0.229, so It = 0.229 · 2 · 1 = 0.458.
            return Utils.linear(longside / shortside, sideRatios, torsionCoefficients) * longside * Math.Pow(shortside, 3);
        }

        public override Curve GetShape()
        {
            var interval = new Interval(-0.5 * this.width, 0.5 * this.width);
            var interval1 = new Interval(-0.5 * this.height, 0.5 * this.height);

            return new Rectangle3d(Plane.WorldXY, interval, interval1).ToNurbsCurve();
        }

        public override Point3d[] ShapePoints()
        {
            Polyline rectPts;
            GetShape().TryGetPolyline(out rectPts);
            // The closed polyline repeats its first point at the end, so one copy is removed to
            // leave four corners.
            rectPts.RemoveAt(0);
            return rectPts.ToArray();
        }

        public override CroSec DeepClone()
        {
            return new CroSec_Rect(this.height, this.width);
        }
    }
}
