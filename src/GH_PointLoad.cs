/*
 * Wraps point loads as Grasshopper goo and registers a matching parameter type. A new empty
 * wrapper holds a new PLoad, IsValid is always true, and Duplicate copies through the load's
 * DeepClone.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class GH_Pload : GH_Goo<PLoad>
    {
        public GH_Pload() { Value = new PLoad(); }
        public GH_Pload(PLoad pload) { this.Value = pload; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription => "Load at specific point";
        public override string TypeName => "Point Load";
        public override IGH_Goo Duplicate() => new GH_Pload() { Value = Value.DeepClone() };
        /// <summary>
        /// Returns a fixed label with no load values.
        /// </summary>
        public override string ToString() => "Point Load";
    }

    public class Param_Pload : GH_Param<GH_Pload>
    {
        public Param_Pload() : base("Point Load", "Pload", "Load at specific point", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.LoadParam;
        /// <summary>
        /// The Guid must stay fixed so saved definitions can resolve this parameter.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("ed989e38-dc4d-4db4-960a-41d2a09f6a71");
    }
}
