/*
 * Option enums for solver setup: damping scheme, solver kind, mass update rule and mass tuning.
 */
namespace BATS
{
    public enum DampingMode
    {
        KinecticDamping,
        ViscousDamping,

    }

    public enum SolverType
    {
        LinearAnalysis,
        NewtonRaphson,
        DynamicRelaxation,
        ImplicitDynamicRelaxation
    }

    public enum MassUpdateOption
    {
        NoUpdate,
        KEUpdate,
        /// <summary>
        /// Pinned to 3, so no member has the value 2.
        /// </summary>
        ConstantUpdate = 3
    }

    public enum MassTuningOption
    {
        /// <summary>
        /// Values start at 3, so default(MassTuningOption), which is 0, matches neither member.
        /// </summary>
        MassTuning = 3,
        UniformMass = 4
    }
}
