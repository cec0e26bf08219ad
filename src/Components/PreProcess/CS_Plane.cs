/*
 * Grasshopper component that wraps a single thickness value, 0.01 by default, into a plane cross
 * section for membrane elements and outputs it as one item.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS.Components.PreProcess
{
    public class CS_Plane : GH_Component
    {
        public CS_Plane()
          : base("Plane Cross Section", "PlaneCroSec", "Defines a plane cross section from thickness. For use in membrane elements.", "BATS", "4.CroSec")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Thickness", "T", "Thickness", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_CroSec(), "CroSec", "CS", "Cross Section", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double thickness = 0.0;
            // The GetData result is not checked; if the read fails, thickness keeps its initial
            // 0.0 and that value is passed on unchanged.
            DA.GetData(0, ref thickness);

            CrosSec.CroSec crosSec = new CrosSec.CroSec_Plane(thickness);
            DA.SetData(0, new GH_CroSec(crosSec));
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.PlaneCrossSection;

        public override Guid ComponentGuid => new Guid("dedd696e-95be-4205-b5ac-17ef0d1cb87c");
    }
}
