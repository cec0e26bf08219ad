/*
 * Wraps analysis elements as Grasshopper goo and registers a matching parameter type. A new empty
 * wrapper holds a Truss, IsValid is always true, and Duplicate copies through the element's
 * DeepClone. Components such as the membrane patch output their elements through this wrapper.
 */
using BATS.Elements;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

namespace BATS
{
    [Serializable]
    public class GH_Elem : GH_Goo<Element>
    {
        public GH_Elem() { Value = new Truss(); }
        public GH_Elem(Element c) { this.Value = c; }
        public override bool IsValid { get { return true; } }
        public override string TypeDescription => "Element";
        public override string TypeName => "Element";
        public override IGH_Goo Duplicate() => new GH_Elem() { Value = Value.DeepClone() };
        /// <summary>
        /// Shows the namespace-qualified runtime type, then a colon and the element's Identifier.
        /// </summary>
        public override string ToString() => Value.GetType().ToString() + ": " + Value.Identifier;
    }

    public class Param_Elem : GH_Param<GH_Elem>
    {
        public Param_Elem() : base("Element", "Elem", "Element", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ElementParam;
        /// <summary>
        /// The Guid must stay fixed so saved definitions can resolve this parameter.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("fb45c165-3d4a-4520-8a1e-2e17a5a73e8a");
    }
}
