using Rhino.Geometry;
using BATS.Interfaces;
using System;

namespace BATS.CrosSec
{
    /// <summary>
    /// This class defines a cross section.
    /// </summary>
    [Serializable]
    public abstract class CroSec : IDeepCloneable<CroSec>
    {
        #region fields
        /// <summary>
        /// The name of the CrossSection, can be user-defined
        /// </summary>
        public string name;

        /// <summary>
        /// Only needed for import and export
        /// </summary>
        public int id;

        /// <summary>
        /// Cross Section Area
        /// </summary>
        public double A;

        /// <summary>
        /// Moment of inertia around the strong axis
        /// </summary>
        public double Iy;

        /// <summary>
        /// Moment of inertia around the weak axis
        /// </summary>
        public double Iz;

        /// <summary>
        /// Torsional moment of inertia
        /// </summary>
        public double It;

        /// <summary>
        /// Elastic moment of Resistance around Y-direction
        /// </summary>
        public double Wy;

        /// <summary>
        /// Elastic moment of Resistance around Z-direction
        /// </summary>
        public double Wz;

        /// <summary>
        /// Radius around strong axis
        /// </summary>
        public double ry;

        /// <summary>
        /// Radius around weak axis
        /// </summary>
        public double rz;
        #endregion fields

        #region abstract methods
        /// <summary>
        /// Get the shape of the cross section
        /// </summary>
        public abstract Curve GetShape();

        /// <summary>
        /// Get 8 points defining the shape of the cross section
        /// </summary>
        public abstract Point3d[] ShapePoints();

        #endregion abstract methods

        #region methods
        /// <summary>
        /// Duplicate the cross section without references
        /// </summary>
        /// <returns></returns>
        public virtual CroSec DeepClone() { return this; }
        /// <summary>
        /// Crosssections are equal if their names are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            var croSec = obj as CroSec;
            // Only the names are compared, so sections with equal names but different values count
            // as equal.
            return croSec != null && croSec.name == this.name;
        }
        /// <summary>
        /// Gethashcode just used on the name string
        /// </summary>
        public override int GetHashCode()
        {
            // Throws when name is null; Equals treats two null names as equal.
            return this.name.GetHashCode();
        }
        #endregion methods
    }
}
