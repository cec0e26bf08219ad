/*
 * Turns DisplayMode and the membrane, cable and beam result enums into the short labels shown in
 * the UI, such as "σ₁" or "Mz", through UIString extension overloads. C# picks the overload for
 * the exact enum type at compile time, so the Enum overload runs only when the static type is Enum
 * or some other enum. A value outside the listed members, such as a cast integer, throws
 * InvalidOperationException.
 */
using System;

namespace BATS.Enums
{
    public static class EnumToString
    {
        /// <summary>
        /// This fallback returns an empty string for any enum without its own overload, where the
        /// typed overloads throw instead.
        /// </summary>
        public static string UIString(this Enum en)
        {
            return "";
        }

        public static string UIString(this DisplayMode mode)
        {
            return mode switch
            {
                DisplayMode.ElementStress => "Element Stress",
                DisplayMode.NodalStress => "Nodal Stress",
                _ => throw new InvalidOperationException()
            };
        }
        public static string UIString(this MembraneResultType type)
        {
            // These labels use Greek sigma and Unicode subscripts, so they must stay identical,
            // character for character, to the ones MembraneResultFromString matches.
            return type switch
            {
                MembraneResultType.None => "None",
                MembraneResultType.Displacement => "Displacement",
                MembraneResultType.FirstPrincipalStress => "σ₁",
                MembraneResultType.SecondPrincipalStress => "σ₂",
                MembraneResultType.PrincipalStressRatio => "σ₁/σ₂",
                MembraneResultType.Wrinkling => "Wrinkling",
                _ => throw new InvalidOperationException()
            };
        }

        public static string UIString(this CableResultType type)
        {
            return type switch
            {
                CableResultType.None => "None",
                CableResultType.Displacement => "Displacement",
                CableResultType.NormalForce => "N",
                CableResultType.Stress => "σ",
                _ => throw new InvalidOperationException()
            };
        }

        public static string UIString(this BeamResultType type)
        {
            return type switch
            {
                BeamResultType.None => "None",
                BeamResultType.Displacement => "Displacement",
                BeamResultType.NormalForce => "Nx",
                BeamResultType.ShearForceY => "Vy",
                BeamResultType.ShearForceZ => "Vz",
                BeamResultType.TorsionMoment => "Mx",
                BeamResultType.BendingMomentY => "My",
                BeamResultType.BendingMomentZ => "Mz",
                _ => throw new InvalidOperationException()
            };
        }
    }
}
