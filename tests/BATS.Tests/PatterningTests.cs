using System;
using System.Collections.Generic;
using System.Linq;
using BATS.Components;
using BATS.Components.Patterning;
using BATS.Components.Solver;
using BATS.Elements;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static BATS.Tests.AssemblyTests;
using static BATS.Tests.SolverTests;

namespace BATS.Tests
{
    /// <summary>The patterning chain: strips, flattening with compensation, and the assembly solve.</summary>
    public class PatterningTests
    {
        /// <summary>The faces of a mesh whose centres lie in the band lo &lt;= y &lt; hi, as a mesh of their own.</summary>
        static Mesh Cut(Mesh mesh, double lo, double hi)
        {
            var strip = new Mesh();
            var map = new Dictionary<int, int>();
            int V(int i) => map.TryGetValue(i, out int j) ? j : map[i] = strip.Vertices.Add(mesh.Vertices[i]);
            foreach (MeshFace f in mesh.Faces)
            {
                double y = (mesh.Vertices[f.A].Y + mesh.Vertices[f.B].Y + mesh.Vertices[f.C].Y) / 3;
                if (y >= lo && y < hi) strip.Faces.AddFace(V(f.A), V(f.B), V(f.C));
            }
            return strip;
        }

        /// <summary>
        /// A 2 x 1 membrane of 4 x 4 triangle pairs on z = c x y with its edges held, prestressed
        /// isotropically with s (E = 1e6, t = 1 mm), analysed, and the patterning chain after it:
        /// strips of one row of cells each, flattened, and assembled.
        /// </summary>
        class Chain
        {
            public GH_Document Doc = Canvas.NewDocument();
            public GH_Component Analysis, Extract, Update, Flatten, Assembly;

            public Chain(double c, double s, bool solve = true, bool second = false)
            {
                var mesh = Canvas.Grid(4, 1, triangles: true);
                var wide = new Mesh();
                foreach (var v in mesh.Vertices) wide.Vertices.Add(2 * v.X - 1, v.Y - 0.5, c * (2 * v.X - 1) * (v.Y - 0.5));
                wide.Faces.AddFaces(mesh.Faces);
                var membrane = Membrane(Doc, wide, s1: s, s2: s, E: 1e6);
                var membranes = new List<GH_Component> { membrane };
                var supports = new List<GH_Component> { EdgeSupports(Doc, wide) };
                if (second)  // a held square beside the first
                {
                    var square = Canvas.Grid(1, 0.5, triangles: true);
                    square.Translate(new Vector3d(2, 0, 0));
                    membranes.Add(Membrane(Doc, square, s1: s, s2: s, E: 1e6));
                    supports.Add(Doc.Place<Support>().Set(0, square.Vertices.Select(v => (object)new Point3d(v)).ToArray()));
                }
                var model = Assemble(Doc, membranes, supports: supports);
                Analysis = Solve(Doc, model, DR(Doc, error: 1e-7));
                Extract = Doc.Place<ExtractMeshes>();
                Analysis.Wire(0, Extract, 0);
                Update = Doc.Place<UpdateModelFromPatterning>();
                Analysis.Wire(0, Update, 0);
                Extract.Wire(1, Update, 2);
                Flatten = Doc.Place<FlattenStrips>();
                Update.Wire(0, Flatten, 0);
                Assembly = Doc.Place<SolverAssembly>();
                Flatten.Wire(0, Assembly, 0);
                Doc.Solve();
                var strips = (GH_Param<GH_Mesh>)Update.Params.Input[1];
                foreach (var band in new[] { -0.5, -0.25, 0, 0.25 })
                    strips.PersistentData.Append(new GH_Mesh(Cut(Extract.Out<Mesh>(0)[0], band, band + 0.25)), new GH_Path(0));
                if (solve) Update.ExpireSolution(true);
            }

            public Model Patterned => Update.One<GH_Model>(0).Value;
            public Model Flattened => Flatten.One<GH_Model>(0).Value;
        }

