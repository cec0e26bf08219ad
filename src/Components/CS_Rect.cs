/*
 * Grasshopper component that reads a height and a width, each defaulting to 0.1, builds a
 * CroSec_Rect from them and outputs it as one GH_CroSec item.
 */
using System;
using Grasshopper.Kernel;
using BATS.CrosSec;

namespace BATS.Components
{
    public class CS_Rect : GH_Component
    {
        public CS_Rect()
            : base("Rectangular Cross Section", "RectCroSec",
                  "Defines a rectangular cross section from geometric properties",
                  "BATS", "4.CroSec")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Height", "H", "Height", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Width", "W", "Width", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_CroSec(), "CroSec", "CS", "Cross Section", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double height = 0;
            double width = 0;

            // Input 0 is height and input 1 is width; neither GetData result is checked, so a
            // failed read leaves that dimension at its initial 0.
            DA.GetData(0, ref height);
            DA.GetData(1, ref width);

            // CroSec_Rect receives height first and width second, the same order as the inputs, so
            // changing either order would swap the dimensions.
            BATS.CrosSec.CroSec crosSec = new CroSec_Rect(height, width);

            DA.SetData(0, new GH_CroSec(crosSec));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.RectangularCrossSection;

        public override Guid ComponentGuid
        {
            get { return new Guid("afc9a2b6-8e0f-4be1-b22f-60128f52bb19"); }
        }
    }
}
