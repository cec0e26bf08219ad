// The example definition: what a user builds on the canvas, placed, wired and solved here by
// the stand-in host (stubs/), and its outputs printed. A 4 m square hypar membrane with edge
// cables, three pinned corners and a steel mast under the fourth, form-found, then analysed under
// self-weight and a point load with dynamic relaxation.
using System;
using System.Linq;
using BATS;
using BATS.Components;
using BATS.Components.PreProcess;
using BATS.Components.Solver;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;

// The canvas is pointed at the same document the components are added to, so
// Instances.ActiveCanvas.Document is doc.
var doc = new GH_Document { FilePath = "Canopy.gh" };
Instances.ActiveCanvas = new GH_Canvas { Document = doc };

// Each inputs[i] holds the values for input i and becomes its persistent data on path {0}. A null
// entry leaves that input as its component registered it, for inputs that get a wire instead.
// AddObject gets update false, so nothing is solved before NewSolution at the end.
T Place<T>(params object[][] inputs) where T : GH_Component, new()
{
    var c = new T();
    doc.AddObject(c, false);
    for (int i = 0; i < inputs.Length; i++)
        if (inputs[i] != null) c.Params.Input[i].SetPersistentData(inputs[i]);
    return c;
}
// Lets each input's values be written as In(a, b) in Place's argument list, one array per input.
object[] In(params object[] values) => values;
void Wire(GH_Component from, int output, GH_Component to, int input) => to.Params.Input[input].AddSource(from.Params.Output[output]);
// Reads the first item of branch 0 and unwraps it with ScriptVariable, so an empty output or one
// of another type throws here.
T Out<T>(GH_Component c, int output) => (T)c.Params.Output[output].VolatileData.Branch(0)[0].ScriptVariable();
// The hypar through the four corners: Height(0,0) = 0, Height(4,0) = Height(0,4) = 1.5,
// Height(4,4) = 3 - 3 = 0, and at the centre Height(2,2) = 1.5 - 0.75 = 0.75.
double Height(double x, double y) => 1.5 * (x / 4 + y / 4) - 3 * x * y / 16;
Curve Polyline(params Point3d[] points) => new Polyline(points).ToNurbsCurve();

// Cross sections and materials
var cableSection = Place<CS_Circ>(In(0.012));
var fabricSection = Place<CS_Plane>(In(0.001));
var mastSection = Place<CS_Rect>(In(0.2), In(0.2));
var steel = Place<Mat_Isotropic>(In("Steel"), null, In(2.1e11), In(8.1e10), In(0.3), In(7850.0));
var fabric = Place<Mat_Isotropic>(In("PVC fabric"), null, In(6e8), In(2.3e8), In(0.3), In(1000.0));

// The membrane: 4 x 4 quads on the hypar through the corners
var mesh = new Mesh();
// Vertex (i, j) gets index j*5+i, so the 25 vertices lie row by row on a 1 m grid.
for (int j = 0; j <= 4; j++)
    for (int i = 0; i <= 4; i++) mesh.Vertices.Add(i, j, Height(i, j));
// The face for i = 0, j = 0 joins vertices 0, 1, 6 and 5, going round its cell in one turning
// sense like every other face.
for (int j = 0; j < 4; j++)
    for (int i = 0; i < 4; i++) mesh.Faces.AddFace(j * 5 + i, j * 5 + i + 1, j * 5 + i + 6, j * 5 + i + 5);
var membrane = Place<Component_NFDMesh>(In(mesh), In(2e6), In(2e6));
// Inputs 5 and 6 take the section and material by wire, and inputs 3 and 4 stay as the component
// registered them.
Wire(fabricSection, 0, membrane, 5);
Wire(fabric, 0, membrane, 6);

