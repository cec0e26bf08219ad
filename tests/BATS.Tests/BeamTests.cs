/*
 * Solves a small cantilever beam model with Newton-Raphson and dynamic relaxation settings. It
 * checks tip displacement, rotation, reactions, internal moments and curvatures against cantilever
 * beam formulas. It then checks the post-processing components Beam View, Beam Centerline and
 * Display Result Timeline on the solved model. Cantilever builds every document the same way from
 * the AssemblyTests helpers and returns the assemble component, which each test wires into the
 * Solve helper. Each test then calls doc.Solve once and reads the solved model from output 0 of
 * the solve component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BATS.Components;
using BATS.Components.PostProcess;
using BATS.Elements;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using Xunit;
using static BATS.Tests.AssemblyTests;
using static BATS.Tests.SolverTests;

namespace BATS.Tests
{
    /// <summary>Beams: 6-DOF nodes in Solve Analysis, Beam View and Beam Centerline.</summary>
    public class BeamTests
    {
        /// <summary>
        /// G = E / 2.6 is the shear modulus for Poisson's ratio 0.3, the same G that Material
        /// derives.
        /// </summary>
        const double E = 2e11, G = E / 2.6, L = 2;
        /// <summary>
        /// This is the 0.2 x 0.1 rectangle made by CS_Rect below: Iy = 6.667e-5 (strong axis), Iz =
        /// 1.667e-5 (weak axis), It = 4.58e-5 m^4.
        /// </summary>
        const double A = 0.02, Iy = 0.1 * 0.008 / 12, Iz = 0.2 * 0.001 / 12, It = 0.229 * 0.2 * 0.001;

        /// <summary>A 2 m cantilever along x of a 0.2 x 0.1 section, clamped at the origin, loaded at its tip.</summary>
        static (GH_Document, GH_Component) Cantilever(int nodes, Vector3d force, Vector3d moment = default, Vector3d? zAxis = null, string name = "", bool round = false)
        {
            var doc = Canvas.NewDocument();
            // Five points 0.5 m apart: 2 nodes per beam gives four beams and 3 nodes gives two;
            // input 4 sets the section's z axis.
            var beam = doc.Place<Component_Beam>().Set(1, Canvas.Line(0, 0, 0, 0.5, 0, 0, 1, 0, 0, 1.5, 0, 0, 2, 0, 0).ToNurbsCurve()).Set(4, zAxis ?? Vector3d.ZAxis).Set(5, nodes);
            (round ? doc.Place<CS_Circ>().Set(0, 0.1) : doc.Place<CS_Rect>().Set(0, 0.2).Set(1, 0.1)).Wire(0, beam, 2);
            Material(doc, E).Wire(0, beam, 3);
            // Input 2 carries the tip moment, zero unless given.
            var tip = doc.Place<PointLoad>().Set(0, new Point3d(L, 0, 0)).Set(1, force).Set(2, moment);
            // The support gets no DOF flags, so all six stay fixed, which makes it a clamp.
            var model = Assemble(doc, new[] { beam }, new[] { tip }, new[] { Supp(doc, Point3d.Origin) });
            // Input 5 names the model, and the timeline test uses that name for its report file.
            model.Set(5, name);
            return (doc, model);
        }

        /// <summary>
        /// The tip is the only node past x = 1.9, the one at x = L = 2.
        /// </summary>
        static Node Tip(Model m) => m.nodes.Single(n => n.Point.X > 1.9);

        [RhinoFact]
        public void BeamPatchSolvesWithDRAndNRSettings()
        {
            var (doc, model) = Cantilever(3, new Vector3d(0, 0, -1000));
            var dr = Solve(doc, model, DR(doc, error: 1e-4));
            var nr = Solve(doc, model, NR(doc));
            doc.Solve();
            foreach (var solve in new[] { dr, nr })
            {
                Assert.True(solve.One<int>(1) > 0);
                Assert.True(solve.One<double>(2) < 1e-4);
                // P L^3 / (3 E Iy) = 1000 * 8 / (3 * 2e11 * 6.667e-5) = 2e-4 m downward, checked
                // to 8 decimals for both solvers.
                Assert.Equal(-1000 * L * L * L / (3 * E * Iy), Tip(solve.One<GH_Model>(0).Value).Displacement.Z, 8);
            }
        }

        [RhinoFact]
        public void CantileverBendsShearsAndHoldsAsBeamTheoryTells()
        {
            var (doc, model) = Cantilever(2, new Vector3d(0, 0, -1000));
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            Model m = solve.One<GH_Model>(0).Value;
            Node tip = Tip(m);
            Assert.Equal(-1000 * L * L * L / (3 * E * Iy), tip.Displacement.Z, 8);
            // The tip slope is P L^2 / (2 E Iy) = 4000 / 2.667e7 = 1.5e-4 rad about y.
            Assert.Equal(1000 * L * L / (2 * E * Iy), tip.Rotation.Y, 8);
            Supp clamp = m.supports.Single();
            Assert.Equal(new[] { 0, 0, 1000.0 }, clamp.force_reactions, new ToleranceComparer(1e-3));
            // The clamp must take the 1000 N upward and the moment P L = 2000 N m about -y.
            Assert.Equal(new[] { 0, -1000 * L, 0 }, clamp.moment_reactions, new ToleranceComparer(1e-3));
            // the bending moment of the first 2-node beam, at its mid-length in both halves: P (L - s)
            Beam first = m.elements.Values.OfType<Beam>().OrderBy(b => b.Nodes[0].Point.X).First();
            double s = 0.25;
            Assert.Equal(first.Moment[0], first.Moment[1]);
            // At s = 0.25, the first element's midpoint, M = 1000 (2 - 0.25) = 1750 N m and the
            // curvature is M / (E Iy) = 1.3125e-4.
            Assert.Equal(1000 * (L - s), Math.Abs(first.Moment[0].Y), 3);
            Assert.Equal(1000 * (L - s) / (E * Iy), Math.Abs(first.Curvature[1].Y), 9);
        }

        [RhinoFact]
        public void ZOrientationDecidesWhichInertiaResists()
        {
            var (doc, model) = Cantilever(2, new Vector3d(0, 0, -1000), zAxis: Vector3d.YAxis);
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            // With the section's z axis along y, the vertical load bends the beam about its weak
            // axis: 1000 * 8 / (3 * 2e11 * 1.667e-5) = 8e-4 m.
            Assert.Equal(-1000 * L * L * L / (3 * E * Iz), Tip(solve.One<GH_Model>(0).Value).Displacement.Z, 8);
        }

        [RhinoFact]
        public void TipTorqueTwistsAndAxialLoadShortens()
        {
            var (doc, model) = Cantilever(3, new Vector3d(-1e5, 0, 0), new Vector3d(500, 0, 0));
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            Node tip = Tip(solve.One<GH_Model>(0).Value);
            // The twist is T L / (G It) = 500 * 2 / (7.69e10 * 4.58e-5) = 2.84e-4 rad, and the
            // shortening is N L / (E A) = -1e5 * 2 / (2e11 * 0.02) = -5e-5 m.
            Assert.Equal(500 * L / (G * It), tip.Rotation.X, 8);
            Assert.Equal(-1e5 * L / (E * A), tip.Displacement.X, 9);
        }

        [RhinoFact]
        public void TwoAndThreeNodePatchesOfOneCantileverAgree()
        {
            var load = new Vector3d(300, -800, -1200);
            var (doc2, model2) = Cantilever(2, load);
            var (doc3, model3) = Cantilever(3, load);
            var solve2 = Solve(doc2, model2, NR(doc2));
            var solve3 = Solve(doc3, model3, NR(doc3));
            doc2.Solve();
            doc3.Solve();
            Vector3d d2 = Tip(solve2.One<GH_Model>(0).Value).Displacement, d3 = Tip(solve3.One<GH_Model>(0).Value).Displacement;
            // The load acts in all three directions, and the two tips must agree within 0.1% of
            // the 3-node tip displacement.
            Assert.True((d2 - d3).Length < 1e-3 * d3.Length, $"{d2} {d3}");
        }

        [RhinoFact]
        public void BeamViewColoursEveryResultAndDirection()
        {
            foreach (int nodes in new[] { 2, 3 })
            {
                var (doc, model) = Cantilever(nodes, new Vector3d(0, 0, -1000));
                var solve = Solve(doc, model, NR(doc));
                var results = Enum.GetValues<Result>();
                var directions = Enum.GetValues<Direction>();
                var views = new System.Collections.Generic.Dictionary<(Result, Direction), GH_Component>();
                foreach (var result in results)
                    foreach (var direction in directions)
                    {
                        var view = doc.Place<BeamView>();
                        // Each BeamView gets its own value lists on inputs 1 and 2 when placed.
                        // The test takes the first of them as the result list and the second as
                        // the direction list, in the order they sit in doc.Objects.
                        var lists = doc.Objects.OfType<GH_ValueList>().Where(l => view.Params.Input[1].Sources.Contains(l) || view.Params.Input[2].Sources.Contains(l)).ToList();
                        lists[0].SelectItem(Array.IndexOf(results, result));
                        lists[1].SelectItem(Array.IndexOf(directions, direction));
                        solve.Wire(0, view, 0);
                        views[(result, direction)] = view;
                    }
                doc.Solve();
                foreach (var view in views.Values)
                {
                    Assert.Empty(view.RuntimeMessages(GH_RuntimeMessageLevel.Error));
                    Assert.True(view.One<Mesh>(0).Faces.Count > 0);
                    Assert.Equal(Canvas.TrialOver ? 3 : 11, view.Out<double>(2).Count);
                    Assert.Equal(view.Out<double>(2).Count, view.Out<System.Drawing.Color>(1).Count);
                }
                // the legend runs from the largest value down: the tip's deflection (the patch's ends are
                // extrapolated from its last element), the clamp's moment down to none at the tip
                double tip = 1000 * L * L * L / (3 * E * Iy);
                // Here tip = 2e-4 m, and the 6% tolerance covers the extrapolation at the patch
                // end; the moment legend runs from P L = 2000 down to 0, within 2.
                Assert.Equal(tip, views[(Result.Displacement, Direction.All)].Out<double>(2).First(), 0.06 * tip);
                Assert.Equal(-tip, views[(Result.Displacement, Direction.Z)].Out<double>(2).Last(), 0.06 * tip);
                Assert.Equal(1000 * L, views[(Result.Moment, Direction.All)].Out<double>(2).First(), 1000 * L / 1000);
                Assert.Equal(0, views[(Result.Moment, Direction.All)].Out<double>(2).Last(), 1000 * L / 1000);
            }
        }

        [RhinoFact]
        public void BeamMeshesOfARoundSectionAreCappedAtTheElementEnds()
        {
            // the faces across the beam (no spread along x) are its caps: one at each end of every element
            static List<double> Caps(Mesh mesh) => mesh.Faces.Select(f => new[] { f.A, f.B, f.C, f.D }.Select(i => (double)mesh.Vertices[i].X).ToList())
                .Where(xs => xs.Max() - xs.Min() < 1e-3).Select(xs => xs[0]).OrderBy(x => x).ToList();
            // A round section of diameter 0.1 with 2-node beams gives four elements, each capped
            // at both ends: 0, 0.5, 0.5, 1, 1, 1.5, 1.5, 2.
            var (doc, model) = Cantilever(2, new Vector3d(0, 0, -1000), round: true);
            var solve = Solve(doc, model, NR(doc));
            var view = doc.Place<BeamView>();
            solve.Wire(0, view, 0);
            doc.Solve();
            Assert.Equal(new[] { 0, 0.5, 0.5, 1, 1, 1.5, 1.5, 2 }, Caps(view.One<Mesh>(0)), new ToleranceComparer(1e-3));
            Beam beam = solve.One<GH_Model>(0).Value.elements.Values.OfType<Beam>().OrderBy(b => b.Nodes[0].Point.X).Last();
            var section = beam.CrossSection;
            // Meshing only the last element, which spans 1.5 to 2, must cap its two ends with
            // either the line or the quadratic interpolation.
            Assert.Equal(new[] { 1.5, 2 }, Caps(DisplayUtils.ColoredMeshFromLine(beam, 0, new Interval(0, 1), section)), new ToleranceComparer(1e-3));
            Assert.Equal(new[] { 1.5, 2 }, Caps(DisplayUtils.ColoredMeshFromQuadInterp(beam, new[] { 0, 0.5, 1 }, new Interval(0, 1), section)), new ToleranceComparer(1e-3));
        }

        [Fact]
        public void NoRotationGivesTheIdentityTransform() => Assert.Equal(Transform.Identity, MathUtils.RotationTransform(new double[3]));

        [RhinoFact]
        public void BeamCenterlineGivesTheLinesAndTheForcesAtTheGaussPoints()
        {
            var (doc, model) = Cantilever(3, new Vector3d(0, 0, -1000));
            var solve = Solve(doc, model, NR(doc));
            var centerline = doc.Place<BeamCenterline>();
            solve.Wire(0, centerline, 0);
            doc.Solve();
            BehindTrial(centerline, () =>
            {
                Curve line = centerline.One<Curve>(0);
                Assert.Equal((Point3d.Origin, new Point3d(L, 0, 0)), (line.PointAtStart, line.PointAtEnd));
                var normals = centerline.Params.Output[1].VolatileData;
                var moments = centerline.Params.Output[2].VolatileData;
                // All normals sit in the single branch {0}. The two 3-node elements give 4
                // moments, two per element at its Gauss points.
                Assert.Equal("{0}", normals.Paths.Single().ToString());
                Assert.Equal(4, moments.Branch(0).Count);
                Beam first = solve.One<GH_Model>(0).Value.elements.Values.OfType<Beam>().OrderBy(b => b.Nodes[0].Point.X).First();
                Assert.Equal(first.Moment[0], centerline.Out<Vector3d>(2)[0]);
                // The first element spans 0 to 1, so its first 2-point Gauss point lies at 0.5 -
                // 0.5 / sqrt(3) = 0.211 and M = 1000 (2 - 0.211) = 1788.7 N m.
                Assert.Equal(1000 * (L - (0.5 - 0.5 / Math.Sqrt(3))), centerline.Out<Vector3d>(2)[0].Length, 3);
            });
        }

        [RhinoFact]
        public void DisplayTimelineReplaysABeamSolve()
        {
            var (doc, model) = Cantilever(3, new Vector3d(0, 0, -1000), name: "Cantilever");
            var solve = Solve(doc, model, DR(doc, iterations: 200, report: true));
            // The report file name is the model name plus _report.txt, a relative path, so it is
            // read back from the working directory below.
            var timeline = doc.Place<DisplayResultTimeline>().Set(1, "Cantilever_report.txt").Set(2, true).Set(3, 5).Set(4, false).Set(5, 0.0);
            solve.Wire(0, timeline, 0);
            doc.Solve();
            // Output 3 must hold six values, the last a non-zero rotational kinetic energy because
            // the beam nodes rotate; the report's fifth line must hold 6 comma-separated fields.
            Assert.Equal(6, timeline.Out<double>(3).Count);
            Assert.True(timeline.Out<double>(3).Last() > 0, "rotational kinetic energy");
            Assert.True(timeline.One<Mesh>(0).Faces.Count > 0);
            Assert.Equal(6, File.ReadAllLines("Cantilever_report.txt")[4].Split(',').Length);
        }
    }
}
