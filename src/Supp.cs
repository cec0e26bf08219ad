/*
 * Support node: a Node extended with a plane, six degree-of-freedom constraint flags, and force
 * and moment reactions split from a six-entry array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;


namespace BATS
{
  [Serializable]
  public class Supp : Node
  {
    public Plane plane;
    public bool[] constraint;
    public double[] force_reactions;
    public double[] moment_reactions;

    public Supp() : base()
    {
    }
    public Supp(Point3d Point, int Index, Plane Plane, Vector3d Displacement, bool[] Const) : base()
    {
      this.Point = Point;
      this.Index = Index;
      this.plane = Plane;
      this.Displacement = Displacement;
      this.constraint = Const;
    }

    public void SetReactions(double[] react)
    {
      // Entries 0 to 2 become force reactions and entries 3 to 5 moment reactions; a shorter array
      // gives shorter or empty results instead of an error.
      force_reactions = react.Take(3).ToArray();
      moment_reactions = react.Skip(3).Take(3).ToArray();
    }

    public override Node DeepClone()
    {

      var constraints = new bool[6];
      // CopyTo needs constraint to be non-null and at most six entries long.
      constraint.CopyTo(constraints, 0);

      return new Supp(new Point3d(Point), Index, new Plane(plane), new Vector3d(Displacement), constraints);
    }
  }
}
