using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;

namespace BATS
{
    /// <summary>
    /// Wraps form finding by the Natural Force Density Method as a canvas component.
    /// </summary>
    public class SolverFormFinding : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SolverFormFinding class.
        /// </summary>
        public SolverFormFinding()
          : base("Solve Form Finding", "FormFinding",
              "Perform the form-finding according to the Natural Force Density Method",
              "BATS", "2.Solve")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            // Defaults to a single iteration when nothing is connected.
            pManager.AddIntegerParameter("Number of Iterations", "It", "Number of iterations of the form-finding algorithm", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // loading the registers
            // ----------------------
            var gH_Model = new GH_Model();
            int maxIter = 0;

            if (!DA.GetData(0, ref gH_Model)) { return; }
            if (!DA.GetData(1, ref maxIter)) { return; }

            // Only the iteration cap is set, and every other option keeps its default.
            var op = new OptionsParser { max_iterations = maxIter };

            // solving
            // ----------------------
            var model = ((GH_Model)gH_Model.Duplicate()).Value.SolveFormFinding(ref op);
            
            // output
            // ----------------------
            DA.SetData(0, new GH_Model(model));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.FormFinding;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("744ae65c-8a4e-40b5-a46c-e96e2e7657a9"); }
        }
    }
}
