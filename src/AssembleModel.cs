using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS
{
    public class AssembleModel : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the AssembleModel class.
        /// </summary>
        public AssembleModel()
          : base("Assemble_Model", "AssMod",
              "Assemble Model for BATS procedure",
              "BATS", "1.Assembly")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Elem(), "Elements", "E", "Structural Elements", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Pload(), "Point Loads", "PL", "Point Loads", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Supp(), "Supports", "S", "Supports", GH_ParamAccess.list);
            pManager.AddVectorParameter("Gravity", "G", "Gravity vector", GH_ParamAccess.item, new Vector3d(0, 0, -9.81));
            pManager.AddNumberParameter("Tolerance", "T", "Model tolerance", GH_ParamAccess.item, 0.05);
            pManager.AddTextParameter("Name", "N", "Model Name", GH_ParamAccess.item, "");

            // Loads and supports may be left unconnected; their lists then stay empty.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // I/O
            List<GH_Elem> GHin_elems = new List<GH_Elem>();
            List<GH_Pload> GHin_pLoads = new List<GH_Pload>();
            List<GH_Supp> GHin_supps = new List<GH_Supp>();
            double tol = 0;
            Vector3d gravity = new Vector3d();
            string name = "";

            // The return values are not checked, so missing inputs fall through as empty lists or
            // default values.
            DA.GetDataList(0, GHin_elems);
            DA.GetDataList(1, GHin_pLoads);
            DA.GetDataList(2, GHin_supps);
            DA.GetData(3, ref gravity);
            DA.GetData(4, ref tol);
            DA.GetData(5, ref name);

            if (string.IsNullOrEmpty(name))
            {
                // An unsaved document has a null FilePath. Path.GetFileNameWithoutExtension
                // returns null for null input, so the name becomes "".
                name = Path.GetFileNameWithoutExtension(Instances.ActiveCanvas.Document.FilePath) ?? "";
            }

            // Duplicate GH Elems
            List<Elements.Element> elems = new List<Elements.Element>();
            List<PLoad> pLoads = new List<PLoad>();
            List<Supp> supps = new List<Supp>();

            foreach (GH_Elem GHin_elem in GHin_elems)
            {
                // Duplicating means building the model does not alter the element, load and
                // support instances that other components downstream also hold.
                GH_Elem GHElem = (GH_Elem)GHin_elem.Duplicate();
                elems.Add(GHElem.Value);
            }
            foreach (GH_Pload GHin_pLoad in GHin_pLoads)
            {
                GH_Pload GHPLoad = (GH_Pload)GHin_pLoad.Duplicate();
                pLoads.Add(GHPLoad.Value);
            }
            foreach (GH_Supp GHin_supp in GHin_supps)
            {
                GH_Supp GHSupp = (GH_Supp)GHin_supp.Duplicate();
                supps.Add(GHSupp.Value);
            }

            // Run
            Model mod = new Model(elems, gravity, pLoads, supps, tol);
            mod.Name = name;
            mod.BuildModel(false);

            // Output
            DA.SetData(0, new GH_Model(mod));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.AssembleModel;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("3b93c83c-11ee-4ead-8e8c-d3cb1df4ea4b"); }
        }
    }
}
