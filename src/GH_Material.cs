/*
 * Wraps materials as Grasshopper goo and registers a matching parameter type. A new empty wrapper
 * holds an IsoMaterial, IsValid is always true, and Duplicate copies through the material's
 * DeepClone.
 */
using BATS.Materials;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class GH_Mat : GH_Goo<Material>
    {
        public GH_Mat() { Value = new IsoMaterial(); }
        public GH_Mat(Material mat) { this.Value = mat; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription => "Material";
        public override string TypeName => "Mat";
        public override IGH_Goo Duplicate() => new GH_Mat() { Value = Value.DeepClone() };
        /// <summary>
        /// Displays the material's name field after a fixed prefix.
        /// </summary>
        public override string ToString() => "Material: " + Value.name;
    }

    public class Param_Mat : GH_Param<GH_Mat>
    {
        public Param_Mat() : base("Mat", "Material", "Material", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MaterialParam;
        /// <summary>
        /// The Guid must stay fixed so saved definitions can resolve this parameter.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("63c26e57-5d6b-4e07-94e4-94f475a9add2");
    }
}
