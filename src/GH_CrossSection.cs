/*
 * Wraps cross-section objects as Grasshopper goo so they can flow between components, and
 * registers a parameter type carrying them. A new empty wrapper holds a rectangular section,
 * IsValid is always true, and Duplicate copies through the section's DeepClone.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class GH_CroSec : GH_Goo<CrosSec.CroSec>
    {
        public GH_CroSec() { Value = new CrosSec.CroSec_Rect(); }
        public GH_CroSec(CrosSec.CroSec cs) { this.Value = cs; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription => "Cross Section";
        public override string TypeName => "CroSec";
        /// <summary>
        /// Duplicate calls DeepClone on the held section instead of passing the same reference on.
        /// </summary>
        public override IGH_Goo Duplicate() => new GH_CroSec() { Value = Value.DeepClone() };
        public override string ToString() => "Cross Section";
    }

    public class Param_CroSec : GH_Param<GH_CroSec>
    {
        public Param_CroSec() : base("Cross Section", "CroSec", "Cross Section", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CroSecParam;
        /// <summary>
        /// The Guid must stay fixed so saved definitions can resolve this parameter.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("3a43ed4b-ae1a-456f-9d02-61991a263908");
    }
}