// Edge cables, the mast (two 2-node beams) and the supports
var assemble = Place<AssembleModel>();
Wire(membrane, 0, assemble, 0);
// The corner pairs walk the boundary once, so each cable starts where the previous one ends.
foreach (var (a, b) in new[] { ((0, 0), (4, 0)), ((4, 0), (4, 4)), ((4, 4), (0, 4)), ((0, 4), (0, 0)) })
{
    // k = 0..4 gives five points 1 m apart, which are the mesh's boundary vertices; for (4,0) to
    // (4,4) they are (4,0), (4,1), ..., (4,4).
    var edge = Enumerable.Range(0, 5).Select(k => (x: a.Item1 + (b.Item1 - a.Item1) * k / 4.0, y: a.Item2 + (b.Item2 - a.Item2) * k / 4.0));
    // Inputs 3 and 4 are null here because the wires below fill them.
    var cable = Place<Component_Truss>(In("edge cable"), In(Polyline(edge.Select(p => new Point3d(p.x, p.y, Height(p.x, p.y))).ToArray())), In(5e7), null, null, In(1));
    Wire(cableSection, 0, cable, 3);
    Wire(steel, 0, cable, 4);
    Wire(cable, 0, assemble, 0);
}
// The middle point splits the mast into two segments, and its top (4, 0, 1.5) is the membrane
// corner, since Height(4,0) = 1.5.
var mast = Place<Component_Beam>(In("mast"), In(Polyline(new Point3d(4, 0, 0), new Point3d(4, 0, 0.75), new Point3d(4, 0, 1.5))), null, null, In(Vector3d.XAxis), In(2));
Wire(mastSection, 0, mast, 2);
Wire(steel, 0, mast, 3);
Wire(mast, 0, assemble, 0);
// Three points are membrane corners, each with z = Height there, and (4,0,0) is the mast base, so
// the fourth corner is held only through the mast.
var supports = Place<Support>(In(new Point3d(0, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 1.5), new Point3d(4, 0, 0)));
Wire(supports, 0, assemble, 2);
// Acts at the membrane centre, (2, 2, 0.75).
var load = Place<PointLoad>(In(new Point3d(2, 2, Height(2, 2))), In(new Vector3d(0, 0, -500)));
Wire(load, 0, assemble, 1);

// Form finding, then the analysis with dynamic relaxation
var formFinding = Place<SolverFormFinding>(null, In(10));
Wire(assemble, 0, formFinding, 0);
var settings = Place<DRSolverSettings>(In(20000), In(1e-3));
var analysis = Place<SolverAnalysis>();
Wire(formFinding, 0, analysis, 0);
Wire(settings, 0, analysis, 1);

// true expires every object, so all are solved, each after the objects it reads from.
doc.NewSolution(true);

// Warnings and errors are printed first, because a component that failed leaves its outputs empty
// and Out below would then throw.
foreach (var obj in doc.Objects)
    foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
        foreach (var message in obj.RuntimeMessages(level)) Console.WriteLine($"{obj.Name}: {level}: {message}");

Model assembled = Out<Model>(assemble, 0), found = Out<Model>(formFinding, 0), solved = Out<Model>(analysis, 0);
Console.WriteLine($"Assemble Model ({assembled.Name}): {new GH_Model(assembled)}");
// Takes the first node within 0.3 m of the vertical line through (2, 2). On the 1 m grid the
// nearest other vertices are 1 m from that line, so this picks the centre vertex, and First throws
// if no node is that close.
Console.WriteLine($"Form finding: centre of the membrane at z = {found.nodes.First(n => n.Point.DistanceTo(new Point3d(2, 2, n.Point.Z)) < 0.3).Point.Z:F3} m");
Console.WriteLine($"Solve Analysis: {Out<int>(analysis, 1)} iterations, residual {Out<double>(analysis, 2):E2} N, {Out<double>(analysis, 3):F1} ms");
Console.WriteLine($"Largest displacement: {solved.nodes.Max(n => n.Displacement.Length) * 1000:F1} mm");
var membranes = solved.elements.Values.OfType<BATS.Elements.Membrane>().ToList();
// The range runs from the smallest principal_stress[1] to the largest principal_stress[0]; both
// are divided by 1e6 to match the MPa label.
Console.WriteLine($"Membrane principal stresses: {membranes.Min(m => m.principal_stress[1]) / 1e6:F2} to {membranes.Max(m => m.principal_stress[0]) / 1e6:F2} MPa");
Console.WriteLine($"Cable forces: {solved.elements.Values.OfType<BATS.Elements.Truss>().Min(t => t.normal_force) / 1e3:F2} to {solved.elements.Values.OfType<BATS.Elements.Truss>().Max(t => t.normal_force) / 1e3:F2} kN");
// Single throws unless exactly one support lies within 1e-6 of the mast base, and Aggregate joins
// the moment components with commas.
Console.WriteLine($"Mast base moment: {solved.supports.Single(s => s.Point.DistanceTo(new Point3d(4, 0, 0)) < 1e-6).moment_reactions.Select(m => m.ToString("F0")).Aggregate((a, b) => a + ", " + b)} Nm");
foreach (var s in solved.supports)
    Console.WriteLine($"Reaction at ({s.Point.X:F1}, {s.Point.Y:F1}, {s.Point.Z:F1}): ({s.force_reactions[0] / 1e3:F2}, {s.force_reactions[1] / 1e3:F2}, {s.force_reactions[2] / 1e3:F2}) kN");
