/*
 * Grasshopper component that turns a point, a force vector and a moment vector into a PLoad and
 * outputs it wrapped in a GH_Pload. The node is built from the point only, so its Index stays at
 * the default 0 here.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

using BATS.Properties;

namespace BATS
{
  public class PointLoad : GH_Component
  {

    public PointLoad()
      : base("PointLoad", "Pload", "Assign load to given point", "BATS", "1.Assembly")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPointParameter("Point", "P", "Point to atach load to", GH_ParamAccess.item);
      // Both vectors default to zero, so the load is still built when the force or moment input is
      // left unconnected.
      pManager.AddVectorParameter("Force Load", "F", "Force load vector", GH_ParamAccess.item, new Vector3d(0, 0, 0));
      pManager.AddVectorParameter("Moment Load", "M", "Moment load vector", GH_ParamAccess.item, new Vector3d(0, 0, 0));

    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.RegisterParam(new Param_Pload(), "Point Load", "P", "Point Load to model", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Defining variables
      var iPoint = new Point3d();
      var iLoad = new Vector3d();
      var iMoment = new Vector3d();
      // Procceding information from input

      if (!DA.GetData(0, ref iPoint)) { return; }
      if (!DA.GetData(1, ref iLoad)) { return; }
      if (!DA.GetData(2, ref iMoment)) { return; }

      var ipLoad = new PLoad(new Node(iPoint), iLoad, iMoment);

      DA.SetData(0, new GH_Pload(ipLoad));

    }
    protected override Bitmap Icon => Resources.PointLoad;

    public override Guid ComponentGuid => new Guid("c1891d54-c509-476e-a54e-4068b13fbff1");
  }

}
