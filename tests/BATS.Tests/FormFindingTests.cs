using System;
using System.Linq;
using BATS.Elements;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static BATS.Tests.AssemblyTests;

namespace BATS.Tests
{
    /// <summary>Solve Form Finding: the natural force density method in BATS++.</summary>
    public class FormFindingTests
    {
        /// <summary>Four cables of force s A = 100 from the anchors (+-2, 0, 0), (0, +-2, 0) to a free centre loaded with 40 down.</summary>
        static (GH_Document, GH_Component) Star()
        {
            var doc = Canvas.NewDocument();
            var anchors = new[] { new Point3d(0, 2, 0), new Point3d(-2, 0, 0), new Point3d(2, 0, 0), new Point3d(0, -2, 0) };
            var cables = anchors.Select(a => Truss(doc, Canvas.Line(a.X, a.Y, a.Z, 0, 0, 0), stress: 100 / (Math.PI * 1e-4), type: 1)).ToList();
            var supports = anchors.Reverse().Select(a => Supp(doc, a)).ToList();
            var model = Assemble(doc, cables, new[] { Load(doc, Point3d.Origin, new Vector3d(0, 0, -40)) }, supports);
            return (doc, model);
        }

        static GH_Component FormFind(GH_Document doc, GH_Component model, int iterations)
        {
            var ff = doc.Place<SolverFormFinding>().Set(1, iterations);
            model.Wire(0, ff, 0);
            return ff;
        }

        [RhinoFact]
        public void CableNetCentreSettlesWhereTheForceDensitiesCarryTheLoad()
        {
            var (doc, model) = Star();
            var ff = FormFind(doc, model, 10);
            doc.Solve();
            Model found = ff.One<GH_Model>(0).Value;
            Assert.True(found.config);
            Node centre = found.nodes.Single(n => Math.Abs(n.Point.X) < 1e-9 && Math.Abs(n.Point.Y) < 1e-9);
            // 4 N sin(a) = P with N = 100, P = 40: z = -2 tan(asin 0.1)
            Assert.Equal(-2 * Math.Tan(Math.Asin(0.1)), centre.Point.Z, 6);
            Assert.All(found.elements.Values.OfType<Truss>(), t => Assert.Equal(100 / (Math.PI * 1e-4), t.stress, 6));
            foreach (Supp s in found.supports)
            {
                // each anchor is pulled towards the centre, so its support pushes outwards and up
                var outwards = new Vector3d(s.Point.X, s.Point.Y, 0) / 2;
                Assert.Equal(new[] { 100 * Math.Cos(Math.Asin(0.1)) * outwards.X, 100 * Math.Cos(Math.Asin(0.1)) * outwards.Y, 10 },
                    s.force_reactions, new ToleranceComparer(1e-4));
            }
        }

        [RhinoFact]
        public void FormFoundShapeStaysPutInTheFollowingAnalysis()
        {
            var (doc, model) = Star();
            var ff = FormFind(doc, model, 10);
            var nr = SolverTests.Solve(doc, ff, SolverTests.NR(doc, error: 1e-6));
            var dr = SolverTests.Solve(doc, ff, SolverTests.DR(doc, error: 1e-6));
            doc.Solve();
            foreach (var solve in new[] { nr, dr })
            {
                Model analysed = solve.One<GH_Model>(0).Value;
                Assert.All(analysed.nodes, n => Assert.True(n.Displacement.Length < 1e-6, n.Displacement.ToString()));
                Assert.All(analysed.elements.Values.OfType<Truss>(), t => Assert.Equal(100, t.normal_force, 4));
            }
        }

        /// <summary>A 2 x 2 square membrane of 8 x 8 quads whose edge nodes are held on z = h(x, y); the inner nodes start flat.</summary>
        static (GH_Document, GH_Component, GH_Component) Membrane(Func<double, double, double> h, double s1, double s2, Vector3d director, int iterations)
        {
            var mesh = Canvas.Grid(8, 2);
            mesh.Translate(-1, -1, 0);
            var edge = Enumerable.Range(0, mesh.Vertices.Count).Where(i => Math.Abs(mesh.Vertices[i].X) == 1 || Math.Abs(mesh.Vertices[i].Y) == 1).ToList();
            foreach (int i in edge) mesh.Vertices.SetVertex(i, mesh.Vertices[i].X, mesh.Vertices[i].Y, h(mesh.Vertices[i].X, mesh.Vertices[i].Y));
            var doc = Canvas.NewDocument();
            var membrane = AssemblyTests.Membrane(doc, mesh, s1, s2, director: director);
            var supports = doc.Place<Support>().Set(0, edge.Select(i => (object)new Point3d(mesh.Vertices[i])).ToArray());
            var model = Assemble(doc, new[] { membrane }, supports: new[] { supports });
            var ff = FormFind(doc, model, iterations);
            doc.Solve();
            return (doc, model, ff);
        }

