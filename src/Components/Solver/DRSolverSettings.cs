/*
 * Grasshopper component that gathers dynamic relaxation solver settings from eight inputs into an
 * OptionsParser and outputs it wrapped in GH_Options. When placed on a canvas, it adds two value
 * lists built from the MassTuningOption and MassUpdateOption enums and wires them to the mass
 * tuning and mass update inputs. SolveInstance returns without output if any input fails to read,
 * and every input has a default value.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS.Components.Solver
{
    /// <summary>
    /// BATS component to define the dynamic relaxation solver settings
    /// </summary>
    public class DRSolverSettings : GH_Component
    {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public DRSolverSettings()
          : base("Dynamic Relaxation Method Settings", "DRSettings", "Settings for the Dynamic Relaxation Method Solver", "BATS", "2.Solve")
        { }

        public override void AddedToDocument(GH_Document document)
        {
            // Each enum member name maps to its integer value, so selecting an item in the value
            // list sends that member's integer to the input.
            var dictMassTuning = new Dictionary<string, int>();
            foreach (var opt in Enum.GetValues(typeof(MassTuningOption)))
            {
                dictMassTuning[opt.ToString()] = (int)opt;
            }
            // The index argument must match the registration order in RegisterInputParams, where
            // mass tuning is input 3 and mass update is input 4; reordering the inputs requires
            // changing both indices.
            Misc.GHHelpers.AddValueListToDocument(this, document, 3, dictMassTuning, "MassTuning", 180, 11);

            var dictMassUpdate = new Dictionary<string, int>();
            foreach (var opt in Enum.GetValues(typeof(MassUpdateOption)))
            {
                dictMassUpdate[opt.ToString()] = (int)opt;
            }
            Misc.GHHelpers.AddValueListToDocument(this, document, 4, dictMassUpdate, "MassUpdate", 180, 11);

            base.AddedToDocument(document);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by position 0 to 7, so their order here fixes the
            // indices used there and in AddedToDocument.
            pManager.AddIntegerParameter("Solver Iterations", "Iter", "Maximum iterations for the solver.", GH_ParamAccess.item, 1000);
            pManager.AddNumberParameter("Maximum error", "Error", "Maximum allowed max nodal force of the residual vector.", GH_ParamAccess.item, 0.001);
            pManager.AddNumberParameter("Translation Non Linear Factor", "TFactor", "Non linear safety factor to time-step in DRM.", GH_ParamAccess.item, 1.1);
            // The default must stay a defined MassTuningOption value, because the integer is cast
            // to the enum without a range check.
            pManager.AddIntegerParameter("Mass Tuning Type", "MT", "Mass Tuning option.", GH_ParamAccess.item, (int)MassTuningOption.MassTuning);
            pManager.AddIntegerParameter("Mass Update", "MU", "Mass update option.", GH_ParamAccess.item, (int)MassUpdateOption.KEUpdate);
            pManager.AddNumberParameter("Artificial radius of gyration", "Rg", "Artigifical radius of gyration to be used in the beam elements.", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Load Steps", "LS", "Load Steps to assign to solver", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("Report", "R", "Non linear safety factor for rotations to guarantee convengence", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Options(), "Solver Options", "O", "BATS Solver Options", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These initial values are used only if a read succeeds, since SolveInstance returns
            // as soon as any read fails.
            int n_iterations = 1;
            double max_error = 0.0001;
            double non_linear_factor = 1.0;
            bool report = false;
            int mass_tuning = 0;
            int mass_update = 0;
            double artifical_radius_gyration = 0.0;
            int load_steps = 1;

            if (!DA.GetData(0, ref n_iterations)) return;
            if (!DA.GetData(1, ref max_error)) return;
            if (!DA.GetData(2, ref non_linear_factor)) return;
            if (!DA.GetData(3, ref mass_tuning)) return;
            if (!DA.GetData(4, ref mass_update)) return;
            if (!DA.GetData(5, ref artifical_radius_gyration)) return;
            if (!DA.GetData(6, ref load_steps)) return;
            if (!DA.GetData(7, ref report)) return;


            // Report is passed positionally, followed by one implicit iteration.
            OptionsParser o = new OptionsParser(
                type: SolverType.DynamicRelaxation,
                iterations: n_iterations,
                error: max_error,
                nlFactor: non_linear_factor,
                masstuning: (MassTuningOption)mass_tuning,
                update: (MassUpdateOption)mass_update,
                report,
                1,
                DampingMode.KinecticDamping);
            // The gyration radius and the load steps are set after construction because the
            // constructor takes no argument for them.
            o.artificial_gyration_radius = artifical_radius_gyration;
            o.load_steps = load_steps;
            // A new OptionsParser is built on every solve; SolverAssembly and FlattenStrips
            // duplicate it before use.
            DA.SetData(0, new GH_Options(o));

        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.SolverOption;

        public override Guid ComponentGuid => new Guid("0E5B11CA-F4E0-44C3-92E4-9C3943E27EB3");
    }
}
