/*
 * Grasshopper component that plays back the iterations of a solver report over a model. It reads a
 * result file through a ReportReader, moves the model's nodes to the coordinates and rotations
 * stored for one iteration, and outputs a displacement display mesh together with the residual and
 * kinetic energy histories up to that iteration. With animation on, the index field advances one
 * iteration per solve and the component expires itself to run the next frame, sleeping so that
 * each frame takes at least the given update time. The reader, the index and the stopwatch persist
 * between solves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BATS.Components.PostProcess
{
    class DisplayResultTimeline : GH_Component
    {
        /// <summary>
        /// Reader kept across solves; it is replaced only when Load is true or no reader exists
        /// yet, so changing Path alone has no effect until Load is set.
        /// </summary>
        Misc.ReportReader reader;
        /// <summary>
        /// Next iteration to show while animating; reset to 0 whenever Animate is read as false.
        /// </summary>
        int index;
        /// <summary>
        /// Times one solve so that the sleep before the next frame subtracts the time already
        /// spent.
        /// </summary>
        System.Diagnostics.Stopwatch watch =
    new System.Diagnostics.Stopwatch();

        public DisplayResultTimeline()
          : base("DisplayTimeline", "DispTime", "DisplayTimeline", "BATS", "3.Results")
        { }
        public override Guid ComponentGuid => new Guid("acd3c70d-fa66-4f18-a157-2164b842e281");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.AddTextParameter("Path", "P", "Result file path", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Load", "L", "Load", GH_ParamAccess.item);

            pManager.AddIntegerParameter("Id", "i", "Index", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Run Animation", "A", "Run animation if true", GH_ParamAccess.item);
            pManager.AddNumberParameter("Time Update", "T", "Time Update(ms)",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_MeshParam("Mesh", "D", "Diplay mesh");
            pManager.Register_DoubleParam("Residual", "R", "Residual", GH_ParamAccess.list);
            pManager.Register_DoubleParam("KEt", "KEt", "KEt", GH_ParamAccess.list);
            pManager.Register_DoubleParam("KEr", "KEr", "KEr", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            watch.Restart();
            var model = new GH_Model();
            bool animate = false;
            // If Animate cannot be read, animate stays false but index is not reset.
            if (DA.GetData(4, ref animate))
            {
                if (!animate)
                    index = 0;
            }

            string path = "";
            // id starts from the playback index and is replaced by the Id input only when not
            // animating.
            int id = index;
            bool load = false;

            double time_update = 0.0;
            if (!DA.GetData(0, ref model)) return;
            if (!DA.GetData(1, ref path)) return;
            if (!DA.GetData(2, ref load)) return;
            // With animation on, the Id input is not read.
            if (!animate && !DA.GetData(3, ref id)) return;
            if (!DA.GetData(5, ref time_update)) return;

            if (load || reader == null)
                reader = new Misc.ReportReader(path);

            // An id past the last iteration, or playback that has already reached it, shows the
            // last iteration.
            if (id >= reader.Iterations.Count) id = reader.Iterations.Count - 1;

            // The model's value is used without DeepClone or Duplicate, and its nodes are updated
            // in place below.
            var m = model.Value;
            List<double> resImax = new List<double>(),
                KEtImax = new List<double>(),
                KErImax = new List<double>();


            // The histories include iterations 0 through id inclusive, so id 3 gives four values
            // in each list.
            for (int i = 0; i <= id; i++)
            {
                resImax.Add(reader.Iterations[i].Residual);
                KEtImax.Add(reader.Iterations[i].KETranslation);
                KErImax.Add(reader.Iterations[i].KERotation);
            }

            Misc.ReportIteration rI = reader.Iterations[id];
            // The largest nodal displacement length is taken before this iteration's positions are
            // applied and is passed to each display method as the scale.
            var max_node_displacement = m.nodes.Select(n => n.Displacement.Length).OrderBy(n => n).Last();


            // Report entry i is applied to node i. The change in position is added to
            // Displacement, so a node at (0,0,0) with zero displacement moved to (0,0,2) gets
            // displacement (0,0,2), and a later frame at (0,0,1) brings it back to (0,0,1).
            for (int i = 0; i < rI.coordinates.Count; i++)
            {
                var deltaNode = rI.coordinates[i] - m.nodes[i].Point;
                m.nodes[i].Point = rI.coordinates[i];
                m.nodes[i].Displacement += deltaNode;
                m.nodes[i].Rotation = rI.rotations[i];
            }

            // Each beam node's rotation is copied from the model node with the same Index, so beam
            // display uses the updated rotations.
            foreach (var beam in m.elements.Values.OfType<Elements.Beam>())
                foreach (var beamNode in beam.Nodes)
                    beamNode.Rotation = m.nodes[beamNode.Index].Rotation;


            var displayMesh = new Mesh();
            // Each element family present adds its own mesh; all three show displacement results
            // and use the same max displacement.
            if (m.elements.Any(e => e.Value is Elements.Membrane))
            {
                displayMesh.Append(
                    m.DisplayMembranesMesh(
                        Enums.MembraneResultType.Displacement, Enums.DisplayMode.NodalStress,
                        out var ignore, new Interval(0.0, 1.0), 0.001, max_node_displacement));
            }

            if (m.elements.Any(e => e.Value is Elements.Truss))
            {
                displayMesh.Append(
                    m.DisplayTrussMesh(Elements.Result.Displacement, max_node_displacement));
            }

            if (m.elements.Any(e => e.Value is Elements.Beam))
            {
                displayMesh.Append(
                    m.DisplayBeamMesh(Elements.Direction.All, Elements.Result.Displacement, max_node_displacement));
            }


            DA.SetData(0, displayMesh);
            DA.SetDataList(1, resImax);
            DA.SetDataList(2, KEtImax);
            DA.SetDataList(3, KErImax);


            // With 10 iterations and an update time of 100 ms, a solve taking 30 ms sleeps 70 ms
            // before expiring; once index reaches 10 no further solve is scheduled and the last
            // iteration stays displayed.
            if (animate) index++;
            watch.Stop();
            if (animate && index < reader.Iterations.Count)
            {
                if (time_update - watch.ElapsedMilliseconds > 0)
                    Thread.Sleep((int)(time_update - watch.ElapsedMilliseconds));
                // Expiring with recompute requested triggers the next frame, which continues the
                // animation loop.
                ExpireSolution(true);
            }
        }


    }
}
