/*
 * Contract for types that return a deep copy typed as themselves.
 */
namespace BATS.Interfaces
{


  public interface IDeepCloneable<TSelf> where TSelf : IDeepCloneable<TSelf>
  {
    TSelf DeepClone();
  }
}
