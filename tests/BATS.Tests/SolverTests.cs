/*
 * Each test builds a small structural model on a fresh Grasshopper document, wires it through a
 * Solve Analysis component with DR or NR settings, solves the document, and checks the solved
 * Model against values worked out by hand. DR, NR and Solve place and connect the components.
 * Solved reads the Model from the solve's first output, so doc.Solve() or ExpireSolution must run
 * before any result is read. Several solves may share one model component, which lets a test
 * compare runs. The result-view tests reuse a solved cable net or membrane, wire it into a view
 * and pick items in the view's value lists. They then check the view's outputs and the draw calls
 * that a DisplayPipeline records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BATS.Components;
using BATS.Components.PostProcess;
using BATS.Components.Solver;
using BATS.Elements;
using BATS.Enums;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static BATS.Tests.AssemblyTests;

namespace BATS.Tests
{
    /// <summary>Solve Analysis and the result views: BATS++ on trusses, cables and membranes.</summary>
    public class SolverTests
    {
        /// <summary>
        /// Places a DRSolverSettings component and sets inputs 0, 1, 6 and 7 to iterations, error,
        /// load steps and the report flag; inputs 2 to 5 keep their defaults. The component is
        /// returned so it can be wired as the options of a solve.
        /// </summary>
        internal static GH_Component DR(GH_Document doc, int iterations = 200000, double error = 1e-6, int loadSteps = 1, bool report = false) =>
            doc.Place<DRSolverSettings>().Set(0, iterations).Set(1, error).Set(6, loadSteps).Set(7, report);

        /// <summary>
        /// NR takes the same approach on NRSolverSettings, whose inputs 0 to 2 are iterations,
        /// error and load steps.
        /// </summary>
        internal static GH_Component NR(GH_Document doc, int iterations = 50, double error = 1e-6, int loadSteps = 1) =>
            doc.Place<NRSolverSettings>().Set(0, iterations).Set(1, error).Set(2, loadSteps);

        internal static GH_Component Solve(GH_Document doc, GH_Component model, GH_Component options)
        {
            // Each call places a new SolverAnalysis, so one model wired into several solves is
            // solved once per option set.
            var solve = doc.Place<SolverAnalysis>();
            // Model output 0 feeds solve input 0 and options output 0 feeds solve input 1; outputs
            // 1 to 3 of the solve are read below as iterations, residual and time.
            model.Wire(0, solve, 0);
            options.Wire(0, solve, 1);
            return solve;
        }

        /// <summary>
        /// Returns the single GH_Model item at output 0 of the solve; it is only meaningful after
        /// the document has been solved.
        /// </summary>
        static Model Solved(GH_Component solve) => solve.One<GH_Model>(0).Value;

        /// <summary>Two bars from pins at (+-1, 0, 0) to an apex at (0, 0, 1) loaded with P down; the apex is held in y only.</summary>
        static (GH_Document, GH_Component) TwoBar(double P = 1000, double E = 2e11)
        {
            // Both bars rise at 45 degrees over a length of sqrt2, so each carries P / (2 sin 45°)
            // along its axis.
            var doc = Canvas.NewDocument();
            var bars = new[] { Truss(doc, Canvas.Line(-1, 0, 0, 0, 0, 1), E: E), Truss(doc, Canvas.Line(1, 0, 0, 0, 0, 1), E: E) };
            var supports = new[] { Supp(doc, new Point3d(-1, 0, 0)), Supp(doc, new Point3d(1, 0, 0)), Supp(doc, new Point3d(0, 0, 1), false, true, false) };
            // The only load is at the apex, so the two bars share it symmetrically.
            return (doc, Assemble(doc, bars, new[] { Load(doc, new Point3d(0, 0, 1), new Vector3d(0, 0, -P)) }, supports));
        }

        [RhinoFact]
        public void SolveAnalysisOfATrussWithDRAndNRSettings()
        {
            var (doc, model) = TwoBar();
            var dr = Solve(doc, model, DR(doc));
            var nr = Solve(doc, model, NR(doc));
            doc.Solve();
            foreach (var solve in new[] { dr, nr })
            {
                // Output 1 is the iteration count, output 2 the final residual (at most 1e-6
                // here), and output 3 the elapsed time.
                Assert.True(solve.One<int>(1) > 0);
                Assert.InRange(solve.One<double>(2), 0, 1e-6);
                Assert.True(solve.One<double>(3) > 0, "elapsed time in ms");
                Assert.NotEqual(new OptionsParser(0, 1, 1).beta, solve.One<double>(3)); // the time, not the Newmark beta
                // With P = 1000 the bar force is 1000 / (2 · 0.7071) ≈ 707.1 in compression; the
                // minus sign turns the negative normal_force into that positive magnitude,
                // compared to one decimal place.
                Assert.Equal(1000 / (2 * Math.Sin(Math.PI / 4)), -Solved(solve).elements.Values.OfType<Truss>().First().normal_force, 1);
                // no membrane touches these nodes: they carry no stress
                Assert.All(Solved(solve).nodes, n => Assert.Equal(new double[3], n.NodalStress));
            }
        }

        [RhinoFact]
        public void TwoBarTrussCarriesTheLoadBySinOfItsAngle()
        {
            var (doc, model) = TwoBar(P: 5000);
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            Model m = Solved(solve);
            foreach (Truss bar in m.elements.Values.OfType<Truss>())
            {
                // Sine of the bar angle as rise over length: for (-1,0,0)→(0,0,1) it is 1 / 1.4142
                // = 0.7071, which gives -5000 / 1.4142 ≈ -3535.5.
                double sin = (bar.Nodes[1].Point.Z - bar.Nodes[0].Point.Z) / bar.Nodes[0].Point.DistanceTo(bar.Nodes[1].Point);
                Assert.Equal(-5000 / (2 * sin), bar.normal_force, 4);
                // Strain is N / (A E) with area π·1e-4; for -3535.5 that is about -5.63e-5.
                Assert.Equal(bar.normal_force / (Math.PI * 1e-4) / 2e11, bar.strain, 9);
            }
            // A nonzero largest displacement shows the solved node positions moved away from the
            // input geometry.
            Assert.True(m.nodes.Max(n => n.Displacement.Length) > 0);
        }

        [RhinoFact]
        public void CablePutInCompressionCarriesNothing()
        {
            var doc = Canvas.NewDocument();
            // a cable and a bar in line on either side of a node pushed towards the cable's end
            var cable = Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0), type: 1);
            var bar = Truss(doc, Canvas.Line(1, 0, 0, 2, 0, 0));
            var model = Assemble(doc, new[] { cable, bar }, new[] { Load(doc, new Point3d(1, 0, 0), new Vector3d(-100, 0, 0)) },
                new[] { Supp(doc, new Point3d(0, 0, 0)), Supp(doc, new Point3d(2, 0, 0)), Supp(doc, new Point3d(1, 0, 0), false, true, true) });
            var dr = Solve(doc, model, DR(doc));
            var nr = Solve(doc, model, NR(doc));
            doc.Solve();
            foreach (var solve in new[] { dr, nr })
            {
                // Sorting by type is expected to put the bar first and the cable (type 1) second.
                var trusses = Solved(solve).elements.Values.OfType<Truss>().OrderBy(t => t.type).ToList();
                // A cable shortened into compression carries exactly zero, so the bar takes the
                // full 100 N in tension.
                Assert.Equal(0, trusses[1].normal_force);
                Assert.Equal(100, trusses[0].normal_force, 3);
            }
        }

        [RhinoFact]
        public void ImposedSupportDisplacementStretchesABar()
        {
            var doc = Canvas.NewDocument();
            var bar = Truss(doc, Canvas.Line(0, 0, 0, 2, 0, 0), E: 1e9);
            // Input 1 of Support imposes a displacement of 2 mm along x on the bar's free end.
            var end = doc.Place<Support>().Set(0, new Point3d(2, 0, 0)).Set(1, new Vector3d(0.002, 0, 0));
            var model = Assemble(doc, new[] { bar }, supports: new[] { Supp(doc, Point3d.Origin), end });
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            Model m = Solved(solve);
            // N = E A ΔL / L = 1e9 · π·1e-4 · 0.002 / 2 ≈ 314.16.
            Assert.Equal(1e9 * Math.PI * 1e-4 * 0.002 / 2, m.elements.Values.OfType<Truss>().Single().normal_force, 3);
            // The moved node must sit exactly at x = 2.002, within 1e-12, because the displacement
            // is imposed rather than solved for.
            Assert.True(m.nodes.Single(n => n.Point.X > 1).Point.DistanceTo(new Point3d(2.002, 0, 0)) < 1e-12);
            // The reaction at the moved end is written as E·A·0.001, which is the same 314.16,
            // since 0.002 / 2 = 0.001.
            Assert.Equal(1e9 * Math.PI * 1e-4 * 0.001, m.supports.Single(s => s.Point.X > 1).force_reactions[0], 3);
        }

        [RhinoFact]
        public void MembraneStripUnderUniaxialTensionFollowsPlaneStress()
        {
            // a 2 x 1 strip of 2 x 2 quads, held at x = 0, pulled with 1 N at x = 2
            var mesh = Canvas.Grid(2, 1);
            // Scaling x by 2 stretches the unit grid into the 2 x 1 strip.
            mesh.Transform(Transform.Scale(Plane.WorldXY, 2, 1, 1));
            var doc = Canvas.NewDocument();
            var membrane = Membrane(doc, mesh, E: 1e6, thickness: 0.001);
            var pin = Supp(doc, new Point3d(0, 0.5, 0));
            // The two corner nodes at x = 0 are supported with input 3 switched off, while the pin
            // at (0, 0.5, 0) keeps every default.
            var rollers = doc.Place<Support>().Set(0, new Point3d(0, 0, 0), new Point3d(0, 1, 0)).Set(3, false);
            // Supports cover every node at x = 1 and x = 2 at y = 0, 0.5 and 1, with inputs 2 and
            // 3 switched off.
            var flat = doc.Place<Support>().Set(0, new[] { 1, 2 }.SelectMany(x => new[] { 0, 0.5, 1 }.Select(y => (object)new Point3d(x, y, 0))).ToArray()).Set(2, false).Set(3, false);
            // The 1 N pull is split 0.25 / 0.5 / 0.25 across the edge nodes by their tributary
            // lengths on the 1-unit-wide edge.
            var pull = doc.Place<PointLoad>().Set(0, new Point3d(2, 0, 0), new Point3d(2, 0.5, 0), new Point3d(2, 1, 0)).Set(1, new Vector3d(0.25, 0, 0), new Vector3d(0.5, 0, 0), new Vector3d(0.25, 0, 0));
            // The tighter NR error of 1e-9 keeps the stresses within the 1 % windows below.
            var solve = Solve(doc, Assemble(doc, new[] { membrane }, new[] { pull }, new[] { pin, rollers, flat }), NR(doc, error: 1e-9));
            doc.Solve();
            // sx = F / (b t) = 1000, sy = txy = 0, ex = sx / E, ey = -nu ex
            foreach (Membrane m in Solved(solve).elements.Values.OfType<Membrane>())
            {
                // sx = 1 / (1 · 0.001) = 1000, checked within ±1 %.
                Assert.InRange(m.stress[0], 990, 1010);
                Assert.InRange(m.stress[1], -5, 5);
                Assert.InRange(m.stress[2], -5, 5);
                Assert.InRange(m.strain[0], 0.99e-3, 1.01e-3);
                // The window around -0.3e-3 equals -nu · 1e-3 for a Poisson ratio of 0.3.
                Assert.InRange(m.strain[1], -0.31e-3, -0.29e-3);
            }
        }

        [RhinoFact]
        public void PrincipalStrainsAndDirectionsHoldWithAndWithoutShear()
        {
            var nodes = new[] { new Node(new Point3d(0, 0, 0), 0), new Node(new Point3d(2, 0, 0), 1), new Node(new Point3d(2, 1, 0), 2) };
            // The membrane is built directly, without a component; stress and strain are assigned
            // so that UpdateElement derives the principal values from them.
            var m = new Membrane("m", nodes, new Materials.IsoMaterial(), new CrosSec.CroSec_Plane(0.001), 0, 0, Vector3d.XAxis, 0) { stress = new[] { 2.0, 1.0, 0 }, strain = new[] { 0, 0, 0.02 } };
            // UpdateElement recomputes principal_strain and first_principal_direction from the
            // assigned stress and strain arrays.
            m.UpdateElement();
            // an engineering shear strain of 0.02 is a tensor shear of 0.01
            Assert.Equal(new[] { 0.01, -0.01 }, m.principal_strain, new ToleranceComparer(1e-12));
            // without shear stress the first principal direction is the element's x axis, or y when sy is larger
            Assert.Equal(new Vector3d(2, 0, 0), m.first_principal_direction, new VectorComparer());
            m.stress = new[] { 1.0, 2.0, 0 };
            m.UpdateElement();
            // With sy larger than sx the first principal direction flips to y, and the vector has
            // length 2 in both cases.
            Assert.Equal(new Vector3d(0, 2, 0), m.first_principal_direction, new VectorComparer());
            // A shear of 1e-9 with the matching sign must give almost the same angle as exactly
            // zero, so principalAngle shows no jump at txy = 0 whether sx or sy is larger.
            Assert.Equal(Utils.principalAngle(new[] { 2.0, 1.0, 1e-9 }), Utils.principalAngle(new[] { 2.0, 1.0, 0 }), 6);
            Assert.Equal(Utils.principalAngle(new[] { 1.0, 2.0, -1e-9 }), Utils.principalAngle(new[] { 1.0, 2.0, 0 }), 6);
        }

        [Fact]
        public void EveryMembraneResultLabelConvertsBack()
        {
            // A result type whose UIString label does not parse back to the same value fails this
            // loop.
            foreach (var result in Enum.GetValues<MembraneResultType>())
                Assert.Equal(result, result.UIString().MembraneResultFromString());
        }

        [RhinoFact]
        public void WrinkledMembraneKeepsNoCompression()
        {
            // one prestressed quad (5000 along x, 1000 along y) squeezed by 1 % along y
            double[] Second(bool wrinkle)
            {
                // Each call builds its own document, so the wrinkling and non-wrinkling runs share
                // no state.
                var doc = Canvas.NewDocument();
                var membrane = Membrane(doc, Canvas.Grid(1, 1), s1: 5e3, s2: 1e3, E: 1e6, wrinkle: wrinkle);
                var bottom = doc.Place<Support>().Set(0, new Point3d(0, 0, 0), new Point3d(1, 0, 0));
                // Moving the top edge down 0.01 on a quad of height 1 is the 1 % squeeze.
                var top = doc.Place<Support>().Set(0, new Point3d(0, 1, 0), new Point3d(1, 1, 0)).Set(1, new Vector3d(0, -0.01, 0));
                var solve = Solve(doc, Assemble(doc, new[] { membrane }, supports: new[] { bottom, top }), DR(doc));
                doc.Solve();
                return Solved(solve).elements.Values.OfType<Membrane>().Single().principal_stress;
            }
            // Without wrinkling the squeeze adds roughly E · 0.01 = 1e4 of compression, well
            // beyond the 1000 prestress, so the second principal stress falls below -5000.
            Assert.True(Second(false)[1] < -5000);
            double[] wrinkled = Second(true);
            // With wrinkling the second principal stress is held at zero while the first stays
            // tensile above 1000.
            Assert.InRange(wrinkled[1], -1e-6, 1e-6);
            Assert.True(wrinkled[0] > 1000);
        }

        [RhinoFact]
        public void RollerInARotatedSupportPlaneMovesOnlyAlongIt()
        {
            var doc = Canvas.NewDocument();
            // the bar's end may slide along the plane's X axis (1, 0, 1)/sqrt2, and is pushed along -x
            var plane = new Plane(new Point3d(1, 0, 0), new Vector3d(1, 0, 1), Vector3d.YAxis);
            // Only the first flag is false, so the end is free just along the plane's X axis and
            // fixed in every other direction of the plane.
            var rotated = new GH_Supp(new Supp(new Point3d(1, 0, 0), -1, plane, Vector3d.Zero, new[] { false, true, true, true, true, true }));
            var model = Assemble(doc, new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0), E: 1e7) },
                new[] { Load(doc, new Point3d(1, 0, 0), new Vector3d(-100, 0, 0)) });
            // Model input 2 is given GH_Supp items directly rather than Support components; the
            // origin is fixed in all six directions.
            model.Set(2, new GH_Supp(new Supp(Point3d.Origin, -1, Plane.WorldXY, Vector3d.Zero, new[] { true, true, true, true, true, true })), rotated);
            var solve = Solve(doc, model, NR(doc));
            doc.Solve();
            Model m = Solved(solve);
            Vector3d d = m.nodes.Single(n => n.Point.X > 0.5).Displacement;
            Assert.True(d.Length > 1e-4);
            // A zero cross product means the displacement is parallel to the sliding axis.
            Assert.Equal(0, Vector3d.CrossProduct(d, plane.XAxis).Length, 9);
            Vector3d r = new Vector3d(m.supports[1].force_reactions[0], m.supports[1].force_reactions[1], m.supports[1].force_reactions[2]);
            // The support takes no force along the direction in which it is free; the -100 N load
            // has a component of -70.7 along that axis, and this is what drives the sliding.
            Assert.Equal(0, r * plane.XAxis, 6);
        }

        [RhinoFact]
        public void ReactionsBalanceLoadsAndGravity()
        {
            var doc = Canvas.NewDocument();
            // Each of the two cable segments runs from (0,0,0) or (2,0,0) to (1,0.2,-0.3), with
            // length sqrt(1 + 0.04 + 0.09) ≈ 1.063.
            var net = new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0.2, -0.3, 2, 0, 0), stress: 1e6, type: 1, density: 7850),
                Membrane(doc, Canvas.Grid(2, 1, z: 1), s1: 1e5, s2: 1e5, density: 1000, thickness: 0.001) };
            // The eight border nodes of the 1 x 1 membrane at z = 1, all of them supported.
            var edge = new (double, double)[] { (0, 0), (0.5, 0), (1, 0), (0, 0.5), (1, 0.5), (0, 1), (0.5, 1), (1, 1) }.Select(p => (object)new Point3d(p.Item1, p.Item2, 1)).ToArray();
            var supports = new[] { Supp(doc, new Point3d(0, 0, 0)), Supp(doc, new Point3d(2, 0, 0)), doc.Place<Support>().Set(0, edge) };
            var model = Assemble(doc, net, new[] { Load(doc, new Point3d(1, 0.2, -0.3), new Vector3d(10, 20, -30)) }, supports, new Vector3d(0, 0, -9.81));
            var solve = Solve(doc, model, DR(doc, error: 1e-7));
            doc.Solve();
            Model m = Solved(solve);
            // Cable mass 7850 · π·1e-4 · 2 · 1.063 ≈ 5.24 kg plus membrane 1000 · 0.001 · 1 = 1
            // kg, about 6.24 kg in total.
            double weight = 7850 * Math.PI * 1e-4 * 2 * Math.Sqrt(1 + 0.04 + 0.09) + 1000 * 0.001 * 1;
            var sum = new double[3];
            foreach (Supp s in m.supports) for (int k = 0; k < 3; k++) sum[k] += s.force_reactions[k];
            // The reactions cancel the point load and the weight: -(10, 20, -30) plus 9.81 · 6.24
            // ≈ 61.2 upwards, about 91.2 in z.
            Assert.Equal(new[] { -10, -20, 30 + 9.81 * weight }, sum, new ToleranceComparer(1e-4));
        }

        [RhinoFact]
        public void DRAndNRAgreeAndLoadStepsReachTheSameResult()
        {
            var doc = Canvas.NewDocument();
            // A prestressed cable through four collinear nodes, supported at both ends.
            var cables = new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 0), stress: 1e5, type: 1, E: 1e9) };
            var model = Assemble(doc, cables, new[] { Load(doc, new Point3d(1, 0, 0), new Vector3d(0, 0, -20)), Load(doc, new Point3d(2, 0, 0), new Vector3d(0, 5, -10)) },
                new[] { Supp(doc, Point3d.Origin), Supp(doc, new Point3d(3, 0, 0)) });
            // Four runs: DR and NR, each in one load step and in four.
            var runs = new[] { DR(doc, error: 1e-8), DR(doc, error: 1e-8, loadSteps: 4), NR(doc, error: 1e-9), NR(doc, error: 1e-9, loadSteps: 4) }
                .Select(o => Solve(doc, model, o)).ToList();
            doc.Solve();
            // The single-step NR run is the reference; comparing by index relies on every solved
            // model listing its nodes in the same order.
            var reference = Solved(runs[2]).nodes.Select(n => n.Point).ToList();
            foreach (var run in runs)
                Assert.All(Solved(run).nodes.Select((n, i) => n.Point.DistanceTo(reference[i])), d => Assert.True(d < 1e-5, d.ToString()));
        }

        // --- result views ---

        static (GH_Document doc, GH_Component solve) SolvedCableNet(bool report = false)
        {
            var doc = Canvas.NewDocument();
            // Two cables cross at (1, 0, 0), one along x with prestress 1e6 and one along y with
            // 2e6.
            var cables = new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0), stress: 1e6, type: 1), Truss(doc, Canvas.Line(1, -1, 0, 1, 0, 0, 1, 1, 0), stress: 2e6, type: 1) };
            // One Support component supports all four cable ends.
            var supports = doc.Place<Support>().Set(0, new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(1, -1, 0), new Point3d(1, 1, 0));
            var model = Assemble(doc, cables, new[] { Load(doc, new Point3d(1, 0, 0), new Vector3d(0, 0, -500)) }, new[] { supports });
            // Model input 5 names the model; the timeline test expects the report file
            // CableNet_report.txt, whose first line is this name.
            model.Set(5, "CableNet");
            // With the report on, the iteration limit drops to 300, which keeps the report file
            // short.
            return (doc, Solve(doc, model, DR(doc, iterations: report ? 300 : 200000, report: report)));
        }

        [RhinoFact]
        public void TrussViewShowsLinesStressesForcesAndDisplacement()
        {
            var (doc, solve) = SolvedCableNet();
            var views = Enumerable.Range(0, 4).Select(_ => doc.Place<TrussView>()).ToList();
            for (int i = 0; i < 4; i++)
            {
                // Each view has its own "Type" value list on input 1; the Last match picks the
                // list that feeds view i, and item i selects its result type.
                doc.Objects.OfType<GH_ValueList>().Last(l => l.NickName == "Type" && views[i].Params.Input[1].Sources.Contains(l)).SelectItem(i);
                solve.Wire(0, views[i], 0);
            }
            doc.Solve();
            Model m = Solved(solve);
            // The two cables of two segments each give 4 lines.
            Assert.Equal(4, views[0].Out<Line>(0).Count);
            Assert.Empty(views[0].Out<double>(4));
            var stresses = m.elements.Values.OfType<Truss>().Select(t => t.stress).ToList();
            // The first value of output 3 is the smallest truss stress.
            Assert.Equal(stresses.Min(), views[1].Out<double>(3).First(), 6);
            // The legend colour count is 4 or 11, depending on Canvas.TrialOver.
            Assert.Equal(Canvas.TrialOver ? 4 : 11, views[1].Out<System.Drawing.Color>(2).Count);
            // The view's value is a length-weighted mean of the segment stresses.
            double average = m.elements.Values.OfType<Truss>().Sum(t => t.stress * t.Nodes[0].Point.DistanceTo(t.Nodes[1].Point)) / m.elements.Values.OfType<Truss>().Sum(t => t.Nodes[0].Point.DistanceTo(t.Nodes[1].Point));
            Assert.Equal(average, views[1].One<double>(4), 3);
            // The force view reports that mean times the area π·1e-4.
            Assert.Equal(average * Math.PI * 1e-4, views[2].One<double>(4), 6);
            Assert.Equal(4, views[3].Out<Mesh>(1).Count);
            // The last value of the displacement view's output 3 is the largest nodal
            // displacement.
            Assert.Equal(m.nodes.Max(n => n.Displacement.Length), views[3].Out<double>(3).Last(), 9);
            // The pipeline records each draw call's name, geometry and colour in Drawn.
            var display = new DisplayPipeline();
            views[1].DrawViewportWires(new GH_PreviewArgs(display));
            Assert.Equal(4, display.Drawn.Count(d => d.Call == "DrawLine"));
            // each line takes the legend's colour at its stress: the x cable (least prestress) the first, the y cable the last
            var legend = views[1].Out<System.Drawing.Color>(2);
            foreach (var (_, line, color, _) in display.Drawn)
            {
                // Lines along x take the first legend colour, lines along y the last.
                var expected = Math.Abs(((Line)line).Direction.X) > 0.5 ? legend.First() : legend.Last();
                // The colours must match within a summed RGB difference below 6.
                Assert.True(Math.Abs(color.R - expected.R) + Math.Abs(color.G - expected.G) + Math.Abs(color.B - expected.B) < 6, $"{color} {expected}");
            }
        }

        [RhinoFact]
        public void SupportViewShowsDecomposedAndResultantReactions()
        {
            var (doc, solve) = SolvedCableNet();
            // Both views get 0.01 on input 2; only the value list picked below differs between
            // them.
            var decomposed = doc.Place<SupportView>().Set(2, 0.01);
            var resultant = doc.Place<SupportView>().Set(2, 0.01);
            // nothing to draw before a solve has given the view its reactions
            decomposed.DrawViewportWires(new GH_PreviewArgs(new DisplayPipeline()));
            // Item 1 of the resultant view's list switches it from decomposed to resultant
            // reactions.
            doc.Objects.OfType<GH_ValueList>().Single(l => resultant.Params.Input[1].Sources.Contains(l)).SelectItem(1);
            solve.Wire(0, decomposed, 0);
            solve.Wire(0, resultant, 0);
            doc.Solve();
            AssemblyTests.BehindTrial(decomposed, () =>
            {
                var reactions = Solved(solve).supports.Select(s => new Vector3d(s.force_reactions[0], s.force_reactions[1], s.force_reactions[2])).ToList();
                Assert.Equal(reactions, decomposed.Out<Vector3d>(0), new VectorComparer());
                Assert.Equal(reactions, resultant.Out<Vector3d>(0), new VectorComparer());
                // Four supports with three force components each give 12 planes; the resultant
                // view gives one per support.
                Assert.Equal(12, decomposed.Out<Plane>(1).Count);
                Assert.Equal(4, resultant.Out<Plane>(1).Count);
                var display = new DisplayPipeline();
                decomposed.DrawViewportWires(new GH_PreviewArgs(display));
                Assert.Equal(12, display.Drawn.Count(d => d.Call == "Draw3dText"));
                // All 12 reaction components are drawn in a single DrawArrows call.
                Assert.Equal(12, ((List<Line>)display.Drawn.Single(d => d.Call == "DrawArrows").Geometry).Count);
            });
        }

        /// <summary>A 2 m square membrane of 4 x 4 triangle pairs held along its edges, prestressed and under pressure.</summary>
        static GH_Component MembraneModel(GH_Document doc)
        {
            // A 4 x 4 grid split into triangles gives 25 vertices and 32 faces, as checked in the
            // membrane view test.
            var mesh = Canvas.Grid(4, 2, triangles: true);
            return Assemble(doc, new[] { Membrane(doc, mesh, s1: 2e5, s2: 1e5, pressure: 20) }, supports: new[] { EdgeSupports(doc, mesh) });
        }

        static (GH_Document doc, GH_Component solve) SolvedMembrane()
        {
            var doc = Canvas.NewDocument();
            return (doc, Solve(doc, MembraneModel(doc), DR(doc)));
        }

        [RhinoFact]
        public void SolveAnalysisOfAMembraneWithDRAndNRSettings()
        {
            var doc = Canvas.NewDocument();
            var model = MembraneModel(doc);
            var dr = Solve(doc, model, DR(doc));
            // NR runs in five load steps.
            var nr = Solve(doc, model, NR(doc, error: 1e-6, loadSteps: 5));
            doc.Solve();
            foreach (var solve in new[] { dr, nr })
            {
                Assert.True(solve.One<int>(1) > 0);
                Assert.InRange(solve.One<double>(2), 0, 1e-6);
                Assert.True(solve.One<double>(3) > 0);
                // The node nearest the centre (1, 1), found within 0.05.
                Node middle = Solved(solve).nodes.Single(n => Math.Abs(n.Point.X - 1) < 0.05 && Math.Abs(n.Point.Y - 1) < 0.05);
                Assert.True(middle.Point.Z > 0.01, "the pressure lifts the membrane");
            }
            // The highest points of the two solutions agree to 4 decimal places.
            Assert.Equal(Solved(nr).nodes.Max(n => n.Point.Z), Solved(dr).nodes.Max(n => n.Point.Z), 4);
        }

        [RhinoFact]
        public void MembraneViewColoursEachResultAndDrawsPrincipalDirections()
        {
            var (doc, solve) = SolvedMembrane();
            var results = Enum.GetValues<MembraneResultType>();
            var views = new List<(GH_Component view, MembraneResultType result, DisplayMode mode)>();
            foreach (var result in results)
                foreach (var mode in Enum.GetValues<DisplayMode>())
                {
                    // wrinkling is shown element-wise, displacement node-wise
                    if (mode == DisplayMode.NodalStress && result == MembraneResultType.Wrinkling) continue;
                    if (mode == DisplayMode.ElementStress && result == MembraneResultType.Displacement) continue;
                    var view = doc.Place<MembraneView>();
                    // The first list found is taken as the result-type list (input 1) and the
                    // second as the display-mode list (input 2).
                    var lists = doc.Objects.OfType<GH_ValueList>().Where(l => view.Params.Input[1].Sources.Contains(l) || view.Params.Input[2].Sources.Contains(l)).ToList();
                    // Items are chosen by the value's position in Enum.GetValues, and the mode by
                    // its integer value.
                    lists[0].SelectItem(Array.IndexOf(results, result));
                    lists[1].SelectItem((int)mode);
                    solve.Wire(0, view, 0);
                    views.Add((view, result, mode));
                }
            doc.Solve();
            Model m = Solved(solve);
            foreach (var (view, result, mode) in views)
            {
                Assert.Empty(view.RuntimeMessages(GH_RuntimeMessageLevel.Error));
                Mesh mesh = view.One<Mesh>(0);
                Assert.Equal(32, mesh.Faces.Count);
                // The None result gives the bare mesh, with 25 vertices and no vertex colours.
                if (result == MembraneResultType.None) { Assert.Equal(25, mesh.Vertices.Count); Assert.Equal(0, mesh.VertexColors.Count); continue; }
                Assert.Equal(mesh.Vertices.Count, mesh.VertexColors.Count);
                // The wrinkling legend has 3 labels; the others have 4 or 11 depending on
                // Canvas.TrialOver.
                Assert.Equal(result == MembraneResultType.Wrinkling ? 3 : Canvas.TrialOver ? 4 : 11, view.Out<string>(2).Count);
            }
            // every element is taut, drawn in the colour that the wrinkling legend pairs with "Taut"
            var wrinkling = views.Single(v => v.result == MembraneResultType.Wrinkling).view;
            // The legend colour at the index of the "Taut" label.
            var taut = wrinkling.Out<System.Drawing.Color>(1)[wrinkling.Out<string>(2).IndexOf("Taut")];
            Assert.All(wrinkling.One<Mesh>(0).VertexColors, c => Assert.Equal(taut.ToArgb(), c.ToArgb()));
            var first = views.First(v => v.result == MembraneResultType.FirstPrincipalStress && v.mode == DisplayMode.ElementStress).view;
            // displacement has no element-wise display: the view says so
            var displacement = doc.Place<MembraneView>();
            var pick = doc.Objects.OfType<GH_ValueList>().Where(l => displacement.Params.Input[1].Sources.Contains(l) || displacement.Params.Input[2].Sources.Contains(l)).ToList();
            pick[0].SelectItem(Array.IndexOf(results, MembraneResultType.Displacement));
            pick[1].SelectItem((int)DisplayMode.ElementStress);
            solve.Wire(0, displacement, 0);
            displacement.ExpireSolution(true);
            // Exactly one error is raised, and it names the missing result type.
            Assert.Contains("ResultType not existent", Assert.Single(displacement.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            double max = m.elements.Values.OfType<Membrane>().Max(e => e.principal_stress[0]);
            // The last legend label is the largest first principal stress, parsed back from text.
            Assert.Equal(max, double.Parse(first.Out<string>(2).Last()), 6);
            var display = new DisplayPipeline();
            first.DrawViewportWires(new GH_PreviewArgs(display));
            var lines = (List<Line>)display.Drawn.Single(d => d.Call == "DrawLines").Geometry;
            // One principal direction line per element, 32 in all.
            Assert.Equal(32, lines.Count);
            Membrane any = m.elements.Values.OfType<Membrane>().First();
            // Each line is centred on its element: it starts half its length before the centre
            // point.
            Assert.Contains(lines, l => l.From.DistanceTo(any.center_point - 0.5 * l.Direction) < 1e-9);
        }

        [RhinoFact]
        public void DisplayTimelineReplaysTheReportOfADRSolve()
        {
            var (doc, solve) = SolvedCableNet(report: true);
            // The timeline reads CableNet_report.txt, with input 2 true, Id 2 on input 3,
            // animation off on input 4, and 0.0 on input 5.
            var timeline = doc.Place<DisplayResultTimeline>().Set(1, "CableNet_report.txt").Set(2, true).Set(3, 2).Set(4, false).Set(5, 0.0);
            solve.Wire(0, timeline, 0);
            doc.Solve();
            var report = File.ReadAllLines("CableNet_report.txt");
            Assert.Equal("CableNet", report[0]);
            Assert.Equal(3, timeline.Out<double>(1).Count);
            Assert.Equal(double.Parse(report[3].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture), timeline.Out<double>(1)[0]);
            Assert.True(timeline.One<Mesh>(0).Faces.Count > 0);
            // animated, it plays every iteration once and stops at the last
            timeline.Set(4, true).ExpireSolution(true);
            // The report marks each iteration with a line reading "Iteration".
            int iterations = report.Count(l => l == "Iteration");
            Assert.Equal(iterations, timeline.Out<double>(1).Count);
            // played to the end, a new solve shows the last iteration again; so does an Id past it
            timeline.ExpireSolution(true);
            Assert.Equal(iterations, timeline.Out<double>(1).Count);
            // An Id five past the last iteration falls back to the last one.
            timeline.Set(4, false).Set(3, iterations + 5).ExpireSolution(true);
            Assert.Equal(iterations, timeline.Out<double>(1).Count);
        }
    }

    /// <summary>
    /// Compares vectors within a tolerance of 1e-6 times the length of a, and never less than 1e-6
    /// absolute.
    /// </summary>
    class VectorComparer : IEqualityComparer<Vector3d>
    {
        public bool Equals(Vector3d a, Vector3d b) => (a - b).Length < 1e-6 * Math.Max(1, a.Length);
        /// <summary>
        /// A constant hash keeps vectors that are near enough to be equal in the same bucket; the
        /// Assert.Equal calls here compare only through Equals.
        /// </summary>
        public int GetHashCode(Vector3d v) => 0;
    }
}
