/*
 * Grasshopper component that flattens every strip of every membrane patch in a duplicated model
 * using the connected solver options, previews the flattened meshes and outputs the duplicated
 * model. When it is dropped on a canvas with nothing wired to its options input, it creates a
 * DRSolverSettings component beside it and connects it. SolveInstance runs the flattening for
 * different patches in parallel. It then appends each strip's flattened mesh, on one thread, into
 * displayMesh, which the preview overrides draw and use for the clipping box.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BATS.Components.Patterning
{
    /// <summary>
    /// BATS component to do the patterning of a type out of a model
    /// </summary>
    public class FlattenStrips : GH_Component
    {
        /// <summary>
        /// Preview mesh rebuilt at the start of each solve; it stays empty when the solve returns
        /// early, so nothing is drawn then.
        /// </summary>
        Mesh displayMesh = new Mesh();

        /// <summary>
        /// Public Constructor
        /// </summary>
        public FlattenStrips()
          : base("Flatten Strips", "FlatStrip", "Performs flattening process on the model membrane strips", "BATS", "6.Patterning")
        { }

        public override void AddedToDocument(GH_Document document)
        {
            // Only an options input with no source triggers the automatic settings component.
            if (Params.Input[1].SourceCount == 0)
            {
                // The layout is refreshed first so the input parameter's pivot read below holds
                // its current canvas position.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                Solver.DRSolverSettings option = new Solver.DRSolverSettings();
                document.AddObject(option, true, int.MaxValue);
                Params.Input[1].AddSource(option.Params.Output[0]);
                var pivot = Params.Input[1].Attributes.Pivot;
                // The settings component is placed 300 units to the left of the options input and
                // 11 units above it.
                option.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 300, pivot.Y - 11);
            }
            base.AddedToDocument(document);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Options(), "Solver Options", "Options", "BATS Solver Options", GH_ParamAccess.item);


        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            displayMesh = new Mesh();

            GH_Model model = new GH_Model();
            GH_Options options = new GH_Options();

            if (!DA.GetData(0, ref model)) return;
            if (!DA.GetData(1, ref options)) return;
            // Options and model are both duplicated so flattening works on duplicates rather than
            // on the objects received from upstream components.
            options = (GH_Options)options.Duplicate();
            var sOptions = options.Value;

            Model m =
                ((GH_Model)model.Duplicate())
                .Value;


            // Strips of one patch are flattened in order on one thread, while different patches
            // may run at the same time and share sOptions.
            System.Threading.Tasks.Parallel.ForEach(m.membranePatches.Values, membrane =>
            {
                foreach (var strip in membrane.strips)
                {
                    strip.FlattenStrip(sOptions);
                }
            }
            );

            // Appending starts only after every patch has finished flattening and runs on one
            // thread into the single displayMesh.
            foreach (var membrane in m.membranePatches.Values)
            {
                foreach (var strip in membrane.strips)
                {
                    displayMesh.Append(strip.MeshFlattened);
                }
            }

            // One colour is added per vertex so DrawMeshFalseColors has a colour for each vertex
            // of the joined mesh, which starts with no colours.
            for (int i = 0; i < displayMesh.Vertices.Count; i++)
                displayMesh.VertexColors.Add(System.Drawing.Color.Aquamarine);


            DA.SetData(0, new GH_Model(m));
        }

        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox => displayMesh.GetBoundingBox(false);

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {

            args.Display.DrawMeshFalseColors(displayMesh);
            args.Display.DrawMeshWires(displayMesh, System.Drawing.Color.Black);
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            args.Display.DrawMeshFalseColors(displayMesh);
        }

        protected override System.Drawing.Bitmap Icon => BATS.Properties.Resources.Flattening;

        public override Guid ComponentGuid => new Guid("F35ACD3F-2E1A-48F0-BABD-616CB85AD703");
    }
}
