/*
 * Grasshopper component that reads the flattened meshes and their planes from the strips of a
 * model's membrane patches, without running any flattening itself. SolveInstance stops with an
 * error while the trial is active. It then takes either all patches or those named by the optional
 * id list and walks their strips in order, adding each strip's plane and flattened mesh to two
 * parallel output lists. Item k of the mesh output and item k of the plane output belong to the
 * same strip.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace BATS.Components.Patterning
{
    /// <summary>
    /// BATS component to do the patterning of a type out of a model
    /// </summary>
    public class GetFlattenedStrips : GH_Component
    {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public GetFlattenedStrips()
          : base("Get Flattened Strips", "GetFlatStrip", "Get the flattened model membrane strips", "BATS", "6.Patterning")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddTextParameter("MeshPatch Ids", "Ids", "The MeshPatch Id's to retrieve the strips (Optional). If none provides returns all strips in the model", GH_ParamAccess.list);

            // With the id input left unconnected, GetDataList leaves the list empty and every
            // patch in the model is read.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_MeshParam("Flattened Meshes", "Meshes", "The flattened meshes", GH_ParamAccess.list);
            pManager.Register_PlaneParam("Flattened Plane", "Plane", "The plane where the mesh was flattened", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Misc.TrialHandler.IsTrialActive)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode. Trial starts at " +
                    Misc.TrialHandler.maxDateTime.ToShortDateString() + ".");
                return;
            }
            GH_Model model = new GH_Model();
            List<string> membraneIds = new List<string>();

            if (!DA.GetData(0, ref model)) return;
            DA.GetDataList(1, membraneIds);

            Model m =
                ((GH_Model)model.Duplicate())
                .Value;


            List<Mesh> flatten_meshes = new List<Mesh>();
            List<Plane> flattened_meshes_plane = new List<Plane>();

            IEnumerable<Elements.MembranePatch> membranesToRead;
            // The null check also covers the case where the list is null, in which case all
            // patches are read as well.
            if (membraneIds == null || membraneIds.Count == 0)
                membranesToRead = m.membranePatches.Values;
            else
                membranesToRead = membraneIds.Select(id => m.membranePatches[Guid.Parse(id)]);

            foreach (var membrane in membranesToRead)
            {
                foreach (var strip in membrane.strips)
                {
                    // Plane and mesh are added together so the two output lists keep the same
                    // length and stay aligned.
                    flattened_meshes_plane.Add(strip.MeshPlane);
                    flatten_meshes.Add(strip.MeshFlattened);
                }
            }

            DA.SetDataList(0, flatten_meshes);
            DA.SetDataList(1, flattened_meshes_plane);
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.Flattening;

        public override Guid ComponentGuid => new Guid("C2336835-D1E3-4CB7-A804-4D760A92352B");
    }
}
