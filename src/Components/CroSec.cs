/*
 * Grasshopper component that builds a CroSec_General directly from four section values and outputs
 * it as a single GH_CroSec item. The four values are the area, the moments of inertia about local
 * Y and Z, and the torsional moment of inertia.
 */
using System;
using Grasshopper.Kernel;
using BATS.CrosSec;

namespace BATS.Components
{
    public class CroSec : GH_Component
    {
        public CroSec()
            : base("Generic Cross Section", "CroSec",
                  "Defines a generic cross section from geometric properties",
                  "BATS", "4.CroSec")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // None of the four inputs has a default and no GetData result is checked, so an
            // unconnected input leaves its local at 0.
            pManager.AddNumberParameter("Area", "A", "Cross section area", GH_ParamAccess.item);
            pManager.AddNumberParameter("Moment of Inertia Y", "Iy", "Cross section moment of inertia in local Y direction", GH_ParamAccess.item);
            pManager.AddNumberParameter("Moment of Inertia Y", "Iz", "Cross section moment of inertia in local Z direction", GH_ParamAccess.item);
            pManager.AddNumberParameter("Torsional Moment of Inertia", "It", "Cross section torsional moment of inertia", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_CroSec(), "CroSec", "CS", "Cross Section", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double A = 0;
            double Iy = 0;
            double Iz = 0;
            double It = 0;

            DA.GetData(0, ref A);
            DA.GetData(1, ref Iy);
            DA.GetData(2, ref Iz);
            DA.GetData(3, ref It);

            // The constructor takes the values as A, Iy, It, Iz, so the torsional value goes third
            // and Iz fourth, unlike the input order; any reordering of inputs or arguments must
            // keep this mapping.
            BATS.CrosSec.CroSec crosSec = new CroSec_General(A, Iy, It, Iz);

            DA.SetData(0, new GH_CroSec(crosSec));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.GenericCrossSection;

        public override Guid ComponentGuid
        {
            get { return new Guid("c55d54a7-a045-4307-b051-5f9a487940b8"); }
        }
    }
}
