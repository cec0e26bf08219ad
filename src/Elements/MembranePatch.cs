using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;
using BATS.Materials;
using BATS.CrosSec;

namespace BATS.Elements
{
    /// <summary>
    /// Defines a Membrane patch consisting of multiple Membranes, used for the stripping-type definition of the membrane geometry.
    /// An orthogonal mesh is constructed out of the strip lines, and further used for the analysis. 
    /// </summary>
    [Serializable]
    public class MembranePatch : Element
    {
        #region fields
        /// <summary>
        /// Stress:
        /// [σ11, σ22]
        /// </summary>
        public double[] initial_stress = new double[2];

        /// <summary>
        /// Triangle mesh representation of the strips so Rhino-methods, such as plane height can be used in calculation.
        /// </summary>
        public Mesh mesh;

        /// <summary>
        /// List of membrane strips contained in the patch
        /// </summary>
        public List<MembraneStrip> strips = new List<MembraneStrip>();

        /// <summary>
        /// Direction of anisotropy of the wrapping patterns, is used to calculate alpha angle.
        /// </summary>
        public Vector3d director;

        /// <summary>
        /// The pressure necessary in the case of an inlet boundary
        /// </summary>
        public double pressure;

        /// <summary>
        /// When the wrinkles are active
        /// </summary>
        public bool wrinkle_active;

        /// <summary>
        /// List of the Guids of the membranes contained in this patch
        /// </summary>
        public List<Guid> elementsIds = new List<Guid>();
        #endregion

        #region constructor

        #region membrane patch
        /// <summary>
        /// In this case the director gets into the object in a later stage
        /// </summary>
        public MembranePatch(string ID, Material mat, CroSec crosec, Mesh mesh,
            double s1, double s2, double pressure = 0, bool wrinkle = false) : base(ID, mat, crosec)
        {

            // The mesh is stored by reference; DeepClone duplicates it.
            this.mesh = mesh;
            // Only the two normal components are given; there is no shear entry.
            initial_stress[0] = s1;
            initial_stress[1] = s2;

            this.pressure = pressure;
            this.wrinkle_active = wrinkle;
        }


        /// <summary>
        /// Anisotropic membrane constructor
        /// </summary>
        public MembranePatch(string ID, Material mat, CroSec crosec, Mesh mesh,
            double s1, double s2, Vector3d director, double pressure = 0, bool wrinkle = false) :
            base(ID, mat, crosec)
        {
            this.mesh = mesh;
            this.initial_stress[0] = s1;
            this.initial_stress[1] = s2;

            this.director = director;
            this.pressure = pressure;
            this.wrinkle_active = wrinkle;
        }
        #endregion membrane patch

        #endregion constructor

        #region methods

        /// <summary>
        /// DeepClone, no reference to the original object
        /// </summary>
        public override Element DeepClone()
        {
            // With this constructor director is always copied, including a default zero vector.
            // Results are left at the constructor defaults.
            return new MembranePatch(Identifier, Material.DeepClone(), CrossSection.DeepClone(), mesh.DuplicateMesh(),
            this.initial_stress[0], this.initial_stress[1],
            new Vector3d(director), pressure, wrinkle_active)
            {
                UniqueId=this.UniqueId, 
                strips=strips.Select(s=>s.DeepClone()).ToList(),
                elementsIds=elementsIds.Select(x=>x).ToList()
            };
        }
        #endregion
    }
}
