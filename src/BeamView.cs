using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using BATS.CrosSec;
using BATS.Elements;
using System.Linq;


namespace BATS
{

    public class BeamView : GH_Component
    {
        /// <summary>
        /// Rebuilt on every solve so the output never carries meshes from an earlier run.
        /// </summary>
        private List<Mesh> meshes = new List<Mesh>();

        public BeamView() : base("Beam View", "BeamView", "Vizualization of beam elements", "BATS", "3.Results")
        { }


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.AddTextParameter("Result Type", "T", "Selects the type of result (if forces, stresses or none)", GH_ParamAccess.item);
            pManager.AddTextParameter("Direction", "D", "Selects the type of result (if forces, stresses or none)", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_MeshParam("Meshes", "M", "Resulting Linear meshes", GH_ParamAccess.list);
            pManager.Register_ColourParam("Legend C", "C", "C Values", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Legend T", "T", "T Values", GH_ParamAccess.list);
        }

        /// <summary>
        /// Wires a value list to each unconnected text input so the user picks from valid enum
        /// names instead of typing them.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // If the Result parameter isn't set to a source, add a value list
            if (Params.Input[1].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var valueList = new Grasshopper.Kernel.Special.GH_ValueList();

                valueList.CreateAttributes();
                valueList.NickName = "Type";
                valueList.ListItems.Clear(); // Clear the list before adding items

                foreach (Result result_ in Enum.GetValues(typeof(Result)))
                {
                    // Add enum values to the value list
                    valueList.ListItems.Add(
                        new Grasshopper.Kernel.Special.GH_ValueListItem(result_.ToString(), "\"" + result_.ToString() + "\"")
                    );
                }

                // Adding the list to the document before AddSource lets the input take it as a
                // real source in the canvas.
                document.AddObject(valueList, false, int.MaxValue);
                Params.Input[1].AddSource(valueList);

                // Placed left of the input grip, so the list sits beside the component it feeds.
                var x = Params.Input[1].Attributes.Pivot;
                valueList.Attributes.Pivot = new PointF(x.X - 120, x.Y - 11);
            }

            // If the Direction parameter isn't set to a source, add a value list
            if (Params.Input[2].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var valueList = new Grasshopper.Kernel.Special.GH_ValueList();

                valueList.CreateAttributes();
                valueList.NickName = "Direction";
                valueList.ListItems.Clear(); // Clear the list before adding items

                foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                {
                    // Add enum values to the value list
                    valueList.ListItems.Add(
                        new Grasshopper.Kernel.Special.GH_ValueListItem(direction.ToString(), "\"" + direction.ToString() + "\"")
                    );
                }

                // Same pattern as the result list, but for the Direction enum.
                document.AddObject(valueList, false, int.MaxValue);
                Params.Input[2].AddSource(valueList);

                var x = Params.Input[2].Attributes.Pivot;
                valueList.Attributes.Pivot = new PointF(x.X - 120, x.Y - 11);

            }
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // reset meshes list
            meshes = new List<Mesh>();

            // loading the registers
            // ----------------------
            string result = "";
            string direction = "";
            GH_Model gH_Model = new GH_Model();

            if (!DA.GetData(0, ref gH_Model)) { return; }
            if (!DA.GetData(1, ref result)) { return; }
            if (!DA.GetData(2, ref direction)) { return; }



            // Parsing ignores case but throws if the text names no Result member, so a free-typed
            // input must match an enum name.
            Result resultEnum = (Result)Enum.Parse(typeof(Result), result, true);
            Direction directionEnum = (Direction)Enum.Parse(typeof(Direction), direction, true);

            // meshing
            // -------
            gH_Model.Duplicate();
            var model = gH_Model.Value;

            var patches = model.linearPatches.Values.OfType<BeamPatch>().ToList();

            // One array of values per patch, in the same order as patches, so patchValues[i]
            // matches patches[i] below.
            var patchValues = patches.Select(bP=> DisplayUtils.ColoredMeshPatchValues(bP,directionEnum,resultEnum)).ToList();
        
            var allValues = patchValues.SelectMany(a=>a).ToList();
        
            // A model with no beam patches has no values and gives no output.
            if (allValues.Count == 0) return;
            var searchInterval = new Interval(allValues.Min(), allValues.Max());
        
            for (int i = 0; i < patchValues.Count; i++) 
            {
                var patch = patches[i];
                
                // All meshes share one interval, so a colour means the same value across every
                // patch.
                var mesh = DisplayUtils.ColoredMeshFromPatch(patch, patchValues[i], patch.CrossSection, searchInterval);

                meshes.Add(mesh);

            }
        
            var legendValues = new List<double>();
            double aux = 0;
            // The trial build shows only three legend classes instead of all eleven.
            var nColors = BATS.Misc.TrialHandler.IsTrialActive ? 3 : 11;
            // With 11 colours the step is 0.1, so legend values run from T0 to T1 in tenths of the
            // range.
            double step = (1d)/(nColors -1);
        
            for (int i = 0; i < nColors; i++)
            {
                legendValues.Add(aux * searchInterval.Length + searchInterval.T0);
                aux += step;
            }

            // Reversed so the legend lists values from highest to lowest, matching colour order,
            // where the first colour maps to the maximum.
            legendValues.Reverse();
        
            // The three trial colours are the first, middle and last of the eleven, so they still
            // span the full scale.
            var legendColors = BATS.Misc.TrialHandler.IsTrialActive 
                ? new List<Color>() {
                    DisplayUtils.StandardColors.First(),
                    DisplayUtils.StandardColors[5],
                    DisplayUtils.StandardColors.Last(),
                    }
                : DisplayUtils.StandardColors;
            

            // output
            DA.SetDataList(0, meshes);
            DA.SetDataList(2, legendValues);
            DA.SetDataList(1, legendColors);

        }

        /// <summary>
        /// Override default wire drawing so that no wires are drawn.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
           

        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BeamView;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("cc74ffd1-1b92-429b-b65b-d44425e35be2");
    }

}
