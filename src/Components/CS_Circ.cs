/*
 * Grasshopper component that turns a single diameter input, defaulting to 0.1, into a CroSec_Circ
 * and sends it out wrapped in GH_CroSec.
 */
using System;
using Grasshopper.Kernel;
using BATS.CrosSec;

namespace BATS.Components
{
    public class CS_Circ : GH_Component
    {
        public CS_Circ()
            : base("Circular Cross Section", "CircCroSec",
                  "Defines a circular cross section from diameter",
                  "BATS", "4.CroSec")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Diameter", "D", "Cross section diameter", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_CroSec(), "CroSec", "CS", "Cross Section", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double D = 0;

            // The result of GetData is not checked; the input's 0.1 default normally supplies a
            // value, and otherwise D keeps its initial 0.
            DA.GetData(0, ref D);

            BATS.CrosSec.CroSec crosSec = new CroSec_Circ(D);
            
            // The output is registered with list access, but only one item is set, so the list
            // holds just this section.
            DA.SetData(0, new GH_CroSec(crosSec));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CircularCrossSection;

        public override Guid ComponentGuid
        {
            get { return new Guid("c9f7d6b2-d0b5-43ef-a686-a07599620e7e"); }
        }
    }
}