        [RhinoFact]
        public void UpdateFromPatterningGivesEachStripItsMembranesAndTheAnalysedStress()
        {
            var chain = new Chain(0.2, 1e4);
            Model analysed = chain.Analysis.One<GH_Model>(0).Value, patterned = chain.Patterned;
            var strips = patterned.membranePatches.Values.Single().strips;
            Assert.Equal(new[] { 8, 8, 8, 8 }, strips.Select(s => s.membranes.Count));
            Assert.Equal(32, patterned.elements.Count);
            Assert.Equal(25, patterned.nodes.Count);
            double mean = analysed.elements.Values.OfType<Membrane>().Average(m => m.principal_stress[0]);
            Assert.All(strips.SelectMany(s => s.membranes.Keys), id => Assert.Equal(1, ((Membrane)patterned.elements[id]).principal_stress[0] / mean, 1));
            Assert.All(patterned.supports, s => Assert.InRange(s.Index, 0, 24));

            // strips for the first of two patches: the second keeps its membranes
            var two = new Chain(0.2, 1e4, solve: false, second: true);
            two.Update.Params.Input[2].Sources.Clear();
            two.Update.Set(2, two.Extract.Out<string>(1)[0]).ExpireSolution(true);
            Assert.Equal(new[] { 4, 0 }, two.Patterned.membranePatches.Values.Select(p => p.strips.Count));
            Assert.Equal(new[] { 32, 2 }, two.Patterned.membranePatches.Values.Select(p => p.elementsIds.Count));
            Assert.Equal(34, two.Assembly.One<GH_Model>(0).Value.elements.Count);
        }

