using System;

namespace BATS.Materials
{
	/// <summary>
	/// Material class for orthotropic material
	/// </summary>

	[Serializable]
	class OrthoMaterial : Material
	{
		/// <summary>
		/// Yielding strenght for orthotropic 
		/// </summary>
		public double f1k;
		/// <summary>
		/// Yielding strenght for orthotropic  (F2)
		/// </summary>
		public double f2k;
		/// <summary>
		/// Modulus of elasticity  for orthotropic
		/// </summary>
		public double E1;
		/// <summary>
		/// Modulus of elasticity  for orthotropic 
		/// </summary>
		public double E2;


		/// <summary>
		/// Argument order puts g before mi, the reverse of IsoMaterial.
		/// </summary>
		public OrthoMaterial(double f1k, double f2k, double e1, double e2, string name, string type, double pk, double g, double mi)
		{
			this.name = name;
			this.type = type;
			this.pk = pk;
			this.f1k = f1k;
			this.f2k = f2k;
			E1 = e1;
			E2 = e2;
			this.mi = mi;
			this.G = g;

		}


		/// <summary>
		/// Deep clone for orthotropic material
		/// </summary>
		/// <returns></returns>
		public override Material DeepClone()
		{

			// Passes G and mi in the constructor's order; id is not copied and starts at 0.
			return new OrthoMaterial(this.f1k, this.f2k, this.E1, this.E2, this.name, this.type, this.pk, this.G,this.mi);
		}
	}
}
