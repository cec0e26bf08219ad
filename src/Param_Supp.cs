/*
 * Declares the Grasshopper parameter type for support values (GH_Supp), passed one item at a time,
 * under the BATS "0.Parameters" tab.
 */
using System;
using Grasshopper.Kernel;

namespace BATS
{
    public class Param_Supp : GH_Param<GH_Supp>
    {

        public Param_Supp() : base("Support", "Supp", "Support of model", "BATS", "0.Parameters", GH_ParamAccess.item) { }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.SupportParam;
        public override Guid ComponentGuid => new Guid("7ec6377b-e174-461e-afaf-86f0b80adca9");
    }


}
