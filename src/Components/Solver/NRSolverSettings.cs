/*
 * Grasshopper component that packs the Newton-Raphson solver settings into an OptionsParser and
 * outputs it as GH_Options. The settings are the maximum number of iterations, the allowed norm of
 * the residual vector and the number of load steps.
 */
using System;
using Grasshopper.Kernel;

namespace BATS.Components.Solver
{
    public class NRSolverSettings : GH_Component
    {
        public NRSolverSettings()
            : base("Newthon Raphson Method Settings", "NRSettings",
                "Settings for the Newthon Raphson Method Solver",
                "BATS", "2.Solve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Solver Iterations", "It", "Maximum iterations for the solver", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Maximum error", "E", "Maximum allowed norm of the residual vector", GH_ParamAccess.item, 1e-3);
            //Load steps
            pManager.AddIntegerParameter("Load Steps", "LS", "Number of load steps for solution", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Options(), "Solver Options", "O", "BATS Solver Options");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These initial values are overwritten by the inputs, whose defaults are 100, 1e-3 and
            // 1; if any read fails, the method returns without output.
            int iterations = 1;
            double maxError = 1e-4;
            int load_steps = 1;

            if (!DA.GetData(0, ref iterations)) return;
            if (!DA.GetData(1, ref maxError)) return;
            if (!DA.GetData(2, ref load_steps)) return;

            // The fourth constructor argument is a fixed 1 that comes from no input. Load steps
            // are not a constructor argument, so they are assigned on the next line.
            OptionsParser opt = new OptionsParser(SolverType.NewtonRaphson, iterations, maxError, 1);
            opt.load_steps = load_steps;

            DA.SetData(0, new GH_Options(opt));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.SolverOption;

        public override Guid ComponentGuid
        {
            get { return new Guid("5752f7ef-2652-49e5-a670-da563b0f8533"); }
        }
    }
}
