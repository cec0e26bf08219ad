using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using BATS.Materials;
using BATS.CrosSec;

namespace BATS.Elements
{
    /// <summary>
    /// Defines a membrane as triangular or quad element with three degrees of freedom per node
    /// </summary>
    [Serializable]
    public class Membrane : Element
    {
        #region fields
        /// <summary>
        /// <para>Stress:</para>
        /// [sigma_x, sigma_y, sigma_xy / tau]
        /// </summary>
        public double[] initial_stress = new double[3];
        /// <summary>
        /// Same component order as initial_stress; ElementFromNodes fills it.
        /// </summary>
        public double[] stress = new double[3];

        /// <summary>
        /// <para>Strain:</para>
        /// [epsilon_xx, epsilon_yy, gamma]
        /// </summary>
        public double[] strain = new double[3];

        /// <summary>
        /// DeepClone copies only the first three entries.
        /// </summary>
        public int[] stripIndexes;

        public int strip_id = -1;

        public int mesh_id;

        /// <summary>
        /// direction of anisotropy of the wrapping patterns, is used to calculate alpha angle.
        /// </summary>
        public Vector3d fiber_direction;

        /// <summary>
        /// <para>principal wrapping direction of the membrane.</para>
        /// it is the angle (in degrees) between the fiber direction and the
        /// major principal stress direction.
        /// <para>fiber angle is calculated by:</para>
        /// <para>ζ = θ0 ± arctan(((σ1 - σ2) φ1) / ((σ1 - σ2)φ2))</para>
        /// <para>tan(ζ) = φ2 / φ1</para>
        /// <para>((σ1 - σ2) φ1) / ((σ1 - σ2)φ2) == φ1 / φ2</para>
        /// </summary>
        public double fiber_angle;

        /// <summary>
        /// This is the only parameter required to modify the compressive stiffness is the uniform pressure that pushes against the membrane.
        /// <para>p = N/m2</para>
        /// </summary>
        public double pressure;

        /// <summary>
        /// False will be in wrinkled state.
        /// </summary>
        public bool wrinkle_active;

        /// <summary>
        /// Principal Stresses:
        /// [sigma_1, sigma_2]
        /// </summary>
        private double[] _principal_stress;
        private double[] _principal_strain;
        private double _area;

        #endregion

        #region constructor

        public Membrane(string ID, Node[] nodes, Material mat, CroSec crosec, double s1, double s2, Vector3d director, int meshid, double pressure = 0, bool wrinkle = false) :
            base(ID, mat, crosec)
        {
            Nodes = nodes;

            // The shear component of the initial stress always starts at zero.
            initial_stress = new double[] { s1, s2, 0 };

            fiber_direction = director;
            mesh_id = meshid;

            this.pressure = pressure;
            this.wrinkle_active = wrinkle;
        }

        public Membrane(string ID, Material mat, CroSec crosec, double s1, double s2, Vector3d director, int meshid, double pressure = 0, bool wrinkle = false) :
            base(ID, mat, crosec)
        {
            initial_stress = new double[] { s1, s2, 0 };
            fiber_direction = director;
            mesh_id = meshid;

            this.pressure = pressure;
            this.wrinkle_active = wrinkle;
        }

        public Membrane(string ID, Node[] nodes, Material mat, CroSec crosec, double[] iStress, Vector3d director, int meshid, double pressure = 0, bool wrinkle = false) :
            base(ID, mat, crosec)
        {
            Nodes = nodes;

            initial_stress = iStress;
            fiber_direction = director;
            mesh_id = meshid;

            this.pressure = pressure;
            this.wrinkle_active = wrinkle;
        }

        #endregion constructor

        #region methods

