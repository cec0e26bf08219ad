/*
 * Abstract base for analysis elements, holding identity, material, cross-section and node arrays.
 * Its default clone is shallow, so the node arrays stay shared unless a subclass overrides it.
 */
using BATS.CrosSec;
using BATS.Interfaces;
using BATS.Materials;
using System;
using System.Linq;

namespace BATS.Elements
{
    [Serializable]
    public abstract class Element : IDeepCloneable<Element>
    {
        public string Identifier = "";
        public Guid UniqueId;
        public Guid PatchId = Guid.Empty;
        public Material Material;
        public CroSec CrossSection;

        /// <summary>
        /// Derived from Nodes on each read; the setter discards its value.
        /// </summary>
        public virtual Rhino.Geometry.Point3d[] Points { get { return Nodes.Select(n => n.Point).ToArray(); } set { } }
        public Node[] Nodes = new Node[0];
        public Node[] RefNodes = new Node[0];

        /// <summary>
        /// Leaves UniqueId as Guid.Empty; only the three-argument constructor assigns a new one.
        /// </summary>
        public Element()
        {

        }
        public Element(string name,Material mat,CroSec cs)
        {
            this.UniqueId = Guid.NewGuid();
            this.Material = mat;
            this.CrossSection = cs;
            this.Identifier = name;
        }

        public virtual Element DeepClone()
        {
            return (Element)MemberwiseClone();
        }



    }//End of class
}
