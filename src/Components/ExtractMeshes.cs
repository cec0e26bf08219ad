/*
 * Grasshopper component that takes a model and lists the mesh of each membrane patch returned by
 * GetMembraneMeshes, together with that patch's UniqueId as text. The two outputs are parallel
 * lists, so the ID at index i names the patch of the mesh at index i. The patterning update
 * component parses these strings with Guid.Parse and pairs them with its mesh branches in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BATS.Materials;
using BATS.Elements;

namespace BATS.Components
{
    public class ExtractMeshes : GH_Component
    {
        public ExtractMeshes()
            : base("ExtractMeshes", "ExtMesh",
                  "Extract membrane patch meshes",
                  "BATS", "7.Management")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_MeshParam("Mesh", "M", "Resulting Mesh from Membrane patches", GH_ParamAccess.list);
            pManager.Register_StringParam("PatchIds", "ID", "GUID of the membrane patches", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Model model = new GH_Model();

            // Without a model the method returns before setting either output.
            if (!DA.GetData(0, ref model)) return;

            model.Duplicate();

            Model m = model.Value;

            List<Mesh> meshes = new List<Mesh>();
            List<string> patchIds = new List<string>();

            // Both lists are filled in the same loop step, which keeps them aligned.
            foreach (var memPatch in m.GetMembraneMeshes())
            {
                meshes.Add(memPatch.mesh);
                patchIds.Add(memPatch.UniqueId.ToString());
            }

            DA.SetDataList(0, meshes);
            DA.SetDataList(1, patchIds);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ExtractMesh;

        public override Guid ComponentGuid
        {
            get { return new Guid("d04372ab-6667-4394-8060-b086e3ab3ffc"); }
        }
    }
}
