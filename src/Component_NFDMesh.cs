/*
 * Grasshopper component that turns a mesh into a membrane patch element. It reads a mesh, two
 * imposed principal stresses, a pressure, a wrinkle flag, a cross-section, a material and a
 * director-plane normal, builds a MembranePatch from them and outputs it wrapped as an element.
 * SolveInstance reads inputs by position, so its indices must stay aligned with the order in which
 * RegisterInputParams adds them.
 */
using BATS.Elements;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace BATS
{
    public class Component_NFDMesh : GH_Component
    {
        public Component_NFDMesh() : base("Membrane Patch", "Membrane", "Create a membrane patch. A patch is constructed by a series of triangular elements", "BATS", "1.Assembly") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Msh", "Mesh to assign membrane elements", GH_ParamAccess.item);
            // The 0.0 default here differs from the initial value 1 that SolveInstance gives
            // sigma1 and sigma2; those locals are overwritten whenever GetData succeeds.
            pManager.AddNumberParameter("Sigma 1 ", "S1", "Imposed first principal stress", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Sigma 2 ", "S2", "Imposed second principal stress", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Pressure ", "P", "Pressure load", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Active Wrinkle", "W", "Activate Winkle behaviour", GH_ParamAccess.item, false);
            pManager.AddParameter(new Param_CroSec(), "Cross-Section", "CS", "Membrane Cross-Section", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Mat(), "Material", "M", "Membrane Material", GH_ParamAccess.item);

            // Defaults to the world X axis when nothing is connected.
            pManager.AddVectorParameter("Director plane", "V", "Normal of director plane (use in form-finding only)", GH_ParamAccess.item, Vector3d.XAxis);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Elem(), "Membrane Patch", "M", "Membrane patch to model");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            Mesh inMesh = new Mesh();
            double sigma1 = 1, sigma2 = 1, pressure = 0;
            bool wrinkle = false;
            GH_Mat goomat = new GH_Mat();
            GH_CroSec goocrosec = new GH_CroSec();
            Vector3d planeNormal = new Vector3d();
          
            // Each index matches the registration order above; any failed read ends this call
            // without setting an output.
            if (!DA.GetData(0, ref inMesh)) return;
            if (!DA.GetData(1, ref sigma1)) return;
            if (!DA.GetData(2, ref sigma2)) return;
            if (!DA.GetData(3, ref pressure)) return;
            if (!DA.GetData(4, ref wrinkle)) return;
            if (!DA.GetData(5, ref goocrosec)) return;
            if (!DA.GetData(6, ref goomat)) return;
            if (!DA.GetData(7, ref planeNormal)) return;

            // The patch gets an empty identifier and takes the Value held by each wrapper.
            var patch = new MembranePatch("", goomat.Value, goocrosec.Value, inMesh, sigma1, sigma2, planeNormal, pressure, wrinkle);

            // Send
            DA.SetData(0, new GH_Elem(patch));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Membrane;
        /// <summary>
        /// The Guid must stay fixed so saved Grasshopper definitions can find this component again.
        /// </summary>
        public override Guid ComponentGuid => new Guid("31569da2-cfe5-4837-95d3-f607becad42e");
    }
}
