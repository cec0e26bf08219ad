/*
 * Reads one model, works on a duplicate of it, and for each beam patch in the model's linear
 * patches rebuilds the patch polyline from its elements. It outputs each polyline as a curve, plus
 * the normal and moment vectors of the patch's beam elements in a data tree with one branch per
 * patch. Branch {i} of both trees belongs to the curve at index i of the curve list. In trial mode
 * it reports an error and outputs nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace BATS
{
    public class BeamCenterline : GH_Component
    {
        public BeamCenterline() : base("Beam Centerline", "BeamLine", "Vizualization of beam patch centerlines", "BATS", "3.Results") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "Model to procede", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Beam Centerline", "L", "Centerline of beams patches", GH_ParamAccess.list);
            pManager.Register_VectorParam("Beam Normal", "N", "Moment Vector on Gauss point", GH_ParamAccess.tree);
            pManager.Register_VectorParam("Beam Moment", "M", "Moment Vector on Gauss point", GH_ParamAccess.tree);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (BATS.Misc.TrialHandler.IsTrialActive)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    "This component is not available in trial mode. Trial starts at " +
                    BATS.Misc.TrialHandler.maxDateTime.ToShortDateString() + ".");
                return;
            }

            GH_Model ghModel = new GH_Model();
            if (!DA.GetData(0, ref ghModel))
                return;

            // The polylines are rebuilt on a copy, so the upstream model stays as it is.
            ghModel = (GH_Model)ghModel.Duplicate();

            // OfType keeps only the beam patches among the linear patches, so truss patches
            // produce no curve and no branch.
            List<Elements.BeamPatch> beamPatches = ghModel.Value.linearPatches.Values.OfType<Elements.BeamPatch>().ToList();

            List<Curve> lines = new List<Curve>();
            DataTree<Vector3d> N = new DataTree<Vector3d>();
            DataTree<Vector3d> M = new DataTree<Vector3d>();

            // Counts the beam patches only, so that each tree path index matches the position of
            // that patch's curve in the list output.
            int i = 0;
            foreach (Elements.BeamPatch pat in beamPatches)
            {
                // Recomputes the polyline from the patch's current elements before it is read and
                // converted to a NURBS curve.
                pat.ComputePolylineFromElements();
                lines.Add(pat.Polyline.ToNurbsCurve());

                GH_Path path = new GH_Path(i);
                foreach (Elements.Element el in pat.elements)
                {
                    // Elements that are not beams add no vectors, so a patch without beams leaves
                    // its branch empty or absent.
                    if (el is Elements.Beam)
                    {
                        Elements.Beam bm = el as Elements.Beam;
                        foreach (Vector3d vec in bm.Normal) N.Add(vec, path);
                        foreach (Vector3d vec in bm.Moment) M.Add(vec, path);
                    }
                }

                i++;
            }

            DA.SetDataList(0, lines);
            DA.SetDataTree(1, N);
            DA.SetDataTree(2, M);
        }

        /// <summary>
        /// The empty override draws no viewport wires for this component.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.BeamView;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("03c3f5b9-c3d4-4f21-b0e8-849d4d642a09"); }
        }
    }
}