        [RhinoFact]
        public void MembranePatchFollowsItsAnisotropicPrestressAlongTheDirector()
        {
            // s1 z_xx + s2 z_yy = 0 holds for z = a (s2 x^2 - s1 y^2): with s1 along x (the director) the inner nodes land on it
            Func<double, double, double> h = (x, y) => 0.05 * (x * x - 3 * y * y);
            var (_, _, ff) = Membrane(h, 3e6, 1e6, Vector3d.XAxis, 3);
            Model found = ff.One<GH_Model>(0).Value;
            Assert.All(found.nodes, n => Assert.True(Math.Abs(h(n.Point.X, n.Point.Y) - n.Point.Z) < 2e-3, n.Point.ToString()));
            Assert.All(found.elements.Values.OfType<Membrane>(), m => Assert.Equal(new[] { 3e6, 1e6, 0 }, m.stress));

            var (_, model, across) = Membrane(h, 3e6, 1e6, Vector3d.YAxis, 3);
            int middle = model.One<GH_Model>(0).Value.nodes.FindIndex(n => n.Point.DistanceTo(Point3d.Origin) < 1e-6);
            Assert.True(Math.Abs(across.One<GH_Model>(0).Value.nodes[middle].Point.Z) > 0.01, "turning the director turns the prestress");
        }

        [RhinoFact]
        public void SaddleResidualFallsWithMoreIterations()
        {
            var (_, model, _) = Membrane((x, y) => 0.3 * x * y, 1e6, 1e6, Vector3d.XAxis, 1);
            int inner = model.One<GH_Model>(0).Value.nodes.FindIndex(n => n.Point.DistanceTo(new Point3d(0.5, 0.5, 0)) < 1e-6);
            double Residual(int iterations)
            {
                var options = new OptionsParser { max_iterations = iterations };
                Model found = model.One<GH_Model>(0).Value.DeepClone().SolveFormFinding(ref options);
                Assert.Equal(iterations, options.total_iterations);
                Assert.True(found.nodes[inner].Point.Z > 0.03);
                return options.final_error;
            }
            double one = Residual(1), thirty = Residual(30);
            Assert.True(thirty < 0.5 * one, $"{one} -> {thirty}");
        }

        [RhinoFact]
        public void IsotropicPrestressIsCarriedExactlyByTheEdgeDensities()
        {
            // An irregular flat triangle mesh under isotropic prestress is already in equilibrium
            var mesh = Canvas.Grid(4, 1, triangles: true);
            mesh.Vertices.SetVertex(6, 0.3, 0.2, 0);
            mesh.Vertices.SetVertex(12, 0.45, 0.6, 0);
            var doc = Canvas.NewDocument();
            var membrane = AssemblyTests.Membrane(doc, mesh, 2e6, 2e6, thickness: 0.002);
            var model = Assemble(doc, new[] { membrane }, supports: new[] { EdgeSupports(doc, mesh) });
            doc.Solve();
            var options = new OptionsParser { max_iterations = 1 };
            Model found = model.One<GH_Model>(0).Value.DeepClone().SolveFormFinding(ref options);
            Assert.True(options.final_error < 1e-6, options.final_error.ToString());
            Assert.All(found.nodes, n => Assert.True(n.Displacement.Length < 1e-9));
            // the side x = 1 carries s t per unit length
            Assert.Equal(2e6 * 0.002, found.supports.Where(s => s.Point.X == 1).Sum(s => s.force_reactions[0]), 3);
        }
    }

    /// <summary>Compares numbers to an absolute tolerance.</summary>
    class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
    {
        readonly double tolerance;
        public ToleranceComparer(double tolerance) { this.tolerance = tolerance; }
        public bool Equals(double a, double b) => Math.Abs(a - b) <= tolerance;
        public int GetHashCode(double value) => 0;
    }
}
