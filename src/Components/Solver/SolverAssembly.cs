/*
 * Grasshopper component that runs the assembly solve on a model. It duplicates the incoming model
 * and options, calls PrepareForAssembly on the model copy, then calls SolveAnalysis with the
 * options passed by reference. The result model is output together with the iteration count and
 * final error that the solve writes back into the options. When placed with no options source, it
 * creates and wires a DRSolverSettings component, as FlattenStrips does.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS.Components.Solver
{
    /// <summary>
    /// BATS component to solve the model using dynamic relaxation and kinetic damping
    /// </summary>
    public class SolverAssembly : GH_Component
    {
        public SolverAssembly()
          : base("Assembly Solver", "SolveAssembly", "Non-linear solver for fabric assembly from 2d to 3d", "BATS", "2.Solve")
        { }



        public override void AddedToDocument(GH_Document document)
        {
            // The automatic settings component is created only when the options input has no
            // source.
            if (Params.Input[1].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                DRSolverSettings option = new DRSolverSettings();
                document.AddObject(option, true, int.MaxValue);
                Params.Input[1].AddSource(option.Params.Output[0]);
                var pivot = Params.Input[1].Attributes.Pivot;
                option.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 300, pivot.Y - 11);
            }
            base.AddedToDocument(document);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Options(), "Solver Options", "O", "BATS Solver Options", GH_ParamAccess.item);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.Register_IntegerParam("Iterations", "It", "Number of iterations", GH_ParamAccess.item);
            pManager.Register_DoubleParam("Error", "E", "Error defined by the norm of residual vector", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Model model = new GH_Model();
            GH_Options options = new GH_Options();
            if (!DA.GetData(0, ref model)) return;
            if (!DA.GetData(1, ref options)) return;
            // opt_parser is passed by ref and total_iterations and final_error are read from it
            // afterwards; it comes from the duplicated options rather than from the upstream
            // instance.
            options = (GH_Options)options.Duplicate();

            OptionsParser opt_parser = options.Value;

            Model m =
                ((GH_Model)model.Duplicate())
                .Value;

            // Preparation is applied to the copy before it is solved. The output is the model that
            // SolveAnalysis returns, which may be a different object from m.
            m.PrepareForAssembly();
            Model output = m.SolveAnalysis(ref opt_parser, true);

            DA.SetData(0, new GH_Model(output));
            DA.SetData(1, opt_parser.total_iterations);
            DA.SetData(2, opt_parser.final_error);
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.AssemblySolver;

        public override Guid ComponentGuid => new Guid("550D0443-3D21-48FF-84D5-B06BA61E185A");
    }
}
