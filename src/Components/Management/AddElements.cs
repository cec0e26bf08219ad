/*
 * Grasshopper component that takes a model and a list of elements and outputs a copy of the model
 * with the linear patches among those elements added to it. SolveInstance stops with an error
 * message while the trial is active. Otherwise it reads the model and the element list and works
 * on the result of DeepClone rather than on the input model. Each linear patch is registered and
 * then computed in turn before the copy is emitted as a new GH_Model.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace BATS.Components.Management
{
    /// <summary>
    /// BATS component add elements to a model
    /// </summary>
    public class AddElements : GH_Component
    {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public AddElements()
          : base("Add elements", "AddElements", "Add elements to the model", "BATS", "7.Management")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Elem(), "New Elements", "Es", "Elements to add", GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // While the trial is active the output is left unset, so downstream components receive
            // no model.
            if (Misc.TrialHandler.IsTrialActive)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode. Trial started at " +
                    Misc.TrialHandler.maxDateTime.ToShortDateString() + ".");
                return;
            }
            var model = new GH_Model();
            var elems = new List<GH_Elem>();

            DA.GetData(0, ref model);
            DA.GetDataList(1, elems);

            var m = model.Value.DeepClone();

            foreach (var e in elems)
            {
                // Only LinearPatch elements are handled; any other element type in the list is
                // skipped without a message.
                if (e.Value is Elements.LinearPatch linearPatch)
                {
                    // The patch is registered under its UniqueId before ComputeLinearPatch is
                    // called on it, so the computation runs with the patch already part of the
                    // model.
                    m.linearPatches.Add(linearPatch.UniqueId, linearPatch);
                    m.ComputeLinearPatch(linearPatch, false);
                }

            }

            // The output wraps the modified clone, so the model on the input keeps its original
            // patch set.
            DA.SetData(0, new GH_Model(m));
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.UpdateModel;

        public override Guid ComponentGuid => new Guid("79610327-a719-45b5-a798-716abaf094fc");
    }
}
