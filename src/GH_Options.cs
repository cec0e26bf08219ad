/*
 * Wraps an OptionsParser as a Grasshopper data item so solver options can pass between components,
 * and registers Param_Options as the parameter type that carries it.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace BATS
{
    public class GH_Options : Grasshopper.Kernel.Types.GH_Goo<OptionsParser>
    {
        // constructors
        public GH_Options() { Value = new OptionsParser(); }
        public GH_Options(OptionsParser parser)
        { Value = parser; }

        /// <summary>
        /// Every instance reports itself valid, including one built with a null parser.
        /// </summary>
        public override bool IsValid => true;
        public override string TypeDescription => "Solver Options";
        public override string TypeName => "Options";

        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            // The new wrapper holds the same Value.
            return new GH_Options { Value = Value };
        }

        public override string ToString()
        {
            return "BATS Solver Options";
        }
    }
}

namespace BATS
{
    public class Param_Options : GH_Param<GH_Options>
    {
        public Param_Options() : base("Solver Options", "Options", "BATS Solver Options", "BATS", "0.Parameters", GH_ParamAccess.item)
        { }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.OptionParam;
        public override Guid ComponentGuid => new Guid("d922eea7-369d-412d-a204-24a8b9fa32eb");

    }
}
