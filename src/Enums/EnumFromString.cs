/*
 * Converts the labels shown in the UI back into DisplayMode and the membrane, cable and beam
 * result enums, as extension methods on string. Each method is a plain switch on the exact label
 * text, so matching is case-sensitive, and any label not listed, null included, throws
 * InvalidOperationException. The labels are the same ones EnumToString.UIString produces, so a
 * value turned into a label and back comes out unchanged.
 */
using System;

namespace BATS.Enums
{
    public static class EnumFromString
    {
        public static DisplayMode DisplayFromString(this string mode)
        {
            return mode switch
            {
                "Element Stress" => DisplayMode.ElementStress,
                "Nodal Stress" => DisplayMode.NodalStress,
                _ => throw new InvalidOperationException()
            };
        }
        /// <summary>
        /// Every label UIString gives, "Wrinkling" included, converts back.
        /// </summary>
        public static MembraneResultType MembraneResultFromString(this string type)
        {
            return type switch
            {
                "None" => MembraneResultType.None,
                "Displacement" => MembraneResultType.Displacement,
                "σ₁" => MembraneResultType.FirstPrincipalStress,
                "σ₂" => MembraneResultType.SecondPrincipalStress,
                "σ₁/σ₂" => MembraneResultType.PrincipalStressRatio,
                "Wrinkling" => MembraneResultType.Wrinkling,
                _ => throw new InvalidOperationException()
            };
        }

        public static CableResultType CableResultFromString(this string type)
        {
            // Several labels, such as "None" and "Displacement", also appear for other element
            // kinds, so the caller must choose the method for the right kind. "N" is accepted
            // here, while "Nx" is accepted only by the beam method.
            return type switch
            {
                "None" => CableResultType.None,
                "Displacement" => CableResultType.Displacement,
                "N" => CableResultType.NormalForce,
                "σ" => CableResultType.Stress,
                _ => throw new InvalidOperationException()
            };
        }

        public static BeamResultType BeamResultFromString(this string type)
        {
            return type switch
            {
                "None" => BeamResultType.None,
                "Displacement" => BeamResultType.Displacement,
                "Nx" => BeamResultType.NormalForce,
                "Vy" => BeamResultType.ShearForceY,
                "Vz" => BeamResultType.ShearForceZ,
                "Mx" => BeamResultType.TorsionMoment,
                "My" => BeamResultType.BendingMomentY,
                "Mz" => BeamResultType.BendingMomentZ,
                _ => throw new InvalidOperationException()
            };
        }
    }
}
