// Stand-in for the RhinoCommon members that Rhino3dm (the NuGet build of Rhino.Geometry) lacks:
// mesh healing, face-orientation unifying, pipe meshes and curve division as extension members on
// the Rhino3dm types, and a plain renderer in place of Rhino's display pipeline.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry
{
    public enum MeshPipeCapStyle { None, Flat, Box, Dome, Round }

    public static class RhinoCommonExtensions
    {
        extension(Mesh mesh)
        {
            /// <summary>
            /// Moves naked-edge vertices that lie within <paramref name="distance"/> of an earlier
            /// naked vertex onto it, so that CombineIdentical welds the edges of neighbouring parts.
            /// </summary>
            public bool HealNakedEdges(double distance)
            {
                bool[] naked = mesh.GetNakedEdgePointStatus();
                if (naked == null) return false;
                var anchors = new List<Point3f>();
                bool moved = false;
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    if (!naked[i]) continue;
                    Point3f v = mesh.Vertices[i];
                    int near = anchors.FindIndex(a => a.DistanceTo(v) <= distance);
                    if (near < 0) { anchors.Add(v); continue; }
                    if (anchors[near] == v) continue;
                    mesh.Vertices.SetVertex(i, anchors[near]);
                    moved = true;
                }
                return moved;
            }

            /// <summary>Flips faces so that faces sharing an edge run it in opposite directions; returns how many were flipped.</summary>
            public int UnifyNormals()
            {
                int count = mesh.Faces.Count;
                int[][] loops = Enumerable.Range(0, count).Select(i => FaceLoop(mesh.Faces[i])).ToArray();
                var edgeFaces = new Dictionary<(int, int), List<int>>();
                for (int f = 0; f < count; f++)
                    for (int k = 0; k < loops[f].Length; k++)
                    {
                        int a = loops[f][k], b = loops[f][(k + 1) % loops[f].Length];
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        if (!edgeFaces.TryGetValue(key, out var list)) edgeFaces[key] = list = new List<int>();
                        list.Add(f);
                    }
                bool Runs(int f, int a, int b) => Enumerable.Range(0, loops[f].Length).Any(k => loops[f][k] == a && loops[f][(k + 1) % loops[f].Length] == b);
                var seen = new bool[count];
                int flipped = 0;
                for (int seed = 0; seed < count; seed++)
                {
                    if (seen[seed]) continue;
                    seen[seed] = true;
                    var queue = new Queue<int>(new[] { seed });
                    while (queue.Count > 0)
                    {
                        int f = queue.Dequeue();
                        for (int k = 0; k < loops[f].Length; k++)
                        {
                            int a = loops[f][k], b = loops[f][(k + 1) % loops[f].Length];
                            foreach (int g in edgeFaces[(Math.Min(a, b), Math.Max(a, b))])
                            {
                                if (seen[g]) continue;
                                seen[g] = true;
                                if (Runs(g, a, b)) { Array.Reverse(loops[g]); flipped++; }
                                queue.Enqueue(g);
                            }
                        }
                    }
                }
                for (int f = 0; f < count; f++)
                {
                    int[] l = loops[f];
                    if (l.Length == 3) mesh.Faces.SetFace(f, l[0], l[1], l[2]);
                    else mesh.Faces.SetFace(f, l[0], l[1], l[2], l[3]);
                }
                if (flipped > 0 || mesh.FaceNormals.Count != count) mesh.FaceNormals.ComputeFaceNormals();
                if (flipped > 0 && mesh.Normals.Count > 0) mesh.Normals.ComputeNormals();
                return flipped;
            }

            /// <summary>
            /// A pipe of <paramref name="radius"/> around the curve's polyline (or points sampled
            /// on it): a ring of <paramref name="segments"/> vertices at each point, quads between
            /// rings and, unless the cap style is None, flat caps fanned around the end points.
            /// </summary>
            public static Mesh CreateFromCurvePipe(Curve curve, double radius, int segments, int accuracy, MeshPipeCapStyle capType, bool faceted, IEnumerable<Interval> intervals)
            {
                List<Point3d> points;
                if (curve.TryGetPolyline(out Polyline polyline)) points = polyline.ToList();
                else
                {
                    int samples = 8 * Math.Max(1, accuracy);
                    points = Enumerable.Range(0, samples + 1).Select(i => curve.PointAt(curve.Domain.ParameterAt(i / (double)samples))).ToList();
                }
                var pipe = new Mesh();
                Vector3d u = Vector3d.Unset;
                for (int i = 0; i < points.Count; i++)
                {
                    Vector3d t = points[Math.Min(i + 1, points.Count - 1)] - points[Math.Max(i - 1, 0)];
                    t.Unitize();
                    if (!u.IsValid) { u = t.IsParallelTo(Vector3d.ZAxis) != 0 ? Vector3d.XAxis : Vector3d.ZAxis; }
                    u -= (u * t) * t;
                    u.Unitize();
                    Vector3d v = Vector3d.CrossProduct(t, u);
                    for (int k = 0; k < segments; k++)
                    {
                        double angle = 2 * Math.PI * k / segments;
                        pipe.Vertices.Add(points[i] + radius * (Math.Cos(angle) * u + Math.Sin(angle) * v));
                    }
                    if (i > 0)
                        for (int k = 0; k < segments; k++)
                        {
                            int a = (i - 1) * segments + k, b = (i - 1) * segments + (k + 1) % segments;
                            pipe.Faces.AddFace(a, b, b + segments, a + segments);
                        }
                }
                if (capType != MeshPipeCapStyle.None)
                    foreach (int end in new[] { 0, points.Count - 1 })
                    {
                        int centre = pipe.Vertices.Add(points[end]);
                        for (int k = 0; k < segments; k++)
                        {
                            int a = end * segments + k, b = end * segments + (k + 1) % segments;
                            if (end == 0) pipe.Faces.AddFace(centre, b, a); else pipe.Faces.AddFace(centre, a, b);
                        }
                    }
                pipe.Normals.ComputeNormals();
                return pipe;
            }
        }

        static int[] FaceLoop(MeshFace face) => face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };

        extension(Curve curve)
        {
            /// <summary>
            /// Parameters that divide the curve into <paramref name="segmentCount"/> pieces of equal
            /// length: the start counts once on a closed curve; on an open one the ends are given
            /// when <paramref name="includeEnds"/> is set.
            /// </summary>
            public double[] DivideByCount(int segmentCount, bool includeEnds)
            {
                if (segmentCount < 1) return null;
                int samples = 256 * segmentCount;
                double[] t = Enumerable.Range(0, samples + 1).Select(i => curve.Domain.ParameterAt(i / (double)samples)).ToArray();
                double[] length = new double[samples + 1];
                for (int i = 1; i <= samples; i++) length[i] = length[i - 1] + curve.PointAt(t[i]).DistanceTo(curve.PointAt(t[i - 1]));
                bool closed = curve.IsClosed;
                int first = closed || includeEnds ? 0 : 1, last = closed ? segmentCount - 1 : (includeEnds ? segmentCount : segmentCount - 1);
                var result = new List<double>();
                int j = 0;
                for (int k = first; k <= last; k++)
                {
                    double target = length[samples] * k / segmentCount;
                    while (j < samples - 1 && length[j + 1] < target) j++;
                    double span = length[j + 1] - length[j];
                    result.Add(span > 0 ? t[j] + (t[j + 1] - t[j]) * (target - length[j]) / span : t[j]);
                }
                return result.ToArray();
            }
        }
    }
}

