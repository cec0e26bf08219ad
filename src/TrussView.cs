/*
 * Grasshopper component that draws the truss elements of a model as lines or pipe meshes, coloured
 * by a chosen result. SolveInstance fills the lines, colors and meshes fields and writes the
 * legend outputs. DrawViewportWires later draws each line with the colour at the same index, so
 * both lists must stay the same length. AddedToDocument wires a value list to the result type
 * input when the component is placed, and MeshfromCable builds the coloured pipes for the
 * displacement view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BATS.Elements;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Render;
using Grasshopper.Kernel.Special;
using BATS.Misc;
namespace BATS
{
    public class TrussView : GH_Component
    {
        /// <summary>
        /// Line thickness for the viewport drawing, also used as the scale factor for the pipe
        /// radius in MeshfromCable.
        /// </summary>
        int width;
        List<Mesh> meshes;
        List<Line> lines;
        /// <summary>
        /// One colour per entry of lines, matched by index in DrawViewportWires.
        /// </summary>
        List<Color> colors;
        public TrussView()
          : base("Truss View", "TrussView",
              "Vizualization of truss/cable elements", "BATS", "3.Results")
        {
        }



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Result Type", "T", "Selects the type of result (if forces, stresses or none)", GH_ParamAccess.item);
            // The default of 1 keeps lines visible, and gives pipes the radius of a circle with
            // the section's area, when nothing is connected.
            pManager.AddIntegerParameter("Line Width", "S", "Line width", GH_ParamAccess.item,1);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            // SolveInstance writes outputs by index: 0 lines, 1 meshes, 2 legend colours, 3 legend
            // labels, 4 average. The Lines output's own preview is hidden after registration, so
            // lines appear only through DrawViewportWires with their result colours.
            pManager.Register_LineParam("Lines", "L", "Resulting Linear elements", GH_ParamAccess.list);
            pManager.Register_MeshParam("Meshes", "M", "Resulting Linear meshes", GH_ParamAccess.list);
            pManager.Register_ColourParam("Legend C", "C", "C Values",GH_ParamAccess.list);
            pManager.Register_DoubleParam("Legend T", "T", "T Values", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Average Stress/Force", "Av", "avg", GH_ParamAccess.item);
            ((IGH_PreviewObject)pManager[0]).Hidden = true;

        }

        public override void AddedToDocument(GH_Document document)
        {
            // Only an input with no source gets the value list, so an input that is already wired
            // never gets a second list.
            if (Params.Input[1].SourceCount == 0)
            {
                // Refreshes the layout so that the input pivot read below is current.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();


                GH_ValueList typeList = new GH_ValueList();
                typeList.CreateAttributes();
               typeList.NickName = "Type";
                typeList.ListItems.Clear();
                // These values must match the result type branches in SolveInstance: 0 plain,
                // 1 stress, 2 force, 3 displacement.
                typeList.ListItems.Add(new GH_ValueListItem("None", "0"));
                typeList.ListItems.Add(new GH_ValueListItem("Stresses", "1"));
                typeList.ListItems.Add(new GH_ValueListItem("Forces", "2"));
                typeList.ListItems.Add(new GH_ValueListItem("Displacement", "3"));



                document.AddObject(typeList, false, int.MaxValue);
                Params.Input[1].AddSource(typeList);
                PointF pivot = Params.Input[1].Attributes.Pivot;
                // Puts the list 120 units left of and 11 units above the input's pivot.
                typeList.Attributes.Pivot = new PointF(pivot.X - 120, pivot.Y - 11);
            }
        }





        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The shared lists are recreated on every solve, so an early return leaves them empty
            // and the viewport draws nothing left over from an earlier run.
            lines = new List<Line>();
            colors = new List<Color>();
            meshes = new List<Mesh>();

            int resultType = 0;
            width = 0;

            // get data
            GH_Model m = new GH_Model();
            if (!DA.GetData(0, ref m)) { return; }
            if (!DA.GetData(1, ref resultType)) { return; }
            if (!DA.GetData(2, ref width)) { return; }
            m.Duplicate();
            Model m1 = m.Value;


            double minV = 0;
            double maxV = 0;

            #region

            List<double> values = new List<double>();

            // Plain view: one dark green line per truss, from its first node to its second, with
            // no legend or average.
            if (resultType == 0)
            {


                foreach (Truss tr in m1.elements.Values.OfType<Truss>())
                {

                    lines.Add(new Line(tr.Nodes[0].Point, tr.Nodes[1].Point));

                    colors.Add(System.Drawing.Color.DarkGreen);
                }


                DA.SetDataList(0, lines);
                return;
            }

            // Displacement view: each truss contributes the displacement lengths of its first two
            // nodes, and the range over all of them colours the pipe ends built by MeshfromCable.
            // The lines list stays empty here, so DrawViewportWires draws nothing and the result
            // shows only through the meshes output.
            if (resultType == 3)
            {
                foreach (Truss tr in m1.elements.Values.OfType<Truss>())
                {

                    values.Add(m1.nodes[tr.Nodes[0].Index].Displacement.Length);
                    values.Add(m1.nodes[tr.Nodes[1].Index].Displacement.Length);

                }
                // A model with no Truss element has no values and gets no meshes or legend.
                if (values.Count == 0) return;
                minV = values.Min();
                maxV = values.Max();


                foreach (Truss tr in m1.elements.Values.OfType<Truss>())
                {

                    meshes.Add(MeshfromCable(tr, m1.nodes, minV, maxV, 0, width));




                }

                // The legend gets 3 entries while a trial is active and 10 otherwise. Its colour
                // list is reversed before output.
                Tuple<List<Color>, List<String>> legend = Model.GetLegend(minV, maxV, TrialHandler.IsTrialActive ? 3 : 10);
                legend.Item1.Reverse();

                DA.SetDataList(3, legend.Item2);
                DA.SetDataList(2, legend.Item1);

                DA.SetDataList(1, meshes);


                return;
            }



            double totalLength = 0;
            double averageV = 0;

            // Stress view: each pair of consecutive nodes in a truss gives one line and one value,
            // the truss stress, so values, lines and later colors share one index.
            if (resultType == 1)
            {
                foreach (Truss tr in m1.elements.Values.OfType<Truss>())
                {





                    for (int i = 0; i < tr.Nodes.Length - 1; i++)
                    {
                        values.Add(tr.stress);

                        Line ln = new Line(tr.Nodes[i].Point, tr.Nodes[i + 1].Point);

                        lines.Add(ln);
                        // These sums build a length-weighted mean. For example, segments of length
                        // 2 at 10 and length 1 at 40 give (20 + 40) / 3 = 20.
                        totalLength = totalLength + ln.Length;
                        averageV = averageV + ln.Length * tr.stress;
                    }



                }


            }
            // Force view: the same segments, with each value taken as the stress times the section
            // area A.
            if (resultType==2)
            {
                foreach (Truss tr in m1.elements.Values.OfType<Truss>())
                {





                    for (int i = 0; i < tr.Nodes.Length - 1; i++)
                    {
                        values.Add(tr.stress*tr.CrossSection.A);

                        Line ln = new Line(tr.Nodes[i].Point, tr.Nodes[i + 1].Point);

                        lines.Add(ln);

                        totalLength = totalLength + ln.Length;
                        averageV = averageV + (ln.Length * tr.stress * tr.CrossSection.A);


                    }



            }

            }


       
                // With no segments both sums are zero, so a divisor of 1 gives an average of 0
                // instead of a division by zero.
                if (totalLength == 0)
                {
                    totalLength = 1;
                }

                averageV = averageV / totalLength;
               
                DA.SetData(4, averageV);


            // get legend etc; with no values (no Truss element, or a type outside 0 to 3) there is
            // no legend and nothing to colour.
            if (values.Count == 0) return;
            minV = values.Min();
            maxV = values.Max();


            Tuple<List<Color>, List<String>> legend1 = Model.GetLegend(minV, maxV, TrialHandler.IsTrialActive ? 3 : 10);
            legend1.Item1.Reverse();
            DA.SetDataList(3, legend1.Item2);
            DA.SetDataList(2, legend1.Item1);

            foreach (double v in values)
            {

                // Maps each value onto 1 to 0 across the range, as the legend does, e.g. 10 in a
                // range of 10 to 40 gives 1; when every value is equal the divisor is zero.
                double interpolationConstant1 = 1 - (v - minV) / (maxV - minV);

                // Colours are appended in the order of values, so each colour lines up with the
                // line built in the same loop step.
                colors.Add(DisplayUtils.colorInterpolation(DisplayUtils.StandardColors, interpolationConstant1));

            }



            DA.SetDataList(0, lines);
            #endregion




        }

        /// <summary>
        /// Builds a pipe mesh along the polyline through the truss nodes, with radius width *
        /// sqrt(A / π), the radius of a circle of area A scaled by width. For example, A = 4π and
        /// width 1 give radius 2.
        /// </summary>
        public Mesh MeshfromCable(Truss c, List<Node> nodes, double minV, double maxV, int type, double width)
        {
            //https://discourse.mcneel.com/t/subdivide-a-pipe/95236
            // Get a list of 3d poitns from tube nodes
            List<Point3d> pts = new List<Point3d>();
            for (int j = 0; j < c.Nodes.Length; j++)
            {
                pts.Add(c.Nodes[j].Point);
            }


            Polyline pLine = new Polyline(pts);
            NurbsCurve crv = pLine.ToNurbsCurve();

            //get pipeSize
            double rad = width * Math.Sqrt((c.CrossSection.A / Math.PI));
            // The pipe has 8 segments around its axis and flat caps.
            Mesh tm = Mesh.CreateFromCurvePipe(crv, rad, 8, 1, MeshPipeCapStyle.Flat, false, null);
            List<Point3d> tmverts = new List<Point3d>(tm.Vertices.ToPoint3dArray());
            //build list of vertices
            List<List<int>> tmCaps = new List<List<int>>();
            List<int> tmCapN0 = new List<int>();
            List<int> tmCapN1 = new List<int>();

            // extract vertices that have same position as ending points
            int ii = 0;
            foreach (var v in tmverts)
            {
                // Vertices within 1.05 times the radius of the first node form the first end
                // group; failing that, vertices near the second node form the second group. When a
                // vertex is near both nodes, the first node wins. Vertices in neither group keep
                // the array's default colour.
                if (v.DistanceTo(pts[0]) < 1.05 * rad)
                {
                    tmCapN0.Add(ii);
                }
                else if (v.DistanceTo(pts[1]) < 1.05 * rad)
                {
                    tmCapN1.Add(ii);
                }
                ii++;
            }

            //create list
            tmCaps.Add(tmCapN0);
            tmCaps.Add(tmCapN1);
            Color[] col = new Color[tmverts.Count];
            //assign colors to bottom and top vertices
            ii = 0;
            foreach (var capPt in tmCaps)
            {
                // As for the line colours, the largest displacement maps to 0 and the smallest
                // to 1.
                double interpolationConstant1 = 1 - (nodes[c.Nodes[ii].Index].Displacement.Length - minV) / (maxV - minV);

                foreach (int i in capPt)
                {
                    col[i] = DisplayUtils.colorInterpolation(DisplayUtils.StandardColors, interpolationConstant1);
                }
                ii++;
            }
            tm.VertexColors.SetColors(col);
            return tm;
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Draws each line with the colour at the same index and with the width as thickness.
            // Both lists come from the last SolveInstance.
            for (int i = 0; i < lines.Count; i++)
            {
                args.Display.DrawLine(lines[i], colors[i], width);
            }
        }




        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Truss;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved documents, so it must not
            // change.
            get { return new Guid("2ae8271e-4cf8-48ec-a7c1-b82bffbe0b46"); }
        }
    }



}
