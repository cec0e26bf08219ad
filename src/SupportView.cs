/*
 * Grasshopper component that draws a solved model's support reactions as arrows with numeric
 * labels and outputs the unscaled reaction vectors and the label planes. SolveInstance fills the
 * vectors, anchors and texts fields, which DrawViewportWires reads afterwards, and it also sets
 * the box that ClippingBox returns. A value-list input picks either three world-axis component
 * arrows per support or one resultant arrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using Rhino.Display;
using System.Drawing;

using BATS.Misc;
using BATS.Properties;

namespace BATS
{
  public class SupportView : GH_Component
  {
    private BoundingBox _box;
    private List<Vector3d> vectors;
    private List<Point3d> anchors;
    private List<Text3d> texts;

    public SupportView()
      : base("SupportView", "SupView", "Shows support results", "BATS", "3.Results")
    { }

    /// <summary>
    /// When the Decomposition input has no source on placement, a value list offering Decomposed
    /// (0) and Resultant (1) is added to the document, wired into that input, and placed 120 units
    /// left of and 11 units above its grip.
    /// </summary>
    public override void AddedToDocument(GH_Document document)
    {
      if (base.Params.Input[1].SourceCount == 0)
      {
        Attributes.ExpireLayout();
        Attributes.PerformLayout();
        GH_ValueList type = new GH_ValueList();
        type.CreateAttributes();
        type.NickName = "Type";
        type.ListItems.Clear();
        type.ListItems.Add(new GH_ValueListItem("Decomposed", "0"));
        type.ListItems.Add(new GH_ValueListItem("Resultant", "1"));
        document.AddObject(type, false);
        Params.Input[1].AddSource(type);
        PointF pivot = Params.Input[1].Attributes.Pivot;
        type.Attributes.Pivot = new PointF(pivot.X - 120f, pivot.Y - 11f);
      }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Decomposition", "D", "Resultant vector or decomposed on its base", GH_ParamAccess.item);
      pManager.AddNumberParameter("Scale", "S", "Scale for vector view", GH_ParamAccess.item, 0.1);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddVectorParameter("Resultant Vectors", "V", "Reultant forces from supports", GH_ParamAccess.list);
      pManager.AddPlaneParameter("Planes", "P", "Support Planes", GH_ParamAccess.list);
      ((IGH_PreviewObject)pManager[1]).Hidden = true;

    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // In trial mode a warning is shown and nothing is computed, so the drawing fields keep their
      // earlier contents.
      if (TrialHandler.IsTrialActive)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"This component is not available in trial mode. Trial starts at {TrialHandler.maxDateTime.ToShortDateString()}.");
        return;
      }



      // Defining variables and retrieving from input

      var decomposition = 0;


      var scale = 0.0;



      var model_gh = new GH_Model();

      if (!DA.GetData(0, ref model_gh))
      { return; }
      if (!DA.GetData(1, ref decomposition))
      { return; }
      if (!DA.GetData(2, ref scale))
      { return; }


      model_gh.Duplicate();
      var model = model_gh.Value;

      //Proceding and outputting vectors
      var magnitudes = new List<Vector3d>();
      vectors = new List<Vector3d>();
      anchors = new List<Point3d>();
      texts = new List<Text3d>();
      var planes = new List<Plane>();

      foreach (var sup in model.supports)
      {
        // Each force reaction component is multiplied by scale to give the arrow along its world
        // axis, and moments are not drawn. For example, reactions (3, 4, 0) with scale 0.1 give
        // (0.3, 0.4, 0).
        var decomp1 = scale * sup.force_reactions[0] * new Vector3d(1, 0, 0);
        var decomp2 = scale * sup.force_reactions[1] * new Vector3d(0, 1, 0);
        var decomp3 = scale * sup.force_reactions[2] * new Vector3d(0, 0, 1);
        var vector = decomp1 + decomp2 + decomp3;

        var disp = new Vector3d(sup.Displacement[0], sup.Displacement[1], sup.Displacement[2]);
        // Arrows start at the support point moved by its displacement.
        var pt = sup.Point + disp;

        // Decomposition 0 adds three arrows, texts and planes per support and 1 adds one of each;
        // any other value adds nothing for that support.
        if (decomposition == 0)
        {

          // Plane is a struct, so each Add stores the plane with the origin it has at that moment,
          // one label plane at each arrow tip.
          var plane = Plane.WorldXY;
          plane.Origin = pt + decomp1;
          planes.Add(plane);
          var text1 = new Text3d(string.Format("{0}", Math.Round(sup.force_reactions[0], 2)), plane, 0.5);
          plane.Origin = pt + decomp2;
          planes.Add(plane);
          var text2 = new Text3d(string.Format("{0}", Math.Round(sup.force_reactions[1], 2)), plane, 0.5);
          plane.Origin = pt + decomp3;
          planes.Add(plane);
          var text3 = new Text3d(string.Format("{0}", Math.Round(sup.force_reactions[2], 2)), plane, 0.5);

          vectors.Add(decomp1);
          vectors.Add(decomp2);
          vectors.Add(decomp3);
          texts.Add(text1);
          texts.Add(text2);
          texts.Add(text3);

          anchors.Add(pt);
          anchors.Add(pt);
          anchors.Add(pt);

          // Dividing by scale recovers the unscaled reaction for the output.
          magnitudes.Add(vector / scale);
        }
        else if (decomposition == 1)
        {

          var plane = Plane.WorldXY;
          plane.Origin = pt + vector;
          planes.Add(plane);

          // The label is the resultant's magnitude, unscaled and rounded to two places; for the
          // example above it reads 5.
          var text = new Text3d(string.Format("{0}", Math.Round((vector / scale).Length, 2)), plane, 0.5);

          vectors.Add(vector);
          texts.Add(text);
          anchors.Add(pt);
          magnitudes.Add(vector / scale);
        }

      }
      // The preview box encloses only the anchor points, enlarged 1.5 times about its centre.
      _box = new BoundingBox(anchors);
      _box.Transform(Transform.Scale(_box.Center, 1.5));

      DA.SetDataList(0, magnitudes);
      DA.SetDataList(1, planes);


    }
    public override BoundingBox ClippingBox { get { return _box; } }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      // vectors, anchors and texts are filled in step, so they share an index; before the first
      // full solve they are null and nothing is drawn.
      if (vectors == null) return;
      var lines = new Line[vectors.Count];
      for (var i = 0; i < vectors.Count; i++)
      {
        lines[i] = new Line(anchors[i], anchors[i] + vectors[i]);
        args.Display.Draw3dText(texts[i], Color.Black);

      }
      // All arrows are drawn in one DrawArrows call after the labels.
      args.Display.DrawArrows(lines, Color.DarkOrange);
    }
    protected override Bitmap Icon { get { return Resources.SupportView; } }
    public override Guid ComponentGuid { get { return new Guid("2fc7d070-1486-4f61-8f11-00cc0a9794c9"); } }
  }
}
