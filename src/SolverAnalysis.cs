/*
 * Grasshopper component that runs the model's non-linear static solve on a deep clone of the input
 * model. It outputs the solved model, the iteration count, the final residual error and the solver
 * time. The options are passed by reference, and the values they hold after the call are the ones
 * that are output.
 */
using System;
using System.Drawing;
using System.Linq;

using Rhino.Geometry;
using Grasshopper.Kernel;

using BATS.Properties;


namespace BATS
{
  public class SolverAnalysis : GH_Component
  {

    public SolverAnalysis()
      : base("Solve Analysis", "NLAnalysis", "Solve non-linear static analysis", "BATS", "2.Solve")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
      pManager.AddParameter(new Param_Options(), "Solver Options", "O", "BATS Solver Options", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.RegisterParam(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
      pManager.Register_IntegerParam("Iterations", "It", "Number of iterations", GH_ParamAccess.item);
      pManager.Register_DoubleParam("Error", "E", "Error defined by the norm of residual vector", GH_ParamAccess.item);
      pManager.Register_DoubleParam("ElapsedTime", "T", "Report time of the solver in ms", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Defining variable to input
      var iModel = new GH_Model();
      var iOpt = new GH_Options();

      // Procceding information from input to model

      if (!DA.GetData(0, ref iModel))
      {
        return;
      }

      if (!DA.GetData(1, ref iOpt))
      {
        return;
      }

      // The solver works on the result of Duplicate and on a deep clone of the model, not on the
      // input goo itself.
      iOpt = (GH_Options)iOpt.Duplicate();
      
      var opt = iOpt.Value;
      var model = iModel.Value.DeepClone();

      // A model whose config flag is set has its analysis reset before it is solved.
      if(model.config)
        model.ResetAnalysis();

      // Only the SolveAnalysis call is timed; cloning and output are left out.
      var watch = System.Diagnostics.Stopwatch.StartNew();
      model = model.SolveAnalysis(ref opt, false);
      watch.Stop();

      DA.SetData(0, new GH_Model(model));
      DA.SetData(1, opt.total_iterations);
      DA.SetData(2, opt.final_error);
      DA.SetData(3, watch.Elapsed.TotalMilliseconds);
    }
    protected override Bitmap Icon { get { return Resources.Solver; } }
    public override Guid ComponentGuid { get { return new Guid("38774e77-ede0-4d29-998f-f0bcecee70e1"); } }
  }
}
