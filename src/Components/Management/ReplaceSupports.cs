/*
 * Grasshopper component that replaces every support in a model with a new list of supports. It
 * deep-clones the input model and empties its support list. It then fills the list from duplicates
 * of the incoming supports and recomputes each support's node index against the model's node
 * points, using the model tolerance. The edited clone is output as a new model.
 */
using BATS.Misc;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace BATS.Components.Management
{
    public class ReplaceSupports : GH_Component
    {
        public ReplaceSupports() : base("Replace Supports On Model", "ReplaceSupports", "Replace the supports in a model", "BATS", "7.Management") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Supp(), "New Supports", "Supp", "Supports", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Model(), "Model", "Model", "Model to procede", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (TrialHandler.IsTrialActive)
            {
                // In trial mode the component reports an error and stops without setting the
                // output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not available in trial mode. Trial starts at " + TrialHandler.maxDateTime.ToShortDateString() + ".");
                return;
            }

            GH_Model model = new GH_Model();
            List<GH_Supp> supps = new List<GH_Supp>();

            DA.GetData(0, ref model);
            DA.GetDataList(1, supps);
            Model m = model.Value.DeepClone();

            List<Supp> ss = new List<Supp>();
            foreach (var supp in supps)
            {
                // Supports are taken from duplicated goo rather than straight from the upstream
                // wrappers.
                GH_Supp c = (GH_Supp)supp.Duplicate();
                ss.Add(c.Value);
            }

            // An empty input list leaves the model with no supports.
            m.supports.Clear();
            m.supports.AddRange(ss);

            foreach (var item in m.supports)
            {
                // The point list follows the order of m.nodes, so a resolved index is a position
                // in that node list.
                item.SetIndex(new Rhino.Collections.Point3dList(m.nodes.Select(n=>n.Point)), m.tol);
            }


            DA.SetData(0, new GH_Model(m));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.UpdateModel;
        public override Guid ComponentGuid => new Guid("53cd103d-dff0-4857-8faa-a45474b074d2");
    }
}