namespace Rhino.Display
{
    /// <summary>Stand-in for Rhino's 3D text: what to write, where, and how high.</summary>
    public class Text3d
    {
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; set; }
        public Plane TextPlane { get; set; }
        public double Height { get; set; }
    }

    /// <summary>Stand-in for Rhino's display pipeline: a plain renderer that keeps what it was asked to draw.</summary>
    public class DisplayPipeline
    {
        public List<(string Call, object Geometry, Color Color, int Thickness)> Drawn { get; } = new List<(string, object, Color, int)>();

        public void DrawLine(Line line, Color color, int thickness) => Drawn.Add((nameof(DrawLine), line, color, thickness));
        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) => Drawn.Add((nameof(DrawLines), lines.ToList(), color, thickness));
        public void DrawArrows(IEnumerable<Line> lines, Color color) => Drawn.Add((nameof(DrawArrows), lines.ToList(), color, 1));
        public void Draw3dText(Text3d text, Color color) => Drawn.Add((nameof(Draw3dText), text, color, 1));
        public void DrawMeshFalseColors(Mesh mesh) => Drawn.Add((nameof(DrawMeshFalseColors), mesh, Color.Empty, 1));
        public void DrawMeshWires(Mesh mesh, Color color) => Drawn.Add((nameof(DrawMeshWires), mesh, color, 1));
    }
}
