/*
 * Result quantities and axis selectors for element output.
 */
namespace BATS.Elements
{
  public enum Result
  {
    Rotation,
    Displacement,


    //anbalysis
    Strain,
    Curvature,
    Normal,
    Moment,
  }

  public enum Direction
  {
    All, X, Y, Z
  }

}
