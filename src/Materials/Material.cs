using BATS.Interfaces;
using System;

namespace BATS.Materials
{
	/// <summary>
	/// Material class base
	/// </summary>
	[Serializable]
	public abstract class Material : IDeepCloneable<Material>
	{
		/// <summary>
		/// Name
		/// </summary>
		public string name;
		/// <summary>
		/// type of material like steel, wood ...
		/// </summary>
		public string type;
		/// <summary>
		/// Material Id
		/// </summary>
		public int id;
		/// <summary>
		/// Mass Density
		/// </summary>
		public double pk;

		/// <summary>
		/// Shear Modulus
		/// </summary>
		public double G;
		/// <summary>
		/// Poisson's Ratio
		/// </summary>
		public double mi;

		/// <summary>
		/// Returns a deep copy of the material
		/// </summary>
		/// <returns></returns>
		public virtual Material DeepClone()
		{
			// The base version returns the same instance, so a subclass that does not override
			// this shares state with its clone.
			return this;
		}

		public override bool Equals(object obj)
		{


			// Two materials are equal when their names match, whatever their type or numeric
			// properties.
			if (!(obj is Material comparer))
				return false;

			return this.name == comparer.name;

		}

		public override int GetHashCode()
		{
			// Throws when name is null, so materials without a name cannot be used as dictionary
			// or set keys.
			return this.name.GetHashCode();
		}

	}
}
