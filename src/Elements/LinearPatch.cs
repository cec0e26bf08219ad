using Rhino.Geometry;
using BATS.Materials;
using BATS.CrosSec;

namespace BATS.Elements
{
    /// <summary>
    /// Base class of a patch of linear elements described by a Polyline
    /// </summary>
    public abstract class LinearPatch : Element
    {
        #region fields
        /// <summary>
        /// Kept in step with elements through ComputeElementsFromPolyline and
        /// ComputePolylineFromElements.
        /// </summary>
        public Polyline Polyline;
        /// <summary>
        /// Holds the patch members; subclasses cast them to their own element type.
        /// </summary>
        internal Element[] elements;
        #endregion

        #region constructor
        public LinearPatch(Polyline poly, Material material, CroSec profile, string name)
            : base(name, material, profile)
        {
            Polyline = poly;
        }
        #endregion

        #region methods
        /// <summary>
        /// Create the elements of the patch out of the Polyline
        /// </summary>
        public abstract void ComputeElementsFromPolyline();

        /// <summary>
        /// Create the Polyline of the patch out of its elements
        /// </summary>
        public abstract void ComputePolylineFromElements();

        /// <summary>
        /// Fit the patch to the vertices of a mesh
        /// </summary>
        public abstract void AdaptPatchToMesh(Mesh mesh, double tolerance = 0.1);
        #endregion
    }
}
