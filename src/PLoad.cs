/*
 * Point load that ties a force and a moment vector to a node and can add itself into a global
 * force list.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using BATS.Interfaces;

namespace BATS
{
  [Serializable]

  public class PLoad : IDeepCloneable<PLoad>
  {
    //Constructors 

    public PLoad() { }
    public PLoad(Node Node, Vector3d Load, Vector3d Moment)
    {
      node = Node;
      load = Load;
      moment = Moment;
    }

    public Node node;
    public Vector3d load;
    public Vector3d moment;


    /// <summary>
    /// Adds the force components at entries 3 * node.Index to 3 * node.Index + 2, so F must hold
    /// three entries per node.
    /// </summary>
    public void Compute(List<double> F)
    {
      for (int i = 0; i < 3; i++)
      {
        F[3 * node.Index + i] += load[i];
      }
    }

    /// <summary>
    /// The clone gets its own copy of the node.
    /// </summary>
    public PLoad DeepClone() => new PLoad(node?.DeepClone(), load, moment);
  }
}
