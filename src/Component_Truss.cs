using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS
{
    public class Component_Truss : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_Truss()
          : base("Truss Patch", "Truss",
              "Create a truss/cable patch. A patch is constructed by a series of linear elements",
              "BATS", "1.Assembly")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input indices 0–5 must match the GetData calls in SolveInstance.
            pManager.AddTextParameter("Truss ID", "ID", "Truss element ID", GH_ParamAccess.item, "truss");
            pManager.AddCurveParameter("Truss polyline", "L", "Truss patch geometry", GH_ParamAccess.item);
            // Defaults to 0, i.e. no imposed initial stress.
            pManager.AddNumberParameter("Initial Stress", "S0", "Imposed initial stress", GH_ParamAccess.item, 0);
            pManager.AddParameter(new Param_CroSec(), "Cross-Section", "CS", "Element Cross-Section", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Mat(), "Material", "M", "Element Material", GH_ParamAccess.item);
            // 0 creates truss elements and 1 creates tension-only (cable) elements.
            pManager.AddIntegerParameter("Element Type", "T", "0 for truss element, 1 for tension only element (cable)", GH_ParamAccess.item, 0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Elem(), "Truss Patch", "T", "Truss patch to model", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // I/O
            GH_Mat mat = new GH_Mat();
            GH_CroSec croSec = new GH_CroSec();
            Curve crv = new PolylineCurve();
            string ID = "";
            double initStress = 0;
            int type = 0;

            // Any missing input ends the solve with no output set.
            if (!DA.GetData(0, ref ID)) { return; }
            if (!DA.GetData(1, ref crv)) { return; }
            if (!DA.GetData(2, ref initStress)) { return; }
            if (!DA.GetData(3, ref croSec)) { return; }
            if (!DA.GetData(4, ref mat)) { return; }
            if (!DA.GetData(5, ref type)) { return; }

            Polyline polyline;
            if (!crv.TryGetPolyline(out polyline)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The truss curve is not a polyline."); return; }

            // The polyline is passed on as TryGetPolyline produced it from the input curve.
            Elements.TrussPatch pat = new Elements.TrussPatch(
                polyline,
                mat.Value, croSec.Value,
                ID, initStress, type, true);

            DA.SetData(0, new GH_Elem(pat));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Truss;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions refer to the component by this GUID, so changing it orphans
            // existing instances.
            get { return new Guid("80358d95-cd86-46e4-97c1-db683bdf380d"); }
        }
    }
}
