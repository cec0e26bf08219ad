/*
 * Grasshopper component that shows membrane results of a model: it outputs a colour-mapped mesh
 * with its legend and can preview principal stress directions as lines. AddedToDocument attaches
 * value lists with the result and display enum choices to inputs 1 and 2. SolveInstance reads all
 * seven inputs into locals and fields, parses the two choice strings and lets the model build the
 * coloured mesh. It then calls LoadClassData, which fills the shared vectors and anchors lists for
 * the chosen result. DrawViewportWires later turns those two lists into lines, so they must stay
 * the same length.
 */
using BATS.Elements;
using BATS.Enums;
using BATS.Misc;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;

namespace BATS.Components
{
    public class MembraneView : GH_Component
    {
        /// <summary>
        /// Set from the Show Principal Direction input; when false, no direction lines are drawn.
        /// </summary>
        private bool scaling;
        private MembraneResultType membraneResult;
        /// <summary>
        /// Parallel to anchors: entry i is the direction line of the membrane whose centre is
        /// anchors[i].
        /// </summary>
        private List<Vector3d> vectors = new List<Vector3d>();
        private List<Point3d> anchors = new List<Point3d>();
        private int lineThickness = 1;
        private double wrinklingTolerance = 0.001;

        public MembraneView()
            : base("MembraneView", "MembraneView",
                "Visualization of membrane elements",
                "BATS", "3.Results")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            const string modelDescription = "Model to procede";

            pManager.AddParameter(new Param_Model(), "Model", "M", modelDescription, GH_ParamAccess.item);
            pManager.AddTextParameter("Preview Type", "PT", "Defines values to preview", GH_ParamAccess.item);
            pManager.AddTextParameter("Display Type", "DT", "Defines element stress or nodal stresses view", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Show Principal Direction", "PD", "Sets the scaling of the principal vectors (ignored if is 0)", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Principal Direction Line Thickness", "DT", "", GH_ParamAccess.item, 2);
            pManager.AddIntervalParameter("Thresshold", "T", "", GH_ParamAccess.item, new Interval(0,1));
            pManager.AddNumberParameter("Wrinkling Thresshold", "WT", "", GH_ParamAccess.item, 0.001);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_MeshParam("Mesh", "Mesh", "Resulting Mesh from Membrane elements");
            pManager.Register_ColourParam("Legend C", "C", "C Values", GH_ParamAccess.list);
            pManager.Register_StringParam("Legend T", "T", "T Values", GH_ParamAccess.list);
        }

        public override void AddedToDocument(GH_Document document)
        {
            Dictionary<string, string> dictMembrane = new Dictionary<string, string>();

            foreach (MembraneResultType mode in Enum.GetValues(typeof(MembraneResultType)))
            {
                dictMembrane[EnumToString.UIString(mode)] = mode.ToString();
            }
            GHHelpers.AddValueListToDocument(this, document, 1, dictMembrane, "Preview Type", 180, 11);

            Dictionary<string, string> dictDisplay = new Dictionary<string, string>();
            foreach (DisplayMode mode in Enum.GetValues(typeof(DisplayMode)))
            {
                dictDisplay[EnumToString.UIString(mode)] = mode.ToString();
            }
            GHHelpers.AddValueListToDocument(this, document, 2, dictDisplay, "Display Type", 180, 11);

            base.AddedToDocument(document);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //inputs
            string displayModeString = "";
            string resultsTypeString = "";
            GH_Model model = new GH_Model();
            // Starts unset and is replaced by input 5, which defaults to 0 to 1 and is passed to
            // DisplayMembranesMesh.
            var t = Interval.Unset;
            if (!DA.GetData(0, ref model)) return; 
            if (!DA.GetData(1, ref resultsTypeString)) return;
            if (!DA.GetData(2, ref displayModeString)) return;
            if (!DA.GetData(3, ref scaling)) return;
            if (!DA.GetData(4, ref lineThickness)) return;
            if (!DA.GetData(5, ref t)) return;
            if (!DA.GetData(6, ref wrinklingTolerance)) return;

            
            model.Duplicate();
            var m = model.Value;

            // Both parses ignore case and throw ArgumentException for text that names no member.
            DisplayMode displayMode = (DisplayMode)Enum.Parse(typeof(DisplayMode), displayModeString, true);

            membraneResult = (MembraneResultType)Enum.Parse(typeof(MembraneResultType), resultsTypeString, true);

            var mesh = m.DisplayMembranesMesh(membraneResult, displayMode, out var legend, t, wrinklingTolerance);

            // Must follow the assignment of membraneResult, since LoadClassData branches on that
            // field.
            LoadClassData(m);

            DA.SetData(0, mesh);

            // Only the colours in Item1 pass through Reverse; the texts in Item2 keep their order.
            legend.Item1.Reverse();
            DA.SetDataList(1, legend.Item1);
            DA.SetDataList(2, legend.Item2); 
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.MembraneView;

        /// <summary>
        /// Rebuilds vectors and anchors from the model's Membrane elements. For result types other
        /// than the two principal stresses and wrinkling, both lists stay empty, so nothing is
        /// drawn.
        /// </summary>
        public void LoadClassData(Model model)
        {
            var mems = model.elements.Values.OfType<Membrane>().ToList();
            vectors.Clear();
            anchors.Clear();
            if(membraneResult == MembraneResultType.FirstPrincipalStress)
            {
                foreach (var mem in mems)
                {
                    // An element is skipped only when its first principal stress is at or below
                    // the wrinkling tolerance and wrinkling is active for it.
                    if(!(mem.principal_stress[0] <= wrinklingTolerance && mem.wrinkle_active))
                    {
                        var principal_direction = mem.first_principal_direction;
                        principal_direction.Unitize();
                        principal_direction *= Math.Sqrt(mem.area);
                        vectors.Add(principal_direction);
                        anchors.Add(mem.center_point);
                    }
                }
            }

            else if (membraneResult == MembraneResultType.SecondPrincipalStress)
            {
                foreach (var mem in mems)
                {
                    if (!(mem.principal_stress[1] <= wrinklingTolerance && mem.wrinkle_active))
                    {
                        var principal_direction = mem.second_principal_direction;
                        principal_direction.Unitize();
                        principal_direction *= Math.Sqrt(mem.area);
                        vectors.Add(principal_direction);
                        anchors.Add(mem.center_point);
                    }
                }
            }

            else if (membraneResult == MembraneResultType.Wrinkling)
            {
                foreach (var mem in mems)
                {
                    // Only elements with wrinkling active, a first principal stress above the
                    // tolerance and a second at or below it get a line, drawn along the first
                    // principal direction.
                    if (mem.wrinkle_active && !(mem.principal_stress[0] <= wrinklingTolerance) && !(mem.principal_stress[1] > wrinklingTolerance))
                    {
                        var principal_direction = mem.first_principal_direction;
                        principal_direction.Unitize();
                        principal_direction *= Math.Sqrt(mem.area);
                        vectors.Add(principal_direction);
                        anchors.Add(mem.center_point);
                    }
                }
            }
        }

        public override bool IsPreviewCapable => true;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (!scaling) return;

            var lines = new List<Line>();

            for (int i = 0; i < vectors.Count; i++)
            {
                // The line starts half a vector before the centre and runs along the vector, so it
                // is centred on the element: a 0.2 vector spans 0.1 on each side.
                lines.Add(new Line(anchors[i] - 0.5 * vectors[i], vectors[i]));
            }

            args.Display.DrawLines(lines, System.Drawing.Color.Gray, lineThickness);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8e0010ce-05ed-4e96-98a2-9dc9abe04cfc"); }
        }
    }
}
