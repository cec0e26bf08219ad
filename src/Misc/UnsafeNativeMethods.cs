/*
 * P/Invoke declarations for a native solver library, with four Cdecl entry points: form finding,
 * analysis, analysis against reference nodes, and flattening. Callers pass arrays of parser
 * structs together with their counts. Arrays marked In/Out are marshaled in both directions, so
 * the native code can write into the result arrays the caller allocates. The caller must size
 * those arrays before the call, because the native side gets only the counts passed in. Maximum
 * displacement comes back through a ref double.
 */
using System.Runtime.InteropServices;

namespace BATS.Misc
{
  #region Import CGAL
  /// <summary>
  /// Holds the native library file names that DllImport resolves when an entry point is first
  /// called.
  /// </summary>
  static class Import
  {
    public const string lib = "BATS++.dll";
    public const string libCGAL = "BATS++CGAL.dll";
  }
  #endregion
  
  internal static class UnsafeNativeMethods
  {
    /// <summary>
    /// Unlike the other entry points, this one takes no name string.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    internal extern static void FormFinding([In, Out] ElementParser[] _elements, [In, Out] NodeParser[] _nodes, [In, Out] SupportParser[] _supports, [In, Out] LoadParser[] _loads, double[] _gravity, ref OptionsParser _options, int[] Nelements, int Nsupports, int Nnodes, int Nload, [In, Out] ElementResultParser[] element_results, [In, Out] ReactionParser[] reactions, [In, Out] NodeResultParser[] node_results, ref double maxDisp);

    /// <summary>
    /// Nelements is an int array, not a single count like the other sizes.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    internal extern static void Analize(string name, [In, Out] ElementParser[] _elements, [In, Out] NodeParser[] _nodes, [In, Out] SupportParser[] _supports, [In, Out] LoadParser[] _loads, double[] _gravity, ref OptionsParser _options, int[] Nelements, int Nsupports, int Nnodes, int Nload, [In, Out] ElementResultParser[] element_results, [In, Out] ReactionParser[] reactions, [In, Out] NodeResultParser[] node_results, ref double max_displacement);

    /// <summary>
    /// The reference node array and Nrefnodes come before the current nodes and Nnodes.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    internal extern static void AnalizeWithRef(string name, [In, Out] ElementParser[] _elements, [In, Out] NodeParser[] _refNodes, [In, Out] NodeParser[] _nodes, [In, Out] SupportParser[] _supports, [In, Out] LoadParser[] _loads, double[] _gravity, ref OptionsParser _options, int[] Nelements, int Nsupports, int Nrefnodes, int Nnodes, int Nload, [In, Out] ElementResultParser[] element_results, [In, Out] ReactionParser[] reactions, [In, Out] NodeResultParser[] node_results, ref double max_displacement);

    /// <summary>
    /// Here Nnodes comes before NrefNodes, the reverse of AnalizeWithRef, and there are no loads,
    /// gravity or reaction arrays.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    internal extern static void Flattening(string name, [In, Out] ElementParser[] _elements, [In, Out] NodeParser[] _refNodes, [In, Out] NodeParser[] _nodes, [In, Out] SupportParser[] _supports, ref OptionsParser _options, int[] Nelements, int Nsupports, int Nnodes, int NrefNodes, [In, Out] ElementResultParser[] element_results, [In, Out] NodeResultParser[] node_results);

  }
}
