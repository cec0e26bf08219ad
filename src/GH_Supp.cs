/*
 * Wraps supports as Grasshopper goo for passing between components. A new empty wrapper holds a
 * new Supp, IsValid is always true, and Duplicate casts the DeepClone result back to Supp.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class GH_Supp : GH_Goo<Supp>
    {
        public GH_Supp() { Value = new Supp(); }
        public GH_Supp(Supp support) { this.Value = support; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription => "Support of model";
        public override string TypeName => "Support";
        public override IGH_Goo Duplicate() => new GH_Supp() { Value = (Supp)Value.DeepClone() };
        /// <summary>
        /// Shows the point, the plane normal, and only the first three entries of Displacement and
        /// constraint.
        /// </summary>
        public override string ToString() =>
            $"[{Value.Point.X},{Value.Point.Y},{Value.Point.Z}], Plane normal [{Value.plane.Normal.X},{Value.plane.Normal.Y},{Value.plane.Normal.Z}]," +
            $" disp [{Value.Displacement[0]},{Value.Displacement[1]},{Value.Displacement[2]}], condition[{Value.constraint[0]},{Value.constraint[1]},{Value.constraint[2]}]";
    }
}
