/*
 * Wraps a whole Model as Grasshopper goo and registers a matching parameter type. A new empty
 * wrapper holds a new Model, IsValid is always true, and Duplicate builds a new wrapper around the
 * model's DeepClone. The text form summarises the model's contents.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class GH_Model : GH_Goo<Model>
    {
        public GH_Model() { Value = new Model(); }
        public GH_Model(Model model) { this.Value = model; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription=> "Model to procede";
        public override string TypeName => "Model";
        public override IGH_Goo Duplicate() => new GH_Model(Value.DeepClone());
        /// <summary>
        /// Each count is read from Value's collections at call time, e.g. "Nodes: 4 Elements: 2,
        /// Ploads: 1, Supports: 2, Gravity: [0,0,-1]".
        /// </summary>
        public override string ToString() =>
            $"Nodes: {Value.nodes.Count} Elements: {Value.elements.Count}, Ploads: {Value.pointloads.Count}, Supports: {Value.supports.Count}, Gravity: [{Value.gravity.X},{Value.gravity.Y},{Value.gravity.Z}]";
    }

    public class Param_Model : GH_Param<GH_Model>
    {
        public Param_Model() : base("Model", "Model", "Model to procede", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ModelParam;
        /// <summary>
        /// The Guid must stay fixed so saved definitions can resolve this parameter.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("29e82bb9-ac45-4cbf-9cf3-47d42f3e0424");
    }
}
