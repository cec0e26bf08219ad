/*
 * Builds small Grasshopper documents in memory, places the plug-in's components, sets their inputs
 * by index and wires outputs to inputs, then solves the document and reads each component's output
 * goo. The tests check cross sections, materials, element patches, supports, loads, solver
 * settings, the assembled model and the jobs that edit it. The static helpers Material, Truss,
 * Membrane, Supp, Load, Assemble and BehindTrial are shared with other test classes through using
 * static, so their input indexes are what those tests rely on. Every test places all its
 * components before calling doc.Solve; where an input is only known after solving, the test sets
 * it afterwards and expires the component so it recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BATS.Components;
using BATS.Components.Management;
using BATS.Components.PreProcess;
using BATS.Components.Solver;
using BATS.CrosSec;
using BATS.Elements;
using BATS.Materials;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace BATS.Tests
{
    /// <summary>The assembly jobs: cross sections, material, patches, supports, loads, assembly, settings and management.</summary>
    public class AssemblyTests
    {
        [Fact]
        public void CircularCrossSectionFromDiameter()
        {
            var doc = Canvas.NewDocument();
            var cs = doc.Place<CS_Circ>().Set(0, 0.2);
            doc.Solve();
            var section = Assert.IsType<CroSec_Circ>(cs.One<GH_CroSec>(0).Value);
            // Diameter 0.2 gives radius 0.1, so A = pi r^2 = pi 0.01; Iy = pi d^4 / 64 with d^4 =
            // 0.0016, and the torsion constant is the polar moment pi d^4 / 32, twice Iy.
            Assert.Equal(Math.PI * 0.01, section.A, 12);
            Assert.Equal(Math.PI * 0.0016 / 64, section.Iy, 12);
            Assert.Equal(Math.PI * 0.0016 / 32, section.It, 12);
        }

        [Fact]
        public void RectangularCrossSectionFromHeightAndWidth()
        {
            var doc = Canvas.NewDocument();
            // Input 0 is the height h = 0.2 and input 1 the width b = 0.1.
            var cs = doc.Place<CS_Rect>().Set(0, 0.2).Set(1, 0.1);
            doc.Solve();
            var section = cs.One<GH_CroSec>(0).Value;
            Assert.Equal(0.02, section.A, 12);
            // Iy = b h^3 / 12 = 0.1 * 0.2^3 / 12 is the strong axis and Iz = h b^3 / 12 the weak
            // one; It = k h b^3 with k = 0.229 for h / b = 2.
            Assert.Equal(0.1 * 0.008 / 12, section.Iy, 12);
            Assert.Equal(0.2 * 0.001 / 12, section.Iz, 12);
            Assert.Equal(0.229 * 0.2 * 0.001, section.It, 12);
        }

        [Fact]
        public void GenericCrossSectionKeepsEachInertiaInItsPlace()
        {
            var doc = Canvas.NewDocument();
            // Four distinct values make any swapped input show up: input 0 is the area, then Iy,
            // Iz and It in that order.
            var cs = doc.Place<Components.CroSec>().Set(0, 0.01).Set(1, 2e-5).Set(2, 3e-5).Set(3, 4e-5);
            doc.Solve();
            var section = cs.One<GH_CroSec>(0).Value;
            Assert.Equal((0.01, 2e-5, 3e-5, 4e-5), (section.A, section.Iy, section.Iz, section.It));
        }

        [Fact]
        public void PlaneCrossSectionTakesTheThicknessOrItsDefault()
        {
            var doc = Canvas.NewDocument();
            var given = doc.Place<CS_Plane>().Set(0, 0.002);
            // Left unwired, so the component falls back on its default thickness of 0.01.
            var unwired = doc.Place<CS_Plane>();
            doc.Solve();
            var plane = (CroSec_Plane)given.One<GH_CroSec>(0).Value;
            Assert.Equal(0.002, plane.thickness);
            // a unit-wide strip 2 mm thick: It = k b t^3, k between 0.312 (b/t = 10) and 1/3
            Assert.InRange(plane.It / Math.Pow(0.002, 3), 0.312, 1.0 / 3);
            Assert.Equal(0.01, ((CroSec_Plane)unwired.One<GH_CroSec>(0).Value).thickness);
        }

        [Fact]
        public void IsotropicMaterialTakesEachModulusFromItsInput()
        {
            var doc = Canvas.NewDocument();
            // Inputs: 0 name, 1 type, 2 E, 3 G, 4 mi, 5 pk, matching the order of the tuple
            // checked below.
            var mat = doc.Place<Mat_Isotropic>().Set(0, "PTFE").Set(2, 1e9).Set(3, 4e8).Set(4, 0.35).Set(5, 1500);
            // Set with no values empties input 1 and leaves every other input at its default.
            var untyped = doc.Place<Mat_Isotropic>().Set(1);
            doc.Solve();
            var m = Assert.IsType<IsoMaterial>(mat.One<GH_Mat>(0).Value);
            Assert.Equal(("PTFE", 1e9, 4e8, 0.35, 1500.0), (m.name, m.E, m.G, m.mi, m.pk));
            // Type is optional: emptied, the material still comes out
            var u = Assert.IsType<IsoMaterial>(untyped.One<GH_Mat>(0).Value);
            Assert.Equal(("PVCFabric", "", 210e9), (u.name, u.type, u.E));
        }

        [Fact]
        public void SupportAndPointLoadCarryTheirInputs()
        {
            var doc = Canvas.NewDocument();
            // Input 5 is the fourth of the six DOF toggles that start at input 2, so only
            // constraint[3] turns false; Index stays -1 because no model has matched the point to
            // a node.
            var support = doc.Place<Support>().Set(0, new Point3d(1, 2, 3)).Set(1, new Vector3d(0, 0, 0.1)).Set(5, false);
            var load = doc.Place<PointLoad>().Set(0, new Point3d(4, 5, 6)).Set(1, new Vector3d(0, 0, -10));
            doc.Solve();
            Supp s = support.One<GH_Supp>(0).Value;
            Assert.Equal((new Point3d(1, 2, 3), new Vector3d(0, 0, 0.1), -1), (s.Point, s.Displacement, s.Index));
            Assert.Equal(new[] { true, true, true, false, true, true }, s.constraint);
            PLoad p = load.One<GH_Pload>(0).Value;
            // Input 2, the moment, is left unset, so it defaults to Vector3d.Zero.
            Assert.Equal((new Point3d(4, 5, 6), new Vector3d(0, 0, -10), Vector3d.Zero), (p.node.Point, p.load, p.moment));
        }

        [Fact]
        public void DRSettingsWiresItsValueListsAndPassesEveryInput()
        {
            var doc = Canvas.NewDocument();
            // Inputs 3 and 4 are skipped because placing the component creates the two value lists
            // and wires them there.
            var dr = doc.Place<DRSolverSettings>().Set(0, 500).Set(1, 1e-4).Set(2, 1.3).Set(5, 0.5).Set(6, 4).Set(7, true);
            var lists = doc.Objects.OfType<GH_ValueList>().ToList();
            Assert.Equal(new[] { "MassTuning", "MassUpdate" }, lists.Select(l => l.NickName));
            Assert.Same(lists[0], dr.Params.Input[3].Sources.Single());
            Assert.Same(lists[1], dr.Params.Input[4].Sources.Single());
            // Item 1 of each list is expected to map to UniformMass and KEUpdate below.
            lists[0].SelectItem(1);
            lists[1].SelectItem(1);
            doc.Solve();
            OptionsParser o = dr.One<GH_Options>(0).Value;
            Assert.Equal((int)SolverType.DynamicRelaxation, o.solver_type);
            Assert.Equal((500, 1e-4, 1.3, 0.5, 4), (o.max_iterations, o.error, o.non_linear_factor, o.artificial_gyration_radius, o.load_steps));
            // Input 7 set to true becomes report byte 1; the damping mode is expected to be
            // kinetic damping, although no input here sets it.
            Assert.Equal(((int)MassTuningOption.UniformMass, (int)MassUpdateOption.KEUpdate, (byte)1, (int)DampingMode.KinecticDamping),
                (o.mass_tuning, o.mass_update, o.report, o.damping_mode));
        }

        [Fact]
        public void NRSettingsPassesIterationsErrorAndLoadSteps()
        {
            var doc = Canvas.NewDocument();
            // Inputs: 0 iterations, 1 error, 2 load steps; the component itself decides
            // solver_type.
            var nr = doc.Place<NRSolverSettings>().Set(0, 30).Set(1, 1e-6).Set(2, 5);
            doc.Solve();
            OptionsParser o = nr.One<GH_Options>(0).Value;
            Assert.Equal(((int)SolverType.NewtonRaphson, 30, 1e-6, 5), (o.solver_type, o.max_iterations, o.error, o.load_steps));
        }

        // --- jobs on Rhino geometry ---

        internal static GH_Component Material(GH_Document doc, double E = 1e9, double density = 0) =>
            doc.Place<Mat_Isotropic>().Set(0, "mat" + E).Set(2, E).Set(3, E / 2.6).Set(4, 0.3).Set(5, density);

        /// <summary>
        /// Builds one Component_Truss fed by its own CS_Circ and Mat_Isotropic. Input 1 takes the
        /// polyline as a NURBS curve, 2 the initial stress, 3 the section, 4 the material and 5 the
        /// type, where 1 makes a cable according to the tests below. The material is named "mat" +
        /// E, so trusses with equal E share one material key in the model. Its G = E / 2.6 is the
        /// shear modulus for Poisson's ratio 0.3, since G = E / (2 (1 + 0.3)).
        /// </summary>
        internal static GH_Component Truss(GH_Document doc, Polyline line, double stress = 0, int type = 0, double diameter = 0.02, double E = 1e9, double density = 0)
        {
            var truss = doc.Place<Component_Truss>().Set(1, line.ToNurbsCurve()).Set(2, stress).Set(5, type);
            doc.Place<CS_Circ>().Set(0, diameter).Wire(0, truss, 3);
            Material(doc, E, density).Wire(0, truss, 4);
            return truss;
        }

        /// <summary>
        /// Membrane counterpart of Truss. Input 0 takes the mesh, 1 and 2 the two initial stresses,
        /// 3 the pressure and 4 the wrinkle flag. Input 5 takes a CS_Plane of the given thickness
        /// and 6 the material. Input 7, the director, is set only when one is given, so otherwise
        /// the component's default applies.
        /// </summary>
        internal static GH_Component Membrane(GH_Document doc, Mesh mesh, double s1 = 0, double s2 = 0, double E = 1e6, double thickness = 0.001,
            double pressure = 0, bool wrinkle = false, double density = 0, Vector3d? director = null)
        {
            var membrane = doc.Place<Component_NFDMesh>().Set(0, mesh).Set(1, s1).Set(2, s2).Set(3, pressure).Set(4, wrinkle);
            if (director != null) membrane.Set(7, director.Value);
            doc.Place<CS_Plane>().Set(0, thickness).Wire(0, membrane, 5);
            Material(doc, E, density).Wire(0, membrane, 6);
            return membrane;
        }

        /// <summary>
        /// Each flag in fixedDofs goes to input 2 + i in order; with none given, every DOF input
        /// keeps its default, which the Support test shows to be fixed.
        /// </summary>
        internal static GH_Component Supp(GH_Document doc, Point3d point, params bool[] fixedDofs)
        {
            var s = doc.Place<Support>().Set(0, point);
            for (int i = 0; i < fixedDofs.Length; i++) s.Set(2 + i, fixedDofs[i]);
            return s;
        }

        /// <summary>One Support component holding the edge vertices of a 4 x 4 grid mesh (5 x 5 vertices).</summary>
        internal static GH_Component EdgeSupports(GH_Document doc, Mesh grid) =>
            doc.Place<Support>().Set(0, Enumerable.Range(0, 25).Where(i => i % 5 == 0 || i % 5 == 4 || i < 5 || i > 19).Select(i => (object)new Point3d(grid.Vertices[i])).ToArray());

        internal static GH_Component Load(GH_Document doc, Point3d point, Vector3d force) => doc.Place<PointLoad>().Set(0, point).Set(1, force);

        /// <summary>
        /// Every element, load and support component is wired to input 0, 1 or 2 in turn, and each
        /// wire adds another source to that input; gravity goes to input 3 and is zero unless
        /// given.
        /// </summary>
        internal static GH_Component Assemble(GH_Document doc, IEnumerable<GH_Component> elements, IEnumerable<GH_Component> loads = null,
            IEnumerable<GH_Component> supports = null, Vector3d? gravity = null)
        {
            var assemble = doc.Place<AssembleModel>().Set(3, gravity ?? Vector3d.Zero);
            foreach (var e in elements) e.Wire(0, assemble, 0);
            foreach (var l in loads ?? new GH_Component[0]) l.Wire(0, assemble, 1);
            foreach (var s in supports ?? new GH_Component[0]) s.Wire(0, assemble, 2);
            return assemble;
        }

        [RhinoFact]
        public void TrussPatchMakesOneTrussOrCablePerSegment()
        {
            var doc = Canvas.NewDocument();
            // The polyline has segments of 1 and 2 m, so the two trusses should get those lengths
            // in that order.
            var truss = Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0, 1, 2, 0), stress: 5e6);
            var cable = Truss(doc, Canvas.Line(0, 0, 0, 0, 0, 3), type: 1);
            // Set(1, ...) replaces the polyline with a half circle, which the component must
            // reject with an error and no output.
            var arc = Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0)).Set(1, new Arc(Plane.WorldXY, 1, Math.PI).ToNurbsCurve());
            doc.Solve();
            Assert.Empty(arc.Out<GH_Elem>(0));
            Assert.Contains("not a polyline", Assert.Single(arc.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            var trusses = ((TrussPatch)truss.One<GH_Elem>(0).Value).Trusses;
            Assert.Equal(new[] { 1.0, 2.0 }, trusses.Select(t => t.lenght));
            Assert.All(trusses, t => Assert.Equal((5e6, 0), (t.initial_stress, t.type)));
            Assert.Equal(1, ((TrussPatch)cable.One<GH_Elem>(0).Value).Trusses.Single().type);
        }

        [RhinoFact]
        public void BeamPatchSplitsThePolylineIntoTwoOrThreeNodeBeams()
        {
            var doc = Canvas.NewDocument();
            // Input 5 is the node count per beam, 2 or 3; the CS_Rect keeps its default size.
            GH_Component Beam(Polyline line, int nodes)
            {
                var beam = doc.Place<Component_Beam>().Set(1, line.ToNurbsCurve()).Set(5, nodes);
                doc.Place<CS_Rect>().Wire(0, beam, 2);
                Material(doc).Wire(0, beam, 3);
                return beam;
            }
            var linear = Beam(Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0), 2);
            // Five points with 3 nodes per beam make two beams, on points 0-1-2 and 2-3-4, so the
            // shared point (2,0,0) opens the second beam.
            var quadratic = Beam(Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 0, 4, 0, 0), 3);
            // Four points give three segments, which cannot be split into 3-node beams, hence the
            // point-count error.
            var wrong = Beam(Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 0), 3);
            var arc = doc.Place<Component_Beam>().Set(1, new Arc(Plane.WorldXY, 1, Math.PI).ToNurbsCurve()).Set(5, 2);
            doc.Place<CS_Rect>().Wire(0, arc, 2);
            Material(doc).Wire(0, arc, 3);
            doc.Solve();
            Assert.Empty(arc.Out<GH_Elem>(0));
            Assert.Contains("not a polyline", Assert.Single(arc.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Equal(new[] { 2, 2 }, ((BeamPatch)linear.One<GH_Elem>(0).Value).elements.Select(b => b.Points.Length));
            var beams = ((BeamPatch)quadratic.One<GH_Elem>(0).Value).elements;
            Assert.Equal(new[] { 3, 3 }, beams.Select(b => b.Points.Length));
            Assert.Equal(new Point3d(2, 0, 0), beams[1].Points[0]);
            Assert.Empty(wrong.Out<GH_Elem>(0));
            Assert.Contains("Incorrect number of points", Assert.Single(wrong.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
        }

        [RhinoFact]
        public void MembranePatchCarriesMeshStressPressureAndDirector()
        {
            var doc = Canvas.NewDocument();
            // Canvas.Grid(2, 1) has 4 faces, and the patch must keep all of them.
            var membrane = Membrane(doc, Canvas.Grid(2, 1), s1: 3e3, s2: 2e3, pressure: 50, wrinkle: true, director: Vector3d.YAxis);
            doc.Solve();
            var patch = (MembranePatch)membrane.One<GH_Elem>(0).Value;
            Assert.Equal(4, patch.mesh.Faces.Count);
            Assert.Equal((3e3, 2e3, 50.0, true, Vector3d.YAxis), (patch.initial_stress[0], patch.initial_stress[1], patch.pressure, patch.wrinkle_active, patch.director));
        }

        [RhinoFact]
        public void AssembleModelMergesSharedNodesAndAttachesLoadsAndSupports()
        {
            // The document path gives the model its name: the file name without folder or
            // extension.
            var doc = Canvas.NewDocument("/projects/Canopy.gh");
            var membrane = Membrane(doc, Canvas.Grid(2, 2));
            var edgeCable = Truss(doc, Canvas.Line(2, 0, 0, 2, 1, 0, 2, 2, 0), type: 1);
            var mast = Truss(doc, Canvas.Line(2, 2, 0, 2, 2, -1));
            // The load at (1.01,1,0) and the support at (2,2,-1.02) lie off the nodes and must
            // snap to (1,1,0) and to the mast foot (2,2,-1). The support at (5,5,5) is near no
            // node and stays unmatched with Index -1.
            var assemble = Assemble(doc, new[] { membrane, edgeCable, mast },
                new[] { Load(doc, new Point3d(1.01, 1, 0), new Vector3d(0, 0, -5)) },
                new[] { Supp(doc, new Point3d(2, 2, -1.02)), Supp(doc, new Point3d(5, 5, 5)) });
            doc.Solve();
            Model model = assemble.One<GH_Model>(0).Value;
            Assert.Equal("Canopy", model.Name);
            // the membrane's material and the one the cable and the mast share
            Assert.Equal(new[] { "mat1000000", "mat1000000000" }, model.materials.Keys.Order());
            // 9 mesh vertices, on which the cable lies; the mast adds its foot
            Assert.Equal(10, model.nodes.Count);
            // 4 membrane faces, 2 cable segments and 1 mast segment.
            Assert.Equal(4 + 2 + 1, model.elements.Count);
            Assert.Equal(new Point3d(1, 1, 0), model.nodes[model.pointloads.Single().node.Index].Point);
            Assert.Equal(new Point3d(2, 2, -1), model.nodes[model.supports[0].Index].Point);
            Assert.Equal(-1, model.supports[1].Index);
        }

        [RhinoFact]
        public void ExtractMeshesListsEachPatchMeshWithItsId()
        {
            var doc = Canvas.NewDocument();
            var a = Membrane(doc, Canvas.Grid(2, 1));
            var b = Membrane(doc, Canvas.Grid(1, 1, z: 1));
            var extract = doc.Place<ExtractMeshes>();
            Assemble(doc, new[] { a, b }).Wire(0, extract, 0);
            doc.Solve();
            // The ids taken from each patch's output goo must come out in wiring order. The meshes
            // of output 0 must follow the same order: 4 faces, then 1.
            var ids = new[] { a, b }.Select(p => p.One<GH_Elem>(0).Value.UniqueId.ToString());
            Assert.Equal(ids, extract.Out<string>(1));
            Assert.Equal(new[] { 4, 1 }, extract.Out<Mesh>(0).Select(m => m.Faces.Count));
        }

        /// <summary>Runs a job that stands behind the trial check: the full job before the trial date, the message after it.</summary>
        internal static void BehindTrial(GH_Component component, Action fullJob)
        {
            // Once the trial is over, exactly one message, error or warning, must mention trial
            // mode; Single throws on zero or several.
            if (Canvas.TrialOver) Assert.Contains("trial mode", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning)).Single());
            else fullJob();
        }

        [RhinoFact]
        public void AddElementsAddsLinearPatchesOntoTheModelNodes()
        {
            var doc = Canvas.NewDocument();
            var add = doc.Place<AddElements>();
            Assemble(doc, new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0)) }).Wire(0, add, 0);
            // The added truss starts on the model's node (1,0,0), so there are 2 + 2 = 4 nodes
            // rather than 5 and 1 + 2 = 3 elements; each truss component makes one linear patch.
            Truss(doc, Canvas.Line(1, 0, 0, 1, 1, 0, 1, 2, 0)).Wire(0, add, 1);
            doc.Solve();
            BehindTrial(add, () =>
            {
                Model model = add.One<GH_Model>(0).Value;
                Assert.Equal((3, 4, 2), (model.elements.Count, model.nodes.Count, model.linearPatches.Count));
            });
        }

        [RhinoFact]
        public void ModifyPressureSetsEveryFaceOfThePatchAndIgnoresAnUnknownId()
        {
            var doc = Canvas.NewDocument();
            var membrane = Membrane(doc, Canvas.Grid(2, 1));
            var model = Assemble(doc, new[] { membrane });
            // Input 1, the patch id, is left empty here because the id exists only after the
            // membrane has been solved; it is set after doc.Solve and the component is expired to
            // recompute.
            var modify = doc.Place<ModifyPressureOnMesh>().Set(2, 120.0).Set(3, true);
            // A random id matches no patch, so the component must pass on the very same model goo
            // it received.
            var unknown = doc.Place<ModifyPressureOnMesh>().Set(1, Guid.NewGuid().ToString()).Set(2, 120.0);
            model.Wire(0, modify, 0);
            model.Wire(0, unknown, 0);
            doc.Solve();
            modify.Set(1, membrane.One<GH_Elem>(0).Value.UniqueId.ToString()).ExpireSolution(true);
            BehindTrial(modify, () =>
            {
                var membranes = modify.One<GH_Model>(0).Value.elements.Values.OfType<Membrane>().ToList();
                Assert.Equal(4, membranes.Count);
                Assert.All(membranes, m => Assert.Equal((120.0, true), (m.pressure, m.wrinkle_active)));
                Assert.Same(model.One<GH_Model>(0), unknown.One<GH_Model>(0));
            });
        }

        [RhinoFact]
        public void ModifyPressuresSetsEachFaceFromItsBranch()
        {
            var doc = Canvas.NewDocument();
            var membrane = Membrane(doc, Canvas.Grid(2, 1));
            var model = Assemble(doc, new[] { membrane });
            var modify = doc.Place<ModifyPressuresOnMesh>();
            model.Wire(0, modify, 0);
            doc.Solve();
            // Four pressures, one per face, are matched to the patch's elementsIds in order.
            modify.Set(1, membrane.One<GH_Elem>(0).Value.UniqueId.ToString()).Set(2, 10.0, 20.0, 30.0, 40.0).ExpireSolution(true);
            BehindTrial(modify, () =>
            {
                Model m = modify.One<GH_Model>(0).Value;
                var patch = m.membranePatches.Values.Single();
                Assert.Equal(new[] { 10.0, 20.0, 30.0, 40.0 }, patch.elementsIds.Select(id => ((Membrane)m.elements[id]).pressure));
            });
        }

        [RhinoFact]
        public void ReplaceSupportsSwapsThemAndMatchesTheModelNodes()
        {
            var doc = Canvas.NewDocument();
            var model = Assemble(doc, new[] { Truss(doc, Canvas.Line(0, 0, 0, 1, 0, 0, 2, 0, 0)) }, supports: new[] { Supp(doc, new Point3d(0, 0, 0)) });
            var replace = doc.Place<ReplaceSupports>();
            model.Wire(0, replace, 0);
            // The replacement supports lie at x = 2 (0.01 off the line) and at x = 1. They replace
            // the support at the origin and keep their wiring order, so they must match node
            // indexes 2 and then 1.
            Supp(doc, new Point3d(2, 0, 0.01)).Wire(0, replace, 1);
            Supp(doc, new Point3d(1, 0, 0)).Wire(0, replace, 1);
            doc.Solve();
            BehindTrial(replace, () =>
            {
                Model m = replace.One<GH_Model>(0).Value;
                Assert.Equal(new[] { 2, 1 }, m.supports.Select(s => s.Index));
            });
        }

        [RhinoFact]
        public void FiberOrientationCarriesTheStartDirectionAcrossAFlatMesh()
        {
            // Grid(2, 1, triangles: true) has 8 triangles. Face 3 is rewound A, C, B so that its
            // normal flips, and the carried direction must still be the same in-plane vector on
            // it.
            var mesh = Canvas.Grid(2, 1, triangles: true);
            var f = mesh.Faces[3];
            mesh.Faces.SetFace(3, f.A, f.C, f.B);
            var doc = Canvas.NewDocument();
            var fiber = doc.Place<FiberOrientation>().Set(0, mesh).Set(1, Math.PI / 6);
            doc.Solve();
            var directions = fiber.Out<Vector3d>(0);
            Assert.Equal(8, directions.Count);
            // A start angle of pi/6 from the x axis gives (cos 30°, sin 30°, 0) = (0.866, 0.5, 0),
            // which must stay unchanged on every face of the flat mesh.
            var start = new Vector3d(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6), 0);
            Assert.All(directions, d => Assert.True((d - start).Length < 1e-9, d.ToString()));
            // quads: each shares its four edges, and the direction reaches every one
            var quads = doc.Place<FiberOrientation>().Set(0, Canvas.Grid(3, 1)).Set(1, Math.PI / 6);
            doc.Solve();
            // Grid(3, 1) has 9 quads, each with one direction.
            Assert.Equal(9, quads.Out<Vector3d>(0).Count);
            Assert.All(quads.Out<Vector3d>(0), d => Assert.True((d - start).Length < 1e-9, d.ToString()));
        }
    }
}
