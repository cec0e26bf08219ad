// Stand-in for the Grasshopper SDK (not served by any registry): data trees, their paths, and the
// DataTree<T> that components fill for tree outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices.ToArray(); }
        public int[] Indices { get; }
        public bool Equals(GH_Path other) => other != null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>A tree of items of any type, as the host moves data between parameters.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList<IGH_Goo> Branch(int index);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths => paths;
        public IList<List<T>> Branches => branches;
        public List<T> get_DataList(int index) => branches[index];
        IList<IGH_Goo> IGH_Structure.Branch(int index) => branches[index].Cast<IGH_Goo>().ToList();

        /// <summary>
        /// Paths stay in the order they were first added. Grasshopper's GH_Structure keeps its
        /// paths sorted instead, and DataTree below differs from Grasshopper in the same way.
        /// </summary>
        public List<T> EnsurePath(GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index >= 0) return branches[index];
            paths.Add(path);
            branches.Add(new List<T>());
            return branches[branches.Count - 1];
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public IEnumerator<T> GetEnumerator() => branches.SelectMany(b => b).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Grasshopper
{
    /// <summary>A tree of plain values that a component hands to SetDataTree.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(int index);
    }

    public class DataTree<T> : IGH_DataTree
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths => paths;
        IList IGH_DataTree.Branch(int index) => branches[index];

        public void Add(T data, GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index < 0) { paths.Add(path); branches.Add(new List<T>()); index = paths.Count - 1; }
            branches[index].Add(data);
        }
    }
}