        public override Element DeepClone()
        {
            Node[] new_nodes = Nodes.Select(x => x.DeepClone()).ToArray();

            // The clone gets a copy of the whole initial stress, shear included.
            var mem = new Membrane(Identifier, new_nodes, Material.DeepClone(), CrossSection.DeepClone(), initial_stress.ToArray(),
            new Vector3d(fiber_direction), mesh_id, pressure, wrinkle_active)
            {
                RefNodes = RefNodes.Select(n => n.DeepClone()).ToArray()
            };

            if (stripIndexes != null)
            {
                int[] new_indexes = new int[3];
                stripIndexes.CopyTo(new_indexes, 0);
                mem.stripIndexes = new_indexes;
            }

            mem.UniqueId = this.UniqueId;
            mem.PatchId = this.PatchId;
            mem.fiber_angle = this.fiber_angle;
            mem.strip_id = this.strip_id;

            double[] stress = new double[3];
            double[] strain = new double[3];

            this.stress.CopyTo(stress, 0);
            this.strain.CopyTo(strain, 0);

            mem.stress = stress;
            mem.strain = strain;

            return mem;
        }

        public void UpdateElement()
        {
            #region stress
            // Mohr's circle: centre a and radius b, giving σ1 = a + b and σ2 = a - b. For example,
            // stress (10, 2, 3) gives a = 6, b = 5, and principal stresses 11 and 1.
            double a = 0.5 * (this.stress[0] + this.stress[1]);
            double b = Math.Sqrt(Math.Pow(0.5 * (this.stress[0] - this.stress[1]), 2) + Math.Pow(this.stress[2], 2));
            double first_p = a + b;
            double second_p = a - b;

            this._principal_stress = new double[]
            {
                first_p,
                second_p
            };
            #endregion

            #region strain

            a = 0.5 * (this.strain[0] + this.strain[1]);
            // strain[2] is the engineering shear gamma, so the radius takes gamma / 2.
            b = Math.Sqrt(Math.Pow(0.5 * (this.strain[0] - this.strain[1]), 2) + Math.Pow(0.5 * this.strain[2], 2));
            first_p = a + b;
            second_p = a - b;

            _principal_strain = new double[]
            {
                first_p,
                second_p
            };

            #endregion

            #region area
            // Only 3- or 4-node elements get an area; any other count keeps the previous value.
            if (this.Nodes.Length == 3)
            {
                Vector3d u = this.Nodes[1].Point - this.Nodes[0].Point;
                Vector3d v = this.Nodes[2].Point - this.Nodes[0].Point;
                Vector3d u_cross_v_Vector3d = Vector3d.CrossProduct(u, v);
                this._area = u_cross_v_Vector3d.Length / 2;
            }
            else if (this.Nodes.Length == 4)
            {
                Vector3d u = this.Nodes[1].Point - this.Nodes[0].Point;
                Vector3d v = this.Nodes[2].Point - this.Nodes[0].Point;
                Vector3d u_cross_v_Vector3d = Vector3d.CrossProduct(u, v);

                // A quad is split along the diagonal from node 1 to node 2 into the triangles
                // 0-1-2 and 3-1-2.
                Vector3d u_last = this.Nodes[1].Point - this.Nodes[3].Point;
                Vector3d v_last = this.Nodes[2].Point - this.Nodes[3].Point;
                Vector3d u_cross_v_Vector3d_last = Vector3d.CrossProduct(u_last, v_last);

                this._area = (u_cross_v_Vector3d.Length + u_cross_v_Vector3d_last.Length) / 2;
            }
            #endregion
        }

        #region properties
        /// <summary>
        /// Gets principle stress of the membrane element
        /// [σ1_, σ2]
        /// </summary>
        public double[] principal_stress { get { return _principal_stress; } }

        public double[] principal_strain { get { return _principal_strain; } }

        /// <summary>
        /// Gets the principal angle computed from the stress components
        /// </summary>
        public double principal_strain_angle
        {
            // Returns NaN or an infinity when stress[0] equals stress[1]; it is computed from
            // stresses, not strains.
            get { return 0.5 * Math.Atan(2 * this.stress[2] / (this.stress[0] - this.stress[1])); }
        }