        [RhinoFact]
        public void UpdateFromPatterningRefusesAWrongBranchCountOrAnIdThatIsNoGuid()
        {
            var branches = new Chain(0.2, 1e4, solve: false);
            ((GH_Param<GH_Mesh>)branches.Update.Params.Input[1]).PersistentData.Append(new GH_Mesh(new Mesh()), new GH_Path(1));
            branches.Update.ExpireSolution(true);
            Assert.Contains("does not match the number of membrane patch ids", branches.Update.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());

            var ids = new Chain(0.2, 1e4, solve: false);
            ids.Update.Params.Input[2].Sources.Clear();
            ids.Update.Set(2, "patch 1").ExpireSolution(true);
            Assert.Empty(ids.Update.Out<GH_Model>(0));
            Assert.Single(ids.Update.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            // one branch of strips but two ids
            var twice = new Chain(0.2, 1e4, solve: false);
            string id = twice.Extract.Out<string>(1).Single();
            twice.Update.Params.Input[2].Sources.Clear();
            twice.Update.Set(2, id, id).ExpireSolution(true);
            Assert.Contains("does not match the number of membrane patch ids", twice.Update.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
        }

        [RhinoFact]
        public void FlattenStripsLaysEachStripInItsPlaneAndPreviewsThemAll()
        {
            var chain = new Chain(0.2, 1e4);
            var strips = chain.Flattened.membranePatches.Values.Single().strips;
            foreach (var strip in strips)
            {
                Assert.True(strip.MeshPlane.IsValid);
                // a strip whose faces point down is laid in the same frame as one whose faces point up
                Assert.Equal(strip.BoxPlaneAligned(strip.MeshBox, Vector3d.ZAxis), strip.BoxPlaneAligned(strip.MeshBox, -Vector3d.ZAxis));
                // the flattening model's copy keeps its reference nodes and element ids
                FEAModel fea = strip.FlatteningModel.fea_model, copy = fea.DeepClone();
                Assert.Equal((fea.Nrefnodes, fea.refNodes.Length), (copy.Nrefnodes, copy.refNodes.Length));
                Assert.Equal(fea.elementGuids, copy.elementGuids);
                Assert.Equal(fea.elements.Select(e => e.refnode_ids), copy.elements.Select(e => e.refnode_ids));
                Assert.All(strip.MeshFlattened.Vertices, v => Assert.True(Math.Abs(strip.MeshPlane.DistanceTo(v)) < 1e-5));
                Assert.Equal(strip.MeshInPlace.Vertices.Count, strip.MeshFlattened.Vertices.Count);
            }
            var display = new DisplayPipeline();
            chain.Flatten.DrawViewportMeshes(new GH_PreviewArgs(display));
            Mesh preview = (Mesh)display.Drawn.Single().Geometry;
            Assert.Equal(strips.Sum(s => s.MeshFlattened.Vertices.Count), preview.Vertices.Count);
            Assert.Equal(preview.Vertices.Count, preview.VertexColors.Count);
        }

        [RhinoFact]
        public void FlatUnstressedStripFlattensOntoItself()
        {
            var chain = new Chain(0, 0);
            foreach (var strip in chain.Flattened.membranePatches.Values.Single().strips)
                for (int i = 0; i < strip.MeshInPlace.Vertices.Count; i++)
                    Assert.True(strip.MeshInPlace.Vertices[i].DistanceTo(strip.MeshFlattened.Vertices[i]) < 1e-5);
        }

        [RhinoFact]
        public void PrestressedCurvedStripFlattensShorterByThePrestressStrain()
        {
            var chain = new Chain(0.2, 1e4);
            // isotropic plane stress s needs the strain s (1 - nu) / E = 0.007
            foreach (var strip in chain.Flattened.membranePatches.Values.Single().strips)
            {
                double inPlace = 0, flat = 0;
                foreach (MeshFace f in strip.MeshInPlace.Faces)
                    foreach (var (a, b) in new[] { (f.A, f.B), (f.B, f.C), (f.C, f.A) })
                    {
                        inPlace += strip.MeshInPlace.Vertices[a].DistanceTo(strip.MeshInPlace.Vertices[b]);
                        flat += strip.MeshFlattened.Vertices[a].DistanceTo(strip.MeshFlattened.Vertices[b]);
                    }
                Assert.InRange(1 - flat / inPlace, 0.005, 0.009);
            }
        }

        [RhinoFact]
        public void GetFlattenedStripsListsAllStripsOrThoseOfTheGivenPatches()
        {
            var chain = new Chain(0.2, 1e4);
            var all = chain.Doc.Place<GetFlattenedStrips>();
            var some = chain.Doc.Place<GetFlattenedStrips>();
            var none = chain.Doc.Place<GetFlattenedStrips>().Set(1, Guid.Empty.ToString());
            chain.Flatten.Wire(0, all, 0);
            chain.Flatten.Wire(0, some, 0);
            chain.Flatten.Wire(0, none, 0);
            chain.Extract.Wire(1, some, 1);
            chain.Flatten.ExpireSolution(true);
            BehindTrial(all, () =>
            {
                var strips = chain.Flattened.membranePatches.Values.Single().strips;
                Assert.Equal(strips.Select(s => s.MeshPlane), all.Out<Plane>(1));
                Assert.Equal(4, some.Out<Mesh>(0).Count);
                Assert.Equal(strips[2].MeshFlattened.Vertices[3], some.Out<Mesh>(0)[2].Vertices[3]);
                Assert.Single(none.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            });
        }

        [RhinoFact]
        public void FlatteningViewShowsTheResultsOfOneStrip()
        {
            var chain = new Chain(0.2, 1e4);
            var view = chain.Doc.Place<FlatteningView>().Set(3, 1);
            chain.Doc.Objects.OfType<GH_ValueList>().First(l => view.Params.Input[1].Sources.Contains(l)).SelectItem(2);
            chain.Doc.Objects.OfType<GH_ValueList>().First(l => view.Params.Input[2].Sources.Contains(l)).SelectItem(1);
            chain.Flatten.Wire(0, view, 0);
            var nodal = chain.Doc.Place<FlatteningView>().Set(3, 1);
            chain.Doc.Objects.OfType<GH_ValueList>().First(l => nodal.Params.Input[1].Sources.Contains(l)).SelectItem(3);
            chain.Flatten.Wire(0, nodal, 0);
            chain.Flatten.ExpireSolution(true);
            BehindTrial(view, () =>
            {
                Assert.Equal(11, view.Out<System.Drawing.Color>(0).Count);
                var strip = chain.Flattened.membranePatches.Values.Single().strips[1];
                Assert.Equal(strip.FlatteningModel.elements.Values.OfType<Membrane>().Max(m => m.principal_stress[0]), view.Out<double>(1).Last(), 6);
                var display = new DisplayPipeline();
                view.DrawViewportWires(new GH_PreviewArgs(display));
                Assert.Equal(8, ((Mesh)display.Drawn[0].Geometry).Faces.Count);
                Assert.True(view.ClippingBox.IsValid);
                // node-wise, the second principal stresses of the compensated strip are all negative: the
                // symmetric scale covers them
                var values = strip.FlatteningModel.nodes.Select(n => n.NodalPrincipalStresses[1]).ToList();
                var legend = nodal.Out<double>(1);
                Assert.True(values.Max() < 0);
                Assert.InRange(values.Min(), legend.First(), legend.Last());
                Assert.Equal(-legend.First(), legend.Last(), 6);
            });
        }

        [RhinoFact]
        public void AssemblySolverBringsTheAnalysedStressesBackFromThePattern()
        {
            var chain = new Chain(0.2, 1e4);
            var options = chain.Doc.Objects.OfType<DRSolverSettings>().Single(o => chain.Assembly.Params.Input[1].Sources.Contains(o.Params.Output[0]));
            Assert.True(chain.Assembly.One<int>(1) > 0);
            Assert.True(chain.Assembly.One<double>(2) <= options.One<GH_Options>(0).Value.error);
            Model analysed = chain.Analysis.One<GH_Model>(0).Value, assembled = chain.Assembly.One<GH_Model>(0).Value;
            double Mean(Model m) => m.elements.Values.OfType<Membrane>().Average(e => 0.5 * (e.stress[0] + e.stress[1]));
            Assert.Equal(1, Mean(assembled) / Mean(analysed), 1);
            Assert.All(assembled.elements.Values.OfType<Membrane>(), m => Assert.InRange(m.principal_stress[1], 0.5e4, 1.5e4));
        }
    }
}
