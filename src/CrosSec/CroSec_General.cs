using System;
using System.Linq;
using Rhino.Geometry;

namespace BATS.CrosSec
{
    /// <summary>
    /// A general cross section just containing point values for easy scripting
    /// </summary>
    [Serializable]
    public class CroSec_General : CroSec
    {
        #region
        /// <summary>
        /// Leaves every section value at zero.
        /// </summary>
        public CroSec_General() { }

        public CroSec_General(double a, double iy, double it, double iz)
        {
            this.A = a;
            this.Iy = iy;
            this.Iz = iz;
            this.It = it;
            // Gives NaN when A is zero. Wy and Wz are never set and stay zero.
            this.ry = Math.Sqrt(Iy / A);
            this.rz = Math.Sqrt(Iz / A);
        }

        /// <summary>
        /// General cross section is simply displayed as a circle with value A
        /// </summary>
        public override Curve GetShape()
        {
            // Radius of a circle with area A.
            double r =  Math.Sqrt(this.A / Math.PI);

            return new Circle(r).ToNurbsCurve();
        }
        /// <summary>
        /// Get shape points as polygon points of the circle
        /// </summary>
        public override Point3d[] ShapePoints()
        {
            var shape = GetShape();
            // Dividing a closed curve into 8 segments returns 8 parameters, one per point.
            var divPoints = shape.DivideByCount(8, false).Select(p => shape.PointAt(p)).ToArray();

            return divPoints;
        }
        /// <summary>
        /// DeepClone of the cross section
        /// </summary>
        /// <returns></returns>
        public override CroSec DeepClone()
        {
            return new CroSec_General(this.A, this.Iy, this.It, this.Iz);
        }
        #endregion
    }
}
