using BATS.Elements;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BATS.Components
{
    /// <summary>
    /// Copies the input model, attaches each listed membrane patch's strip meshes to it as
    /// MembraneStrips, then rebuilds it.
    /// </summary>
    public class UpdateModelFromPatterning : GH_Component
    {
        GH_Structure<GH_Mesh> meshes = new GH_Structure<GH_Mesh>();
        public UpdateModelFromPatterning()
            : base("Update model from patterning", "PatterningUpdate",
                "Sets patterned strips of each MembraneMesh of the model",
                "BATS", "6.Patterning")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.AddMeshParameter("Patterning Strip Meshes", "M", "A list of strip meshes is provided by each MembraneMesh in order outputed in ExtractMeshes components", GH_ParamAccess.tree);
            pManager.AddTextParameter("Patch Guids", "ID", "The indentifier of the modified MembranePatch", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Optional Plane", "Plane", "Plane used for the projection of the strips. The projected is used as initial configration for the flattening process.", GH_ParamAccess.tree);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            meshes = new GH_Structure<GH_Mesh>();
            GH_Model model = new GH_Model();
            List<string> strMem_IDs = new List<string>();
            GH_Structure<GH_Plane> planes = new GH_Structure<GH_Plane>();

            if (!DA.GetData(0, ref model)) return;
            if (!DA.GetDataTree(1, out meshes)) return;
            if (!DA.GetDataList(2, strMem_IDs)) return;
            DA.GetDataTree(3, out planes);

            // Guid.Parse throws a FormatException for any ID string that is not a GUID, which
            // fails the solve.
            List<Guid> membraneKEYS = strMem_IDs.Select(s => Guid.Parse(s)).ToList(); //this keys correspond to the original model
            Model m = (model.Duplicate() as GH_Model).Value;

            // The nth branch is paired with the nth ID, so IDs must come in the same order as the
            // mesh branches, one of each for every patch updated; other patches stay as they are.
            if (membraneKEYS.Count != meshes.Branches.Count)
            {
                throw new Exception("provided branches does not match the number of membrane patch ids");
            }

            // Planes are used only when the plane tree holds as many items in total as the mesh
            // tree. Strip s of branch 2 then takes plane item s of plane branch 2.
            bool planify = planes.Count() == meshes.Count();

            int pointer = 0;
            foreach (Guid key in membraneKEYS)
            {
                // The indexer throws KeyNotFoundException if an ID is not in membranePatches.
                var patch = m.membranePatches[key];

                for (int s = 0; s < meshes.Branches[pointer].Count; s++)
                {
                    // A strip name is the patch identifier plus "strip" plus its index, e.g. strip
                    // 0 ends in "strip0". Each strip takes the patch material and cross section.
                    MembraneStrip strip = new MembraneStrip(meshes.Branches[pointer][s].Value, patch.Identifier + "strip" + s.ToString(), patch.Material, (CrosSec.CroSec_Plane)patch.CrossSection);

                    if (planify)
                    {
                        strip.MeshPlane = planes.get_DataList(pointer)[s].Value;
                    }
                    patch.strips.Add(strip);
                }                

                // The counter indexes the mesh and plane branches of the current ID.
                pointer++;
            }

            // Runs once, after strips have been added to every patch; the stress mapping gives
            // each strip its membranes and carries the analysed stresses onto them.
            m.BuildModel(true);
            DA.SetData(0, new GH_Model(m));
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            return;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.UpdateMembraneWithStrips;

        public override Guid ComponentGuid
        {
            get { return new Guid("a63067fb-9ac4-4fa4-947d-12ca572985b4"); }
        }
    }
}
