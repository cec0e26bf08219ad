/*
 * Grasshopper component that sets a pressure and a wrinkling flag on the membranes of chosen
 * membrane patches in a model. Patch ids and pressures are paired by list position, and the flag
 * applies to every listed patch. All edits go to a deep clone of the input model, which is sent
 * out as a new model. If any id is not a patch in the model, the untouched input model is output
 * instead, and edits made for earlier ids are dropped.
 */
using BATS.Misc;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace BATS.Components.Management
{
    public class ModifyPressureOnMesh : GH_Component
    {
        public ModifyPressureOnMesh() : base("Modify MembranePatch Pressure", "ModifyPressure", "Modifies the pressure on the entire MembranePatches", "BATS", "7.Management") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddTextParameter("MembranePatch Id", "Id", "MembranePatch to modify pressure", GH_ParamAccess.list);
            pManager.AddNumberParameter("Pressures", "P", "List of pressure value for each MembranPatch face", GH_ParamAccess.list);
            // Defaults to false, so leaving it unconnected turns wrinkling off on every patch this
            // component touches.
            pManager.AddBooleanParameter("Activate Wrinkling", "W", "", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // In trial mode the component stops here and sets no output.
            if (TrialHandler.IsTrialActive)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode.");
                return;
            }
            
            GH_Model model = new GH_Model();
            List<string> ids = new List<string>();
            List<double> pressures = new List<double>();
            bool wrinkle = false;

            DA.GetData(0, ref model);
            DA.GetDataList(1, ids);
            DA.GetDataList(2, pressures);
            DA.GetData(3, ref wrinkle);

            //add values to memeber
            Model m = model.Value.DeepClone();
            // Pressures are read by the same index as ids, so the pressure list needs at least as
            // many entries as the id list.
            for (int i = 0; i < ids.Count; i++)
            {
                string id = ids[i];
                double p = pressures[i];

                // Each id must be GUID text, because Guid.Parse throws on anything else; the
                // parsed value is the patch key.
                bool exists = m.membranePatches.TryGetValue(Guid.Parse(id), out Elements.MembranePatch patch);

                if (!exists)
                {
                    // This sends out the original input rather than the clone, so nothing from
                    // this run reaches the output.
                    DA.SetData(0, model);
                    return;
                }
                foreach (Guid guid in patch.elementsIds)
                {
                    // Element ids of the patch that are not membranes are skipped and keep their
                    // values.
                    if (m.elements[guid] is Elements.Membrane membrane)
                    {
                        membrane.pressure = p;
                        membrane.wrinkle_active = wrinkle;
                    }
                }
            }
            DA.SetData(0, new GH_Model(m));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.UpdateModel;
        public override Guid ComponentGuid => new Guid("70C0C1E3-013C-4BDF-89F2-F3982DF0D643");
    }
}
