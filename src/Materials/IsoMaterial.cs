using System;

namespace BATS.Materials
{
	/// <summary>
	/// Isotropic material class
	/// </summary>
	[Serializable]
	public class IsoMaterial : Material
	{

		/// <summary>
		/// Yielding stress
		/// </summary>
		public double fk;
		/// <summary>
		/// Modulus of elasticity
		/// </summary>
		public double E;


        public IsoMaterial()
		{

		}

		/// <summary>
		/// Argument order is fk, E, then the shared fields, with mi before g; OrthoMaterial takes g
		/// before mi.
		/// </summary>
		public IsoMaterial(double fk, double e, string name, string type, double pk, double mi, double g)
		{
			this.name = name;
			this.type = type;
			this.pk = pk;
			this.fk = fk;
			this.E = e;
			this.mi = mi;
            this.G = g;
        }

		public override Material DeepClone()
		{

			// Strings are shared with the copy, while all numbers are copied by value; id is not
			// passed and comes back as 0.
			return new IsoMaterial(this.fk,  this.E, this.name, this.type, this.pk, this.mi,this.G);
		}
	}
}
