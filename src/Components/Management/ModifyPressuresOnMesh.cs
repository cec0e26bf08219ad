/*
 * Grasshopper component that sets the pressure and the wrinkling flag of the membrane elements in
 * chosen membrane patches of a cloned model. Patch ids arrive as a list of strings and pressures
 * as a data tree. Branch i supplies the values for id i, and within a branch the values are handed
 * out in order to the patch's membrane elements. One wrinkling flag is applied to every element
 * that receives a pressure, and the output is a new model wrapping the modified clone.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace BATS.Components.Management
{
    /// <summary>
    /// BATS component to modify the pressures of the membrane patches of a model
    /// </summary>
    public class ModifyPressuresOnMesh : GH_Component
    {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public ModifyPressuresOnMesh()
          : base("Modify MembranePatch Pressures", "ModifyPressures", "Modifies the pressure of each element in a MembranePatch", "BATS", "7.Management")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddTextParameter("MembranePatch Id", "Id", "MembranePatch to modify pressure", GH_ParamAccess.list);
            pManager.AddNumberParameter("Pressures", "P", "List of pressure value for each MembranPatch face", GH_ParamAccess.tree);
            // Wrinkling defaults to off when nothing is connected.
            pManager.AddBooleanParameter("Activate Wrinkling", "W", "", GH_ParamAccess.item, false);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Misc.TrialHandler.IsTrialActive)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode.");
                return;
            }
            var model = new GH_Model();
            var ids = new List<string>();
            var pressures = new GH_Structure<GH_Number>();
            bool wrinkle = false;

            DA.GetData(0, ref model);
            DA.GetDataList(1, ids);
            DA.GetDataTree(2, out pressures);
            DA.GetData(3, ref wrinkle);

            var m = model.Value.DeepClone();
            var pressures_branches = pressures.Branches;
            // Ids and pressure branches are paired by position, so branch i must belong to id i; ids
            // past the last branch take the last branch.
            for (int i = 0; i < ids.Count; i++)
            {
                var id = ids[i];
                // With three branches and five ids, ids 3 and 4 both read branch 2.
                var pressure_branch = pressures_branches[Math.Min(i, pressures_branches.Count - 1)].Select(n => n.Value).ToList();
                int j = 0;

                // Guid.Parse throws on a string that is not a GUID. An id that is not in the model
                // ends the solve at once and outputs the unmodified input model, so changes
                // already made to the clone for earlier ids are not output.
                if (!m.membranePatches.TryGetValue(Guid.Parse(id), out var membrane))
                {
                    DA.SetData(0, model);
                    return;
                }

                // Pressures are taken in the patch's element order, counting membrane elements
                // only; elements past the last value take the last value.
                foreach (var membraneEleId in membrane.elementsIds)
                {
                    // Element ids that point to non-membrane elements are skipped and do not
                    // advance j; for elements [membrane, beam, membrane] and pressures [5, 7], the
                    // two membranes get 5 and 7.
                    if (m.elements[membraneEleId] is Elements.Membrane membraneEle)
                    {
                        membraneEle.pressure = pressure_branch[Math.Min(j, pressure_branch.Count - 1)];
                        membraneEle.wrinkle_active = wrinkle;
                        j++;
                    }

                }

            }
            // Output is set only after every id has been found and processed.
            DA.SetData(0, new GH_Model(m));
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.UpdateModel;

        public override Guid ComponentGuid => new Guid("47f7753e-e735-4f3d-a1e6-8410bd635822");
    }
}
