/*
 * Turns per-element result values of linear patches into vertex-colored Rhino meshes. The two
 * PatchValues methods reduce each patch to one value per node, taken from element end and midpoint
 * values. ColoredMeshFromPatch normalises those values against a caller-given interval and places
 * copies of the cross-section outline along each element through plane-to-plane transforms. It
 * colors each copy with colorInterpolation over the shared standardColors ramp, then stitches the
 * copies into side quads with an end cap at each end. The eps tolerance and the color list are
 * static state shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BATS.CrosSec;
using BATS.Elements;
using Rhino.Display;
using Rhino.Geometry;
using System.Linq;

namespace BATS
{
    public static class DisplayUtils
    {
        /// <summary>
        /// Widens each color segment in colorInterpolation on both sides, so a normalised value
        /// slightly below 0 or above 1 from rounding still finds a segment.
        /// </summary>
        public const double eps = 0.001;

        /// <summary>
        /// Ordered color ramp: normalised value 0 (the interval maximum) gets the first entry and 1
        /// (the minimum) gets the last. colorInterpolation splits [0,1] into Count - 1 equal
        /// segments, so with these 11 entries each segment spans 0.1.
        /// </summary>
        public static readonly List<Color> standardColors = new List<Color>()
        {

            // https://colorbrewer2.org - spectral, 11 data classes
             Color.FromArgb(165,  0,  38),
             Color.FromArgb(215, 48, 39),
             Color.FromArgb(244, 109, 67),
             Color.FromArgb(253, 174, 97),
             Color.FromArgb(254, 224, 144),
             Color.FromArgb(255, 255, 191),
             Color.FromArgb(224, 243, 248),
             Color.FromArgb(171, 217, 233),
             Color.FromArgb(116, 173, 209),
             Color.FromArgb(69, 117, 180),
             Color.FromArgb(49, 54, 149)
        };

        /// <summary>
        /// Returns the list instance itself, so a caller that edits it changes the ramp for every
        /// later mesh.
        /// </summary>
        public static List<Color> StandardColors => standardColors;

        /// <summary>
        /// Builds a prism from two stations, at beam plane parameters 0 and 1. Every vertex gets
        /// the one color derived from value.
        /// </summary>
        public static Mesh ColoredMeshFromLine(Beam beam, double value, Interval valueInterval, CroSec crossSection)
        {
            var mesh = new Mesh();
            var pts = crossSection.GetShape();

            // Normalises so the interval maximum maps to 0 and the minimum to 1; for [10,30] and
            // value 25, linVal = 1 - 15/20 = 0.25. If the interval has zero length the result is
            // NaN, and colorInterpolation returns its fallback color.
            var linVal = 1 - (value - valueInterval.Min) / (valueInterval.Length);

            var positions = new List<Point3d[]>();
            var n = crossSection.ShapePoints().Length;

            // faces to beam
            // -------------

            // transformations
            for (int i = 0; i < 2; i++)
            {
                var plane = beam.Plane(i, 1);

                var xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                var pos = crossSection.ShapePoints();
                // Point3d is a struct, but indexing an array yields the element itself, so
                // Transform changes the stored point in place.
                for (int j = 0; j < pos.Length; j++) pos[j].Transform(xform);
                positions.Add(pos);
            }

            for (int i = 0; i < 2; i++)
            {
                var color = colorInterpolation(standardColors, linVal);
                foreach (var p in positions[i])
                {
                    mesh.Vertices.Add(p);
                    mesh.VertexColors.Add(color);
                }

                // Each cap face takes the first four points of its station.
                if (i == 0)
                {
                    var face = new MeshFace(0, 1, 2, 3);
                    mesh.Faces.AddFace(face);
                }
                else
                {
                    var faces = new List<MeshFace>();
                    for (int j = 0; j < n - 1; j++)
                    {
                        // Side quads join point j and j+1 of the previous station to the same
                        // points of this one; with n = 4 and i = 1 they are (0,4,5,1), (1,5,6,2)
                        // and (2,6,7,3).
                        faces.Add(new MeshFace(
                            n * (i - 1) + j,
                            n * (i - 0) + j,
                            n * (i - 0) + 1 + j,
                            n * (i - 1) + 1 + j));
                    }
                    // Closing quad that wraps the last shape point back to the first, (3,7,4,0)
                    // for n = 4.
                    faces.Add(new MeshFace(
                        n * (i - 1) + (n - 1),
                        n * (i - 0) + (n - 1),
                        n * (i - 0),
                        n * (i - 1)));
                    mesh.Faces.AddFaces(faces);

                    if (i == 1)
                    {
                        // End cap on the first four points of the second station, which start at
                        // index n * i.
                        var face = new MeshFace(n * i, n * i + 1, n * i + 2, n * i + 3);
                        mesh.Faces.AddFace(face);
                    }
                }
            }

            return mesh;
        }

        /// <summary>
        /// Places one station per value, evenly spaced along the beam, with each station colored
        /// from its own value.
        /// </summary>
        public static Mesh ColoredMeshFromQuadInterp(Beam beam, double[] values, Interval valueInterval, CroSec crossSection, double scale = 1)
        {
            var mesh = new Mesh();
            var pts = crossSection.GetShape();



            // Only a single value meets both conditions (below 3 and odd), giving an empty mesh;
            // an empty array skips both loops and also returns an empty mesh.
            if (values.Length < 3 && values.Length % 2 != 0)  return mesh;


            var linVal = values.Select(x => 1 - (x - valueInterval.Min) / (valueInterval.Length)).ToArray();
            var positions = new List<Point3d[]>();
            var n = crossSection.ShapePoints().Length;

            // faces to beam
            // -------------

            // transformations
            for (int i = 0; i < values.Length; i++)
            {
                // Station parameter from 0 to 1; three values give 0, 0.5 and 1.
                double t01i = (double)i/(values.Length - 1);

                InterpolationNode.InterpolatedNode(t01i, beam.Nodes);

                var plane = beam.Plane(t01i,scale);
                
                var xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                var pos = crossSection.ShapePoints();
                for (int j = 0; j < pos.Length; j++) pos[j].Transform(xform);
                positions.Add(pos);
            }




            for (int i = 0; i < values.Length; i++)
            {
                var color = colorInterpolation(standardColors, linVal[i]);
                foreach (var p in positions[i])
                {
                    mesh.Vertices.Add(p);
                    mesh.VertexColors.Add(color);
                }

                if (i == 0)
                {
                    var face = new MeshFace(0, 1, 2, 3);
                    mesh.Faces.AddFace(face);
                }
                else
                {
                    var faces = new List<MeshFace>();
                    for (int j = 0; j < n - 1; j++)
                    {
                        faces.Add(new MeshFace(
                            n * (i - 1) + j,
                            n * (i - 0) + j,
                            n * (i - 0) + 1 + j,
                            n * (i - 1) + 1 + j));
                    }
                    faces.Add(new MeshFace(
                        n * (i - 1) + (n - 1),
                        n * (i - 0) + (n - 1),
                        n * (i - 0),
                        n * (i - 1)));
                    mesh.Faces.AddFaces(faces);
                    
                    if ( i == values.Length - 1 )
                    {
                        var face = new MeshFace(n * i, n * i + 1, n * i + 2, n * i + 3);
                        mesh.Faces.AddFace(face);
                    }
                
                }
            }

           

            return mesh;
        }
        
        
        /// <summary>
        /// Returns one value per node of the patch, elements + 1 in all, or the two end values for
        /// a single element. Every element must be a Truss or the cast throws, and an empty patch
        /// makes elements[0] out of range.
        /// </summary>
        public static double[] ColoredTrussMeshPatchValues(TrussPatch trussPatch, Direction direction, Result result)
        {
            int nElements = trussPatch.elements.Length;

            if (nElements == 1)
            { 
                var singleElValues = new double[]{
                    ((Truss)trussPatch.elements[0]).GetValue(direction, result, 0),
                    ((Truss)trussPatch.elements[0]).GetValue(direction, result, 1)
                };
                return singleElValues;
            }

            double[] values = new double[trussPatch.elements.Length + 1];

            
            // Each interior node averages the end value of the element before it and the start
            // value of the element after it; for 3 elements this fills values[1] and values[2].
            for (int i = 1; i < trussPatch.elements.Length; i++)
            {
                double right = ((Truss)trussPatch.elements[i-1]).GetValue(direction, result, 1);          
                double left = ((Truss)trussPatch.elements[i-0]).GetValue(direction, result, 0);

                double mean = 0.5 * (right + left);
                
                values[i] = mean;
            }


            var mid = ((Truss)trussPatch.elements[0]).GetValue(direction, result, 0.5);
            // Start value: Utils.interpolate evaluated at 0 through the points (0.5, first
            // element's midpoint value) and (1, values[1]).
            var first = Utils.interpolate(0, 0.5, 1, mid, values[1]);
            values[0] = first;

            var midLast = ((Truss)trussPatch.elements[nElements -1]).GetValue(direction, result, 0.5);
            // End value, mirrored: evaluated at 1 through (0.5, last element's midpoint value) and
            // (0, values[nElements - 1]).
            var last = Utils.interpolate(1, 0.5, 0, midLast, values[nElements - 1]);
            values[nElements] = last;

            return values;
        }
        
        
        /// <summary>
        /// Same node-value scheme as ColoredTrussMeshPatchValues, with each element cast to Beam.
        /// </summary>
        public static double[] ColoredMeshPatchValues(BeamPatch beamPatch, Direction direction, Result result)
        {
            
            int nElements = beamPatch.elements.Length;

            if (nElements == 1)
            { 
                var singleElValues = new double[]{
                    ((Beam)beamPatch.elements[0]).GetValue(direction, result, 0),
                    ((Beam)beamPatch.elements[0]).GetValue(direction, result, 1)
                };
                return singleElValues;
            }

            double[] values = new double[beamPatch.elements.Length + 1];

            
            for (int i = 1; i < beamPatch.elements.Length; i++)
            {
                double right = ((Beam)beamPatch.elements[i-1]).GetValue(direction, result, 1);          
                double left = ((Beam)beamPatch.elements[i-0]).GetValue(direction, result, 0);

                double mean = 0.5 * (right + left);
                
                values[i] = mean;
            }


            var mid = ((Beam)beamPatch.elements[0]).GetValue(direction, result, 0.5);
            var first = Utils.interpolate(0, 0.5, 1, mid, values[1]);
            values[0] = first;

            var midLast = ((Beam)beamPatch.elements[nElements -1]).GetValue(direction, result, 0.5);
            var last = Utils.interpolate(1, 0.5, 0, midLast, values[nElements - 1]);
            values[nElements] = last;

            return values;
        }

        /// <summary>
        /// Expects values laid out as ColoredMeshPatchValues returns them, one per node, so
        /// values[e] and values[e+1] are the two ends of element e. The patch needs at least
        /// values.Length - 1 elements.
        /// </summary>
        public static Mesh ColoredMeshFromPatch(LinearPatch beamPatch, double[] values, CroSec crossSection,
            Interval valueInterval, double scale = 1)
        {
            Mesh mesh = new Mesh();


            var crossSecShape = crossSection.GetShape();

            // Only a single value passes this guard, which returns an empty mesh.
            if (values.Length < 3 && values.Length % 2 != 0) return mesh;

            // Values go from the highest to lowest (T1 -> T0,max -> stress_max) - normalise 

            var linVal = values.Select(x => 1 - (x - valueInterval.Min) / valueInterval.Length).ToArray();


            int crossShapeSize = crossSection.ShapePoints().Length;

            for (int e = 0; e < values.Length - 1; e++)
            {
                var positions = new List<Point3d[]>();
                // Color parameter range for this element, from its start node's normalised value
                // to its end node's.
                var segInterval = new Interval(linVal[e], linVal[e + 1]);

                // Each element gets its own mesh, so vertex indices restart at 0 and the face
                // formulas below hold. The element meshes are merged afterwards.
                var currentMesh = new Mesh();


                // Truss elements use one segment (two stations); any other element uses 5 segments
                // (six stations), so colors and bending are sampled more finely.
                var samples = beamPatch.elements[e] is Truss ? 1 : 5;  
                for (int s = 0; s <= samples; s++)
                {
               
                    var t01i = (double)s / samples;

                    // Linear blend along the element: with linVal 0.2 at the start and 0.6 at the
                    // end, the station at t = 0.4 gets 0.36.
                    var valueSample = segInterval.ParameterAt(t01i);

                    var color = colorInterpolation(standardColors, valueSample);

                    // Beams use their own plane at the station with the given scale, trusses use
                    // GetPlane, and any other element type uses the world XY plane.
                    Plane plane = beamPatch.elements[e] switch
                    {
                        Beam beam => beam.Plane(t01i, scale),
                        Truss truss => truss.GetPlane(t01i),
                        _ => Plane.WorldXY
                    };

                    var xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                    var pos = crossSection.ShapePoints();
                    for (int j = 0; j < pos.Length; j++)
                        pos[j].Transform(xform);
                    positions.Add(pos);
                    foreach (var p in pos)
                    {
                        currentMesh.Vertices.Add(p);
                        currentMesh.VertexColors.Add(color);
                    }

                    if (s == 0)
                    {
                        var face = new MeshFace(0, 1, 2, 3);
                        currentMesh.Faces.AddFace(face);
                    }
                    else
                    {
                        var faces = new List<MeshFace>();
                        for (int j = 0; j < crossShapeSize - 1; j++)
                        {
                            // With crossShapeSize = 4 and s = 1 these are (0,4,5,1), (1,5,6,2) and
                            // (2,6,7,3); the closing quad below adds (3,7,4,0).
                            faces.Add(new MeshFace(
                                crossShapeSize * (s - 1) + j,
                                crossShapeSize * (s - 0) + j,
                                crossShapeSize * (s - 0) + 1 + j,
                                crossShapeSize * (s - 1) + 1 + j));
                        }

                        faces.Add(new MeshFace(
                            crossShapeSize * (s - 1) + (crossShapeSize - 1),
                            crossShapeSize * (s - 0) + (crossShapeSize - 1),
                            crossShapeSize * (s - 0),
                            crossShapeSize * (s - 1)));
                        currentMesh.Faces.AddFaces(faces);

                        // The end cap starts at the last station's first point, crossShapeSize * s.
                        if (s == samples)
                        {
                            var face = new MeshFace(crossShapeSize * s, crossShapeSize * s + 1, crossShapeSize * s + 2, crossShapeSize * s + 3);
                            currentMesh.Faces.AddFace(face);
                        }
                    }
                }

                // Appending copies the element mesh into the result and offsets its vertex indices
                // past those already present.
                mesh.Append(currentMesh);

            }

            return mesh;
        }

        /// <summary>
        /// Maps a value in [0,1] onto the colors list, split into Count - 1 equal segments. For 11
        /// colors and value 0.25, segments [0,0.1] and [0.1,0.2] are skipped and [0.2,0.3] matches,
        /// so the result is blended between colors[2] and colors[3].
        /// </summary>
        public static Color colorInterpolation(List<Color> colors, double value)
        {
            // Fallback returned when no segment matches: values beyond 1 + eps or below -eps, and
            // NaN.
            var returnColor = Color.FromArgb(114, 0, 26);
            var divSize = colors.Count;
            var div = Math.Pow(divSize - 1, -1);
            var v = 0.0;
            var u = div;
            for (int i = 0; i < divSize - 1; i++)
            {

                // Neighbouring segments overlap by 2 * eps, and the loop stops at the first match,
                // so a value on a boundary such as 0.1 uses the lower segment.
                if (value >= v - DisplayUtils.eps && value <= u + DisplayUtils.eps)
                {
                    var colorA = colors[i];
                    var colorB = colors[i + 1];
                    // The casts to int truncate each interpolated channel toward zero.
                    var a = (int)Utils.interpolate(value, v, u, colorA.A, colorB.A);
                    var r = (int)Utils.interpolate(value, v, u, colorA.R, colorB.R);
                    var g = (int)Utils.interpolate(value, v, u, colorA.G, colorB.G);
                    var b = (int)Utils.interpolate(value, v, u, colorA.B, colorB.B);
                    returnColor = Color.FromArgb(a, r, g, b);
                    break;
                }

                v += div;
                u += div;
            }

            return returnColor;

        }

        /// <summary>
        /// Pairs a cross-section point array with one color; the parameterless constructor leaves
        /// the points null and the color as Color.Empty.
        /// </summary>
        public class CroSecPoints
        {
            Point3d[] pos;
            Color color;

            public CroSecPoints()
            {

            }

            public CroSecPoints(Point3d[] points, Color color)
            {
                this.pos = points;
                this.color = color;
            }
        }
    }
}
