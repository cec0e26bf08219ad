using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS
{
    public class Component_Beam : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_Beam()
          : base("Beam Patch", "Beam",
              "Create a beam patch. A patch is constructed by a series of elements",
              "BATS", "1.Assembly")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input indices 0–5 here must match the GetData indices in SolveInstance.
            pManager.AddTextParameter("Element ID", "ID", "Beam element ID", GH_ParamAccess.item, "beam");
            pManager.AddCurveParameter("Element polyline", "P", "Beam patch polyline", GH_ParamAccess.item);
            pManager.AddParameter(new Param_CroSec(), "Cross-Section", "CS", "Element Cross-Section", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Mat(), "Material", "M", "Element Material", GH_ParamAccess.item);
            pManager.AddVectorParameter("Z axis orientation", "Za", "Z axis vector for the element", GH_ParamAccess.item, new Vector3d(0, 0, 1));
            // Defaults to 3, i.e. quadratic elements; 2 gives linear elements.
            pManager.AddIntegerParameter("Number of nodes per element", "N", "The number of nodes each individual element contains (2 refers to linear interpolated beam, 3 for quadratric interpolated beam", GH_ParamAccess.item, 3);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Elem(), "Beam Patch", "B", "Beam Patch to model", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mat mat = new GH_Mat();
            GH_CroSec croSec = new GH_CroSec();
            Curve crv = new PolylineCurve();
            string ID = "";
            int nN = 0;
            Vector3d zAxis = new Vector3d();

            // Any missing input ends the solve with no output set.
            if (!DA.GetData(0, ref ID)) { return; }
            if (!DA.GetData(1, ref crv)) { return; }
            if (!DA.GetData(2, ref croSec)) { return; }
            if (!DA.GetData(3, ref mat)) { return; }
            if (!DA.GetData(4, ref zAxis)) { return; }
            if (!DA.GetData(5, ref nN)) { return; }

            Polyline polyline;
            if (!crv.TryGetPolyline(out polyline)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The element curve is not a polyline."); return; }

            // The element takes the material and section values as they are, without duplicating
            // them.
            Elements.BeamPatch pat = new Elements.BeamPatch(
                polyline,
                mat.Value, croSec.Value,
                ID, zAxis, nN, true);

            DA.SetData(0, new GH_Elem(pat));
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Beam;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions refer to the component by this GUID, so changing it orphans
            // existing instances.
            get { return new Guid("3f6f7a24-9646-4127-96a0-be5346ea2b7e"); }
        }
    }
}
