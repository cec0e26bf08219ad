namespace BATS.Enums
{
  public enum DisplayMode
  {
     NodalStress, ElementStress
  }

    public enum CableResultType
    {
        None,
        Displacement,
        Stress,
        NormalForce
    }

  public enum BeamResultType
  {
    None,
    Displacement,
    NormalForce,
    ShearForceY,
    ShearForceZ,
    TorsionMoment,
    BendingMomentY,
    BendingMomentZ
  }


    public enum MembraneResultType
    {
        None,       //Hide result
        Displacement,       //Color for displacement
        FirstPrincipalStress,       //Color for stress
        /// <summary>
        /// Second principal stress and stress ratio are only produced for membrane elements.
        /// </summary>
        SecondPrincipalStress,      //Color for second principal stress (only in membrane batses)
        PrincipalStressRatio,       //Color for principal stress ration (only in membrane batses)
        /// <summary>
        /// Colours elements by wrinkling state.
        /// </summary>
        Wrinkling
    }
}
