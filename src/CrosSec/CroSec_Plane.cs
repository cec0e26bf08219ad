using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BATS.CrosSec
{
    /// <summary>
    /// A plane cross section only defined by its thickness.
    /// </summary>
    [Serializable]
    public class CroSec_Plane : CroSec
    {
        public double thickness;
        #region constructor
        public CroSec_Plane(double thick)
        {
            this.thickness = thick;

            // Defines cross-sectional area
            this.A = thick;

            //defines cross-sectional moment of inertia
            this.Iy = Math.Pow(thickness, 3) / 12; // cross-sectional moment of inercia around strong axis (yy)
            // Iz is not thickness cubed, unlike Iy.
            this.Iz = thickness / 12; //and weak axis (zz)

            // defines cross-sectional moment of inertia for torsion
            this.It = GetIt();

            // elastic moment of resistance
            Wy = Iy * (2 / thickness);
            // Same as Iz * 2 / 1, that is Iz over half a unit width.
            Wz = Iz * 2;

            // Defines the cross-sectional radius
            this.ry = Math.Sqrt(Iy / A);
            this.rz = Math.Sqrt(Iz / A);
        }
        #endregion constructor
        public double GetIt()
        {
            List<double> torsionCoefficients = new List<double>() { 0.141, 0.196, 0.229, 0.249, 0.263, 0.281, 0.291, 0.299, 0.312, 0.333 };
            List<double> sideRatios = new List<double>() { 1, 1.5, 2, 2.5, 3, 4, 5, 6, 10, Math.Pow(10, 100) };

            // A unit-wide strip: the coefficient is read at the ratio 1/thickness and multiplied
            // by width times thickness cubed.
            return Utils.linear(1 / thickness, sideRatios, torsionCoefficients) * Math.Pow(thickness, 3);
        }
        /// <summary>
        /// Not in use
        /// </summary>
        public override Curve GetShape()
        {
            throw new NotSupportedException("A plane cross section has no shape.");
        }
        /// <summary>
        /// Not in Use
        /// </summary>
        public override Point3d[] ShapePoints()
        {
            throw new NotSupportedException("A plane cross section has no shape points.");
        }
        /// <summary>
        /// DeepClone of the cross section
        /// </summary>
        /// <returns></returns>        
        public override CroSec DeepClone()
        {
            return new CroSec_Plane(this.thickness);
        }
    }
}
