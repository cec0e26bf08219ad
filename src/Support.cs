/*
 * Grasshopper component that builds a Supp from a point, an imposed displacement and six fixity
 * flags, and outputs it wrapped in a GH_Supp. The flags are packed in the order DX, DY, DZ, RX,
 * RY, RZ, so constraint entries 0 to 2 are translations and 3 to 5 are rotations.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

using BATS.Properties;

namespace BATS
{
  public class Support : GH_Component
  {

    public Support()
      : base("Support", "Supp", "Generate Support for Model", "BATS", "1.Assembly")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPointParameter("Point3d", "Point", "Support Location", GH_ParamAccess.item);
      pManager.AddVectorParameter("Imposed Displacement", "D", "Imposed displacement os support", GH_ParamAccess.item, Vector3d.Zero);
      // Each fixity flag defaults to true, so with nothing connected the support fixes all six
      // degrees of freedom; setting one flag to false frees only that one.
      pManager.AddBooleanParameter("X Disp Condition", "DX", "Set Condition of displacement DoF X (True if fixed)", GH_ParamAccess.item, true);
      pManager.AddBooleanParameter("Y Disp", "DY", "Set Condition of displacement DoF Y (True if fixed)", GH_ParamAccess.item, true);
      pManager.AddBooleanParameter("Z Disp", "DZ", "Set Condition of displacement DoF Z (True if fixed)", GH_ParamAccess.item, true);
      pManager.AddBooleanParameter("X Rot", "RX", "Set Condition of rotational DoF X (True if fixed)", GH_ParamAccess.item, true);
      pManager.AddBooleanParameter("Y Rot", "RY", "Set Condition of rotational DoF Y (True if fixed)", GH_ParamAccess.item, true);
      pManager.AddBooleanParameter("Z Rot", "RZ", "Set Condition of rotational DoF Z (True if fixed)", GH_ParamAccess.item, true);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.RegisterParam(new Param_Supp(), "Support", "Supp", "Suport to model", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Defining variables
      var inSupp = new Point3d();
      // No input supplies a plane, so the support always gets the default Plane value created
      // here.
      var inPlane = new Plane();
      var inDisp = new Vector3d();
      var inDispCondX = true;
      var inDispCondY = true;
      var inDispCondZ = true;
      var inRotCondX = true;
      var inRotCondY = true;
      var inRotCondZ = true;
      // Procceding information from input

      if (!DA.GetData(0, ref inSupp)) { return; }
      if (!DA.GetData(1, ref inDisp)) { return; }
      if (!DA.GetData(2, ref inDispCondX)) { return; }
      if (!DA.GetData(3, ref inDispCondY)) { return; }
      if (!DA.GetData(4, ref inDispCondZ)) { return; }
      if (!DA.GetData(5, ref inRotCondX)) { return; }
      if (!DA.GetData(6, ref inRotCondY)) { return; }
      if (!DA.GetData(7, ref inRotCondZ)) { return; }



      var cond = new[] { inDispCondX, inDispCondY, inDispCondZ, inRotCondX, inRotCondY, inRotCondZ };

      // The support is created with Index -1; this component assigns no other index.
      var isupp = new Supp(inSupp, -1, inPlane, inDisp, cond);

      DA.SetData(0, new GH_Supp(isupp));

    }
    protected override Bitmap Icon { get { return Resources.Support; } }
    public override Guid ComponentGuid { get { return new Guid("11a82a98-fb76-4154-adcf-73720270cfe3"); } }

  }
}
