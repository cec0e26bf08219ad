// The example definition: what a user builds on the canvas, placed, wired and solved here by
// the stand-in host (stubs/), and its outputs printed.
using System;
using System.Linq;
using BATS;
using BATS.Components;
using BATS.Components.PreProcess;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;

var doc = new GH_Document { FilePath = "Canopy.gh" };
Instances.ActiveCanvas = new GH_Canvas { Document = doc };

T Place<T>() where T : GH_Component, new() { var c = new T(); doc.AddObject(c, false); return c; }
void Wire(GH_Component from, int output, GH_Component to, int input) => to.Params.Input[input].AddSource(from.Params.Output[output]);

// Cross sections and materials
var cableSection = Place<CS_Circ>();
cableSection.Params.Input[0].SetPersistentData(0.012);
var fabricSection = Place<CS_Plane>();
fabricSection.Params.Input[0].SetPersistentData(0.001);
var steel = Place<Mat_Isotropic>();
steel.Params.Input[0].SetPersistentData("Steel");
steel.Params.Input[2].SetPersistentData(1.6e11);
steel.Params.Input[5].SetPersistentData(7850.0);
var fabric = Place<Mat_Isotropic>();
fabric.Params.Input[0].SetPersistentData("PVC fabric");
fabric.Params.Input[2].SetPersistentData(6e8);
fabric.Params.Input[4].SetPersistentData(0.3);
fabric.Params.Input[5].SetPersistentData(1000.0);

// A 4 m square membrane of 4 x 4 quads with a cable along one edge
var mesh = new Mesh();
for (int j = 0; j <= 4; j++)
    for (int i = 0; i <= 4; i++) mesh.Vertices.Add(i, j, 0);
for (int j = 0; j < 4; j++)
    for (int i = 0; i < 4; i++) mesh.Faces.AddFace(j * 5 + i, j * 5 + i + 1, j * 5 + i + 6, j * 5 + i + 5);

var membrane = Place<Component_NFDMesh>();
membrane.Params.Input[0].SetPersistentData(mesh);
membrane.Params.Input[1].SetPersistentData(2e6);
membrane.Params.Input[2].SetPersistentData(2e6);
Wire(fabricSection, 0, membrane, 5);
Wire(fabric, 0, membrane, 6);

var cable = Place<Component_Truss>();
cable.Params.Input[0].SetPersistentData("edge cable");
cable.Params.Input[1].SetPersistentData(new Polyline(Enumerable.Range(0, 5).Select(i => new Point3d(i, 4, 0))).ToNurbsCurve());
cable.Params.Input[2].SetPersistentData(5e7);
cable.Params.Input[5].SetPersistentData(1);
Wire(cableSection, 0, cable, 3);
Wire(steel, 0, cable, 4);

// Pinned corners and a point load in the middle
var assemble = Place<AssembleModel>();
foreach (var corner in new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(0, 4, 0), new Point3d(4, 4, 0) })
{
    var support = Place<Support>();
    support.Params.Input[0].SetPersistentData(corner);
    Wire(support, 0, assemble, 2);
}
var load = Place<PointLoad>();
load.Params.Input[0].SetPersistentData(new Point3d(2, 2, 0));
load.Params.Input[1].SetPersistentData(new Vector3d(0, 0, -200));
Wire(load, 0, assemble, 1);
Wire(membrane, 0, assemble, 0);
Wire(cable, 0, assemble, 0);

doc.NewSolution(true);

foreach (var obj in doc.Objects)
    foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
        foreach (var message in obj.RuntimeMessages(level)) Console.WriteLine($"{obj.Name}: {level}: {message}");

var model = (GH_Model)assemble.Params.Output[0].VolatileData.Branch(0)[0];
Console.WriteLine($"Assemble Model ({model.Value.Name}): {model}");
