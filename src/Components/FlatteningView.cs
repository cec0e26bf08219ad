/*
 * Grasshopper component that previews one flattened membrane strip of a model as a false-coloured
 * mesh and outputs the matching legend colours and values. When it is added to a document, it
 * wires value lists holding the result and display enum choices to inputs 1 and 2. SolveInstance
 * parses those strings, picks a strip, asks its FlatteningModel for a coloured mesh and stores
 * that mesh in a field. ClippingBox and DrawViewportWires then read that field, so the preview
 * shows the mesh of the last solve that got that far.
 */
using BATS.Enums;
using BATS.Misc;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BATS.Components
{
    public class FlatteningView : GH_Component
    {
        private MembraneResultType membraneResult;
        /// <summary>
        /// Starts as an empty mesh so the preview members have something to work on before the
        /// first solve.
        /// </summary>
        private Mesh mesh = new Mesh();

        public FlatteningView()
            : base("FlateningView", "FlatteningView",
                "Visualization of flattened membranes",
                "BATS", "3.Results")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            const string modelDescription = "Model to procede";

            pManager.AddParameter(new Param_Model(), "M", "Model", modelDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Stress Type", "S", "Defines values to preview", GH_ParamAccess.item);
            pManager.AddTextParameter("Stress View", "T", "Defines element stress or nodal stresses view", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Strip Idx", "Id", "Strip ", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_ColourParam("Legend C", "C", "C Values", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Legend T", "T", "T Values", GH_ParamAccess.list);
        }

        public override void AddedToDocument(GH_Document document)
        {
            Dictionary<string, string> dictMembrane = new Dictionary<string, string>();

            foreach (MembraneResultType mode in Enum.GetValues(typeof(MembraneResultType)))
            {
                // Keys are the labels shown in the list and values are enum names, which
                // Enum.Parse in SolveInstance turns back into members.
                dictMembrane[EnumToString.UIString(mode)] = mode.ToString();
            }
            GHHelpers.AddValueListToDocument(this, document, 1, dictMembrane, "Stress Type", 180, 11);

            Dictionary<string, string> dictDisplay = new Dictionary<string, string>();
            foreach (DisplayMode mode in Enum.GetValues(typeof(DisplayMode)))
            {
                dictDisplay[EnumToString.UIString(mode)] = mode.ToString();
            }
            GHHelpers.AddValueListToDocument(this, document, 2, dictDisplay, "Stress View", 180, 11);

            base.AddedToDocument(document);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (TrialHandler.IsTrialActive)
            {
                // While the trial is active, the component only reports this error and produces no
                // output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode. Trial starts at " + TrialHandler.maxDateTime.ToShortDateString() + ".");
                return;
            }

            //inputs
            string displayModeString = "";
            string resultsTypeString = "";
            int strip_idx = 0;
            GH_Model model = new GH_Model();
            if (!DA.GetData(0, ref model)) return;
            if (!DA.GetData(1, ref resultsTypeString)) return;
            if (!DA.GetData(2, ref displayModeString)) return;
            if (!DA.GetData(3, ref strip_idx)) return;

            model.Duplicate();
            Model m = model.Value;


            // Parsing ignores case; text that names no member throws ArgumentException.
            DisplayMode displayMode = (DisplayMode)Enum.Parse(typeof(DisplayMode), displayModeString, true);
            membraneResult = (MembraneResultType)Enum.Parse(typeof(MembraneResultType), resultsTypeString, true);

            // The strips of all patches are flattened into one list in the dictionary's
            // enumeration order, so the index counts across patches: with patches of 3 and 2
            // strips, index 4 is the second strip of the second patch. An index outside that range
            // throws. The threshold is fixed at 0 to 1 and the wrinkling tolerance at 0.001.
            mesh = m.membranePatches.SelectMany(mp => mp.Value.strips).ToList()[strip_idx].FlatteningModel.DisplayMembranesMesh(membraneResult, displayMode, out var legend, new Interval(0, 1), 0.001);

            legend.Item1.Reverse();
            DA.SetDataList(0, legend.Item1);
            DA.SetDataList(1, legend.Item2); 
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.FlatteningView;

        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox
        {
            get
            {
                return mesh.GetBoundingBox(false);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            args.Display.DrawMeshFalseColors(mesh);
            args.Display.DrawMeshWires(mesh, System.Drawing.Color.Black);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3bc33aba-d7b2-479a-9619-d8d10065b10c"); }
        }
    }
}
