/*
 * Represents a beam finite element whose shape comes from a short run of discretisation points.
 * Its results are nodal displacements and rotations plus one section vector per segment. RefPlane
 * builds the local section frame from the first segment and z_orientation, and Plane rotates that
 * frame by an interpolated node rotation to place a cross-section along the beam. GetValue and
 * GetViewValues turn stored vectors into display scalars: nodal results go through
 * InterpolationNode, section results through linearInterpolate, and GetDirection picks a component
 * or the magnitude. Nodes must be assigned before RefPlane, Plane or GetValue are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BATS.Interfaces;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using static BATS.MathUtils;
using static BATS.Utils;

namespace BATS.Elements
{
    [Serializable]
    public class Beam : Element
    {
        /// <summary>
        /// Beam discretization points
        /// </summary>
        public override Point3d[] Points { get; set; } = new Point3d[3];
        /// <summary>
        /// Cross Sectional Area
        /// </summary>
        public double S0;
        public Vector3d[] Rotations = new Vector3d[3];
        /// <summary>
        /// Guide for the section frame; RefPlane crosses it with the beam axis, so if it is
        /// parallel to the first segment the frame's X axis becomes zero.
        /// </summary>
        public Vector3d z_orientation = Vector3d.ZAxis;
        public double l0;
        public double Lenght = 0;
        public double Stress = 0;
        /// <summary>
        /// Normal, Moment, Strain and Curvature hold one vector per segment (two for a three-point
        /// beam), and linearInterpolate reads them.
        /// </summary>
        public Vector3d[] Normal;
        public Vector3d[] Moment;
        public Vector3d[] Strain;
        public Vector3d[] Curvature;
        public override Element DeepClone()
        {
            // Goes through the constructor so the result arrays are sized from the point count,
            // then replaces them below with element-wise copies so the clone shares none of the
            // result arrays with this beam.
            var copy = new Beam(Identifier, Points, Material.DeepClone(), CrossSection.DeepClone(), new Vector3d(z_orientation))
            {
                UniqueId = this.UniqueId,
                PatchId = this.PatchId,
            };
            Points = Points.Select(x => new Point3d(x)).ToArray();
            if (Nodes != null) copy.Nodes = Nodes.Select(x => x.DeepClone()).ToArray();
            copy.Rotations = Rotations.Select(x => new Vector3d(x)).ToArray();
            copy.S0 = S0;
            copy.Lenght = Lenght;
            copy.l0 = l0;
            copy.Stress = Stress;
            copy.Normal = Normal.Select(x => new Vector3d(x)).ToArray();
            copy.Moment = Moment.Select(x => new Vector3d(x)).ToArray();
            copy.Strain = Strain.Select(x => new Vector3d(x)).ToArray();
            copy.Curvature = Curvature.Select(x => new Vector3d(x)).ToArray();
            return copy;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// The points array needs at least two points, since the result arrays are sized
        /// Points.Length - 1 and RefPlane reads Points[1].
        /// </summary>
        public Beam(string ID, Point3d[] points, Materials.Material mat, CrosSec.CroSec crosec, Vector3d orientation) : base(ID, mat, crosec)
        {
            this.Points = points;
            this.Rotations = new Vector3d[Points.Length];
            Normal = new Vector3d[Points.Length - 1];
            Moment = new Vector3d[Points.Length - 1];
            Strain = new Vector3d[Points.Length - 1];
            Curvature = new Vector3d[Points.Length - 1];
            this.z_orientation = orientation;

        }


        /// <summary>
        /// ey runs along the first segment, ex is perpendicular to z_orientation and ey, and ez
        /// completes the set. So the plane's X axis is ex, its Y axis lies in the plane of the beam
        /// axis and the orientation, and its normal points along the beam. The origin comes from
        /// Nodes[0], not Points[0].
        /// </summary>
        public Plane RefPlane
        {
            get
            {
                var ey = Points[1] - Points[0];
                var ex = Vector3d.CrossProduct(z_orientation, ey);
                var ez = Vector3d.CrossProduct(ey, ex);
                var plane = new Plane(this.Nodes[0].Point, ex, ez);
                return plane;
            }
        }

        /// <summary>
        /// The reference frame is moved to the world origin so the rotation transform turns only
        /// its axes, then it is placed at the interpolated node point. Two-point beams interpolate
        /// linearly; longer beams use InterpolatedNode.
        /// </summary>
        public Plane Plane(double relPos, double scale = 1)
        {

            var newPlane = new Plane(this.RefPlane);
            newPlane.Origin = Point3d.Origin;


            if (Points.Length == 2)
            {
                var interpNode = InterpolationNode.InterpolatedNodeLinear(relPos, this.Nodes);
                newPlane.Transform(MathUtils.RotationTransform(interpNode.Rotation.ToArray()));
                newPlane.Origin = interpNode.Point;
            }
            else
            {
                var interpNode = InterpolationNode.InterpolatedNode(relPos, this.Nodes);
                newPlane.Transform(MathUtils.RotationTransform(interpNode.Rotation.ToArray()));
                newPlane.Origin = interpNode.Point;
            }
            return newPlane;
        }
        /// <summary>
        /// The caller supplies the rotation, and the position is always interpolated linearly
        /// whatever the point count.
        /// </summary>
        public Plane Plane(double relPos, double[] rotation, double scale = 1)
        {

            var newPlane = new Plane(this.RefPlane);
            newPlane.Origin = Point3d.Origin;

            var interpNode = InterpolationNode.InterpolatedNodeLinear(relPos, this.Nodes);
            newPlane.Transform(RotationTransform(rotation));
            newPlane.Origin = interpNode.Point;

            return newPlane;
        }


        /// <summary>
        /// Samples evenly spaced positions from 0 to 1 inclusive: 5 values give step 0.25 and
        /// positions 0, 0.25, 0.5, 0.75 and 1. Because the position is built by repeated addition,
        /// the last one may differ from 1 by rounding.
        /// </summary>
        public List<double> GetViewValues(int valuesNumber, Direction direction, Result result)
        {
            var values = new List<double>();
            var rel = 0.0;
            var step = 1.0 / (valuesNumber - 1);
            for (int i = 0; i < valuesNumber; i++)
            {
                values.Add(GetValue(direction, result, rel));
                rel += step;
            }
            return values;
        }

        /// <summary>
        /// A two-point beam has one segment value, returned at every position. Otherwise relPos is
        /// mapped from 0..1 to xi in -1..1 (0.25 gives -0.5). The first two segment values are
        /// treated as lying at xi = -1/√3 and +1/√3, the two-point Gauss–Legendre positions.
        /// </summary>
        public double linearInterpolate(double relPos, Vector3d[] vectors, Direction direction)
        {
            if (Points.Length == 2)
                return GetDirection(direction, vectors[0]);

            var xi = 2 * relPos - 1;
            var forces = vectors.Select(v => GetDirection(direction, v)).ToArray();
            return interpolate(xi, -1 / Math.Sqrt(3), 1 / Math.Sqrt(3), forces[0], forces[1]);

        }

        /// <summary>
        /// Any result kind not listed below yields 0.
        /// </summary>
        public double GetValue(Direction direction, Result result, double relPos)
        {
            double value;

            switch (result)
            {
                // Two-point beams interpolate their nodes linearly, as in Plane.
                case Result.Displacement:
                    // For longer beams each node's vector is reduced to a scalar first, and
                    // interpolateValue works on those scalars.
                    value = Points.Length == 2
                        ? GetDirection(direction, InterpolationNode.InterpolatedNodeLinear(relPos, Nodes).Displacement)
                        : InterpolationNode.interpolateValue(relPos, Nodes.Select(n => this.GetDirection(direction, n.Displacement.ToArray())).ToArray());
                    break;
                case Result.Rotation:
                    value = Points.Length == 2
                        ? GetDirection(direction, InterpolationNode.InterpolatedNodeLinear(relPos, Nodes).Rotation)
                        : InterpolationNode.interpolateValue(relPos, Nodes.Select(n => this.GetDirection(direction, n.Rotation.ToArray())).ToArray());
                    break;
                case Result.Normal:
                    value = linearInterpolate(relPos, Normal, direction);
                    break;
                case Result.Moment:
                    value = linearInterpolate(relPos, Moment, direction);
                    break;
                case Result.Strain:
                    value = linearInterpolate(relPos, Strain, direction);
                    break;
                case Result.Curvature:
                    value = linearInterpolate(relPos, Curvature, direction);
                    break;

                default:
                    value = 0;
                    break;
            }

            return value;
        }


        /// <summary>
        /// Direction.All gives the Euclidean length ({3,4,0} gives 5), X, Y and Z give one
        /// component, and anything else gives 0. This overload serves node results; the Vector3d
        /// one serves section vectors.
        /// </summary>
        private double GetDirection(Direction direction, double[] array)
        {
            double val;
            switch (direction)
            {
                case Direction.All:
                    val = Math.Sqrt(dot(array, array));
                    break;
                case Direction.X:
                    val = array[0];
                    break;
                case Direction.Y:
                    val = array[1];
                    break;
                case Direction.Z:
                    val = array[2];
                    break;
                default:
                    val = 0;
                    break;
            }
            return val;
        }
        private double GetDirection(Direction direction, Vector3d array)
        {
            double val;
            switch (direction)
            {
                case Direction.All:
                    val = array.Length;
                    break;
                case Direction.X:
                    val = array[0];
                    break;
                case Direction.Y:
                    val = array[1];
                    break;
                case Direction.Z:
                    val = array[2];
                    break;
                default:
                    val = 0;
                    break;
            }
            return val;
        }





    }
}
