using Rhino.Geometry;
using System;
using System.Linq;
using BATS.Materials;
using BATS.CrosSec;

namespace BATS.Elements
{
    /// <summary>
    /// Defines a truss element formulated with two force degrees of freedom
    /// </summary>
    [Serializable]
    public class Truss : Element
    {
        #region fields
        public double initial_stress;
        /// <summary>
        /// Set from Points in UpdateLenght, not from Nodes; DeepClone copies it directly.
        /// </summary>
        public double lenght;
        public double stress;
        public double strain;
        public double normal_force;
        public int type;
        public override Point3d[] Points { get; set; } = new Point3d[2];
        #endregion

        public Truss() { }

        #region Combined Methods for Truss lineArray-structure
        /// <summary>
        /// Vertical truss plane, used as reference plane of the truss.
        /// </summary>
        public Plane RefPlane
        {
            get
            {
                // Vertical plane containing the truss axis
                var axis = Nodes[1].Point - Nodes[0].Point;
                // When the axis is vertical this cross product is zero, so the plane cannot be
                // formed.
                var projVec = Vector3d.CrossProduct(Vector3d.ZAxis, axis);
                Vector3d cross = Vector3d.CrossProduct(axis, projVec);
                return new Plane(Nodes[0].Point, projVec, cross);
            }
        }
        /// <summary>
        /// Get the reference plane at a relative position along the first local axis
        /// </summary>
        /// <param name="relPos"> value between 0 and 1</param>
        /// <returns> Plane in the origin of the relative position</returns>
        public Plane GetPlane(double relPos)
        {
            // relPos 0 gives node 0 and relPos 1 gives node 1; values outside that range
            // extrapolate.
            Point3d point = Nodes[0].Point + relPos * (Nodes[1].Point - Nodes[0].Point);
            return new Plane(RefPlane) { Origin = point };
        }
        #endregion

        #region constructor
        public Truss(string ID, Material material, CroSec crosec, double Si, int typ, Point3d[] pts)
            : base(ID, material, crosec)
        {
            this.initial_stress = Si;
            // The array is stored, not copied, so later changes made through the caller's array
            // reach the truss.
            this.Points = pts;
            this.stress = 0;
            this.type = typ;

            UpdateLenght();
        }

        #endregion constructor

        #region methods

        public void UpdateLenght()
        {
            lenght = (Points[1] - Points[0]).Length;
        }
        /// <summary>
        /// Duplicate a truss without reference
        /// </summary>
        public override Element DeepClone()
        {
            var trussPoints = Points.Select(p => new Point3d(p)).ToArray();

            // The constructor resets stress to zero, so result fields are copied after it.
            var truss = new Truss(Identifier, Material.DeepClone(), CrossSection.DeepClone(), initial_stress, type, trussPoints);

            truss.UniqueId = this.UniqueId;
            truss.PatchId = this.PatchId;
            if (Nodes != null)
            {
                truss.Nodes = Nodes.Select(x => x.DeepClone()).ToArray();
            }
            truss.lenght = lenght;
            truss.strain = strain;
            truss.stress = stress;
            truss.normal_force = normal_force;

            return truss;
        }

        /// <summary>
        /// Get a value of the truss acording to the direction, the relative position on the truss and 
        /// a result to be applied
        /// </summary>
        internal double GetValue(Direction direction, Result result, double position)
        {
            if (result == Result.Displacement)
            {
                // Linear interpolation of the nodal displacements, returned as a magnitude.
                return (Nodes[0].Displacement +
                   position * (Nodes[1].Displacement - Nodes[0].Displacement)).Length;
            }
            else if (result == Result.Normal)
            {
                return normal_force;
            }
            // Any other result gives zero, and direction is never read.
            return 0.0;
        }

        #endregion
    }
}