        /// <summary>
        /// Bisection angle of the planes, not really usable
        /// </summary>
        public double principal_stress_angle
        {
            get
            {
                // Own method
                //Select the first principal stress axis with the max angle
                // With no shear the axes are the element axes: x, or y when stress[1] is larger.
                if (stress[2] == 0) return stress[0] >= stress[1] ? 0 : Math.PI / 2;
                double cotan_2theta = 0.5 * (stress[0] - stress[1] + Math.Sqrt(4 * stress[2] * stress[2] + Math.Pow(stress[0] - stress[1], 2))) / stress[2];
                double hyp = Math.Sqrt(cotan_2theta * cotan_2theta + 1);
                double sine_2theta = cotan_2theta / hyp;
                double cos_2theta = 1 / hyp;
                double angle = Math.Atan2(cos_2theta, sine_2theta);

                return angle;
            }
        }

        /// <summary>
        /// Get the area of the element
        /// </summary>
        public double area
        {
            get { return this._area; }
        }

        /// <summary>
        /// Get a local vector of the element geometry along the x-direction
        /// </summary>
        public Vector3d first_axis
        {
            get
            {
                // The local x axis runs from node 0 to node 1.
                var axis = this.Nodes[1].Point - this.Nodes[0].Point;
                axis.Unitize();
                return axis;
            }
        }

        /// <summary>
        /// Get a local vector of the element geometry along the y-direction
        /// </summary>
        public Vector3d second_axis { get { return Vector3d.CrossProduct(normal, first_axis); } }

        /// <summary>
        /// Get the element normal along the z-direction
        /// </summary>
        public Vector3d normal
        {
            get
            {
                var second_vector = this.Nodes[2].Point - this.Nodes[0].Point;
                // For a quad, only nodes 0, 1 and 2 set the normal.
                var normal = Vector3d.CrossProduct(first_axis, second_vector);
                normal.Unitize();
                return normal;
            }
        }

        /// <summary>
        /// Get the local plane of the element
        /// </summary>
        public Plane plane
        {
            // The plane sits at the world origin, not on the element, so it gives orientation
            // only.
            get { return new Plane(Point3d.Origin, this.first_axis, this.second_axis); }
        }

        /// <summary>
        /// Load principal direction first direction
        /// </summary>
        public Vector3d first_principal_direction
        {
            get
            {
                Vector3d output = new Vector3d(first_axis);
                output.Rotate(this.principal_stress_angle, normal);

                // The vector is scaled by σ1, so principal_stress must first be set by
                // UpdateElement.
                return output * principal_stress[0];
            }
        }

        /// <summary>
        /// Load principal direction second direction
        /// </summary>
        public Vector3d second_principal_direction
        {
            get
            {
                Vector3d output = new Vector3d(second_axis);
                output.Rotate(this.principal_stress_angle, normal);

                return output * principal_stress[1];
            }
        }

        /// <summary>
        /// Get the center point of the element
        /// </summary>
        public Point3d center_point
        {
            get
            {
                // The mean of all nodes: the centroid of a triangle, the centre of a quad.
                double x = this.Nodes.Average(n => n.Point.X);
                double y = this.Nodes.Average(n => n.Point.Y);
                double z = this.Nodes.Average(n => n.Point.Z);

                return new Point3d(x, y, z);
            }
        }

        /// <summary>
        /// Get the thickness of the element
        /// </summary>
        public double thickness
        {
            get
            {
                // Works only when the cross section is a CroSec_Plane; any other type makes the
                // cast throw.
                var crosec = (CroSec_Plane)this.CrossSection;
                return crosec.thickness;
            }
        }

        #endregion

        public void ElementFromNodes()
        {
            // Average of the nodal stresses
            double[] newStress = new double[3];

            foreach (var node in Nodes)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Each node contributes 1/Nodes.Length of its stress, giving the average nodal
                    // stress.
                    newStress[i] += node.NodalStress[i] / Nodes.Length;
                }
            }

            stress = newStress;

            // If any component is NaN, all three are reset to zero, so the principal values stay
            // finite.
            if (stress.Any(d => double.IsNaN(d)))
            {
                for (int i = 0; i < 3; i++)
                {
                    stress[i] = 0.0;
                }
            }

            // Principal values and area are only refreshed here or by a direct UpdateElement call.
            UpdateElement();
        }

        #endregion

    }
}
