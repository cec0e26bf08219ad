/*
 * Grasshopper component that collects a name, a type, and the elastic and density values of an
 * isotropic material, builds an IsoMaterial and outputs it wrapped in GH_Mat. Name, both moduli,
 * the Poisson ratio and the density are required. A failed read of any of them returns before the
 * output is set.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using BATS.Materials;

namespace BATS.Components
{
    public class Mat_Isotropic : GH_Component
    {
        public Mat_Isotropic()
            : base("Isotropic Material", "IsoMat",
                  "Define a isotropic material",
                  "BATS", "5.Material")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Material Name", GH_ParamAccess.item, "PVCFabric"); 
            pManager.AddTextParameter("Type", "T", "Material Type", GH_ParamAccess.item, "PVCFabric"); 
            pManager.AddNumberParameter("Young modulus", "E", "Young modulus", GH_ParamAccess.item, 210 * 1e9);
            // The default shear modulus is the product 10.5e9 × 1.25, which is 13.125e9.
            pManager.AddNumberParameter("Shear modulus", "G", "Shear modulus", GH_ParamAccess.item, 10.5 * 1e9 * 1.25);
            pManager.AddNumberParameter("Poisson ratio", "ν", "Poisson ratio", GH_ParamAccess.item, 0.3);
            pManager.AddNumberParameter("Density", "ρ", "Specific density", GH_ParamAccess.item, 7800);
            // Only the type input is optional, so an unconnected type does not block the solve.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Mat(), "Material", "M", "Material", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            string type = "";
            double E = 0;
            double G = 0;
            double v = 0;
            // Never read from an input, so IsoMaterial always receives a yielding stress of 0.
            double fk = 0;
            double d = 0;

            if (!DA.GetData(0, ref name)) return;
            // This read is unchecked: if it fails, type keeps its initial value and the material
            // is still built.
            DA.GetData(1, ref type);
            if (!DA.GetData(2, ref E)) return;
            if (!DA.GetData(3, ref G)) return;
            if (!DA.GetData(4, ref v)) return;
            if (!DA.GetData(5, ref d)) return;

            // The constructor order is fk, E, name, type, density, Poisson ratio, G, which is not
            // the input order.
            Material mat = new IsoMaterial(fk, E, name, type, d, v, G);

            // The output is registered with list access but receives this single material.
            DA.SetData(0, new GH_Mat(mat));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.IsotropicMaterial;

        public override Guid ComponentGuid
        {
            get { return new Guid("3e5d24e9-9954-4ba1-9ea6-cecca07f07a4"); }
        }
    }
}
