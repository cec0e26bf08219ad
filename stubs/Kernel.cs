// Stand-in for the Grasshopper SDK (not served by any registry): document objects, parameters and
// components, with the canvas behaviour the plug-in relies on - params registered at construction,
// input defaults, data collection and conversion, per-item iteration and runtime messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public class GH_Attributes
    {
        readonly GH_DocumentObject owner;
        public GH_Attributes(GH_DocumentObject owner) { this.owner = owner; }
        public PointF Pivot { get; set; }
        /// <summary>
        /// This stub leaves the body empty, whereas in Grasshopper this marks the layout out of
        /// date so it is recomputed.
        /// </summary>
        public void ExpireLayout() { }

        /// <summary>Places the grips of a component's params beside it.</summary>
        public void PerformLayout()
        {
            if (owner is not GH_Component component) return;
            for (int i = 0; i < component.Params.Input.Count; i++)
                component.Params.Input[i].Attributes.Pivot = new PointF(Pivot.X - 50, Pivot.Y + 20 * i);
            for (int i = 0; i < component.Params.Output.Count; i++)
                component.Params.Output[i].Attributes.Pivot = new PointF(Pivot.X + 50, Pivot.Y + 20 * i);
        }
    }

    public abstract class GH_DocumentObject
    {
        readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
            CreateAttributes();
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public GH_Attributes Attributes { get; set; }
        public GH_Document Document { get; internal set; }
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;

        public virtual void CreateAttributes() { Attributes = new GH_Attributes(this); }
        public virtual void AddedToDocument(GH_Document document) { }

        /// <summary>Asks the document to solve this object (and what depends on it) again.</summary>
        public void ExpireSolution(bool recompute) => Document?.Expire(this, recompute);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
        public GH_RuntimeMessageLevel RuntimeMessageLevel => messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.Level);
        protected void ClearRuntimeMessages() => messages.Clear();

        /// <summary>Objects whose data this one reads.</summary>
        internal abstract IEnumerable<GH_DocumentObject> Upstream { get; }
        internal abstract void Solve();
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>What the host hands to a preview: the pipeline to draw into.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_Attributes Attributes { get; }
        int SourceCount { get; }
        IList<IGH_Param> Sources { get; }
        void AddSource(IGH_Param source);
        /// <summary>Gives the param the data it holds when nothing is wired into it, as a user types it in.</summary>
        void SetPersistentData(params object[] values);
        /// <summary>The data the param holds after the last solution.</summary>
        IGH_Structure VolatileData { get; }
        /// <summary>The component the param belongs to, or the param itself when it stands alone.</summary>
        GH_DocumentObject Owner { get; }
    }

    /// <summary>What the document and the components do with a param's data.</summary>
    interface IGH_ParamData
    {
        GH_DocumentObject OwnerComponent { set; }
        void CollectData();
        void ClearData();
        void AddData(object value, GH_Path path);
    }

    public abstract class GH_Param<T> : GH_DocumentObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        readonly List<IGH_Param> sources = new List<IGH_Param>();
        internal GH_Structure<T> data = new GH_Structure<T>();
        GH_DocumentObject owner;

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public int SourceCount => sources.Count;
        public IList<IGH_Param> Sources => sources;
        public GH_DocumentObject Owner => owner ?? this;
        GH_DocumentObject IGH_ParamData.OwnerComponent { set => owner = value; }
        public IGH_Structure VolatileData => data;
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        public void AddSource(IGH_Param source) => sources.Add(source);

        public void SetPersistentData(params object[] values)
        {
            PersistentData.Branches.Clear();
            PersistentData.Paths.Clear();
            foreach (object value in values) PersistentData.Append(Convert(value), new GH_Path(0));
        }

        internal T Convert(object value) => (T)GH_Convert.ToGoo(value, typeof(T));

        /// <summary>Gathers the sources' data, converted to this param's type, or else the persistent data.</summary>
        void IGH_ParamData.CollectData() => CollectData();
        protected virtual void CollectData()
        {
            data = new GH_Structure<T>();
            if (sources.Count == 0)
            {
                for (int b = 0; b < PersistentData.Paths.Count; b++) data.AppendRange(PersistentData.get_DataList(b), PersistentData.Paths[b]);
                return;
            }
            foreach (IGH_Param source in sources)
            {
                IGH_Structure tree = source.VolatileData;
                for (int b = 0; b < tree.Paths.Count; b++)
                    foreach (IGH_Goo goo in tree.Branch(b))
                    {
                        T converted = Convert(goo);
                        if (converted == null)
                            Owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from {goo?.TypeName} to {typeof(T).Name}");
                        else data.Append(converted, tree.Paths[b]);
                    }
            }
        }

        void IGH_ParamData.ClearData() => data = new GH_Structure<T>();

        void IGH_ParamData.AddData(object value, GH_Path path)
        {
            if (value == null) return;
            T goo = Convert(value);
            if (goo == null) throw new InvalidCastException($"{value.GetType().Name} can't be put into {Name} ({typeof(T).Name})");
            data.Append(goo, path);
        }

        internal override IEnumerable<GH_DocumentObject> Upstream => sources.Select(s => s.Owner);

        internal override void Solve()
        {
            ClearRuntimeMessages();
            CollectData();
        }
    }

    /// <summary>The params of the built-in types (number, integer, text, geometry, ...).</summary>
    public class GH_BuiltinParam<T> : GH_Param<T>, IGH_PreviewObject where T : class, IGH_Goo
    {
        public GH_BuiltinParam(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Params", "Primitive", access) { }
        /// <summary>
        /// Every built-in param gets Guid.Empty here, whereas in Grasshopper each param type has
        /// its own ComponentGuid.
        /// </summary>
        public override Guid ComponentGuid => Guid.Empty;
        public bool Hidden { get; set; }
        public bool IsPreviewCapable => true;
        public BoundingBox ClippingBox => BoundingBox.Empty;
        /// <summary>
        /// These draw nothing, whereas Grasshopper's geometry params draw their data in the
        /// viewport.
        /// </summary>
        public void DrawViewportWires(IGH_PreviewArgs args) { }
        public void DrawViewportMeshes(IGH_PreviewArgs args) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public bool Hidden { get; set; }
        public virtual bool IsPreviewCapable => false;
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        internal override IEnumerable<GH_DocumentObject> Upstream => Params.Input.SelectMany(p => p.Sources).Select(s => s.Owner);

        /// <summary>
        /// Collects the inputs and runs SolveInstance once per item of the longest item input (once
        /// per branch of a list input), as the canvas does; a required input without data skips it.
        /// </summary>
        internal override void Solve()
        {
            ClearRuntimeMessages();
            foreach (IGH_Param output in Params.Output) ((IGH_ParamData)output).ClearData();
            foreach (IGH_Param input in Params.Input) ((IGH_ParamData)input).CollectData();
            foreach (IGH_Param input in Params.Input)
                if (!input.Optional && AllItems(input).Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {input.NickName} failed to collect data");
                    return;
                }
            // Unlike Grasshopper, which matches inputs branch by branch by path, this counts runs
            // over all branches flattened. An item input of 3 items on two branches and a list
            // input of 2 branches give max(1, 3, 2) = 3 runs, and tree inputs count as 1.
            int iterations = 1;
            foreach (IGH_Param input in Params.Input)
            {
                int count = input.Access == GH_ParamAccess.item ? AllItems(input).Count
                    : input.Access == GH_ParamAccess.list ? input.VolatileData.Paths.Count : 1;
                iterations = Math.Max(iterations, count);
            }
            for (int i = 0; i < iterations; i++)
            {
                try { SolveInstance(new GH_DataAccess(this, i, iterations)); }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
            }
        }

        internal static List<IGH_Goo> AllItems(IGH_Param param)
        {
            var items = new List<IGH_Goo>();
            for (int b = 0; b < param.VolatileData.Paths.Count; b++) items.AddRange(param.VolatileData.Branch(b));
            return items;
        }

        public class GH_ComponentParamServer
        {
            public List<IGH_Param> Input { get; } = new List<IGH_Param>();
            public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        }

        /// <summary>Adds params to one side of a component.</summary>
        public abstract class GH_ParamManager
        {
            protected readonly GH_Component owner;
            readonly List<IGH_Param> side;
            protected GH_ParamManager(GH_Component owner, List<IGH_Param> side) { this.owner = owner; this.side = side; }

            public IGH_Param this[int index] => side[index];

            protected int Register(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name ?? param.Name; param.NickName = nickname ?? param.NickName; param.Description = description ?? param.Description;
                param.Access = access;
                ((IGH_ParamData)param).OwnerComponent = owner;
                side.Add(param);
                return side.Count - 1;
            }

            protected int Add<T>(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults) where T : class, IGH_Goo
            {
                var param = new GH_BuiltinParam<T>(name, nickname, description, access);
                param.SetPersistentData(defaults);
                return Register(param, name, nickname, description, access);
            }

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) => Register(param, name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Boolean>(name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add<GH_Boolean>(name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Integer>(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add<GH_Integer>(name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Number>(name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add<GH_Number>(name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_String>(name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add<GH_String>(name, nickname, description, access, @default);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) => Add<GH_Vector>(name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Point>(name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Plane>(name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => Add<GH_Interval>(name, nickname, description, access, @default);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Mesh>(name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Curve>(name, nickname, description, access);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
            public void RegisterParam(IGH_Param param, GH_ParamAccess access) => Register(param, null, null, null, access);
            public void RegisterParam(IGH_Param param, string name, string nickname, string description) => Register(param, name, nickname, description, GH_ParamAccess.item);
            public void RegisterParam(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) => Register(param, name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Vector>(name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Plane>(name, nickname, description, access);
            public void Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Integer>(name, nickname, description, access);
            public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Number>(name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_String>(name, nickname, description, access);
            public void Register_VectorParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Vector>(name, nickname, description, access);
            public void Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Plane>(name, nickname, description, access);
            public void Register_ColourParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Colour>(name, nickname, description, access);
            public void Register_LineParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Line>(name, nickname, description, access);
            public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Curve>(name, nickname, description, access);
            public void Register_MeshParam(string name, string nickname, string description) => Add<GH_Mesh>(name, nickname, description, GH_ParamAccess.item);
            public void Register_MeshParam(string name, string nickname, string description, GH_ParamAccess access) => Add<GH_Mesh>(name, nickname, description, access);
        }
    }

    /// <summary>One run of SolveInstance: reads the inputs' items for this iteration and fills the outputs.</summary>
    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;
        readonly int iterations;
        public GH_DataAccess(GH_Component component, int iteration, int iterations) { this.component = component; Iteration = iteration; this.iterations = iterations; }
        public int Iteration { get; }

        public bool GetData<T>(int index, ref T destination)
        {
            List<IGH_Goo> items = GH_Component.AllItems(component.Params.Input[index]);
            // Items are read across all branches flattened, with the index clamped to the last
            // item: with 3 items, iteration 5 reads item 2. Grasshopper reads only the branch
            // being solved.
            if (items.Count == 0 || !GH_Convert.ToTarget(items[Math.Min(Iteration, items.Count - 1)], typeof(T), out object value)) return false;
            destination = (T)value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            IGH_Structure tree = component.Params.Input[index].VolatileData;
            if (tree.Paths.Count == 0) return false;
            foreach (IGH_Goo goo in tree.Branch(Math.Min(Iteration, tree.Paths.Count - 1)))
                if (GH_Convert.ToTarget(goo, typeof(T), out object value)) list.Add((T)value);
            return list.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            IGH_Structure source = component.Params.Input[index].VolatileData;
            tree = new GH_Structure<T>();
            for (int b = 0; b < source.Paths.Count; b++)
                foreach (IGH_Goo goo in source.Branch(b))
                    if (GH_Convert.ToTarget(goo, typeof(T), out object value)) tree.Append((T)value, source.Paths[b]);
            return tree.Paths.Count > 0;
        }

        IGH_ParamData Output(int index) => (IGH_ParamData)component.Params.Output[index];
        /// <summary>
        /// With 3 iterations, SetDataList writes its lists to {0}, {1} and {2}, whereas Grasshopper
        /// builds these paths from the paths of the input branches.
        /// </summary>
        GH_Path ListPath => iterations > 1 ? new GH_Path(Iteration) : new GH_Path(0);

        /// <summary>
        /// Every item goes to path {0} whatever the iteration, whereas Grasshopper puts each run's
        /// output on a path taken from the input branch being solved.
        /// </summary>
        public bool SetData(int index, object data) { Output(index).AddData(data, new GH_Path(0)); return true; }

        public bool SetDataList(int index, IEnumerable data)
        {
            IGH_ParamData output = Output(index);
            foreach (object item in data) output.AddData(item, ListPath);
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            IGH_ParamData output = Output(index);
            for (int b = 0; b < tree.Paths.Count; b++)
                foreach (object item in tree.Branch(b)) output.AddData(item, tree.Paths[b]);
            return true;
        }
    }

    /// <summary>
    /// The canvas's document: holds the objects and solves them, each after the ones it reads
    /// from; an object that calls ExpireSolution(true) while it solves is solved again, with what
    /// depends on it, until it stops asking.
    /// </summary>
    public class GH_Document
    {
        readonly HashSet<GH_DocumentObject> expired = new HashSet<GH_DocumentObject>();
        bool solving;

        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();
        public string FilePath { get; set; }

        /// <summary>
        /// The update and index arguments are ignored here. The object is always appended and only
        /// marked expired until the next NewSolution, whereas Grasshopper inserts it at index when
        /// one is given.
        /// </summary>
        public bool AddObject(GH_DocumentObject obj, bool update, int index = -1)
        {
            if (Objects.Contains(obj)) return false;
            Objects.Add(obj);
            obj.Document = this;
            if (obj is GH_Component component)
                foreach (var param in component.Params.Input.Concat(component.Params.Output)) ((GH_DocumentObject)param).Document = this;
            expired.Add(obj);
            obj.AddedToDocument(this);
            return true;
        }

        internal void Expire(GH_DocumentObject obj, bool recompute)
        {
            expired.Add(obj);
            if (recompute && !solving) NewSolution(false);
        }

        /// <summary>Solves the expired objects (all of them when asked) and their dependants.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects) expired.UnionWith(Objects);
            solving = true;
            try
            {
                for (int round = 0; expired.Count > 0 && round < 100000; round++)
                {
                    var dirty = new HashSet<GH_DocumentObject>(expired);
                    expired.Clear();
                    List<GH_DocumentObject> downstream;
                    do
                    {
                        downstream = Objects.Where(o => !dirty.Contains(o) && o.Upstream.Any(dirty.Contains)).ToList();
                        dirty.UnionWith(downstream);
                    } while (downstream.Count > 0);
                    var done = new HashSet<GH_DocumentObject>();
                    foreach (var obj in Objects) SolveAfterUpstream(obj, dirty, done);
                }
            }
            finally { solving = false; }
        }

        void SolveAfterUpstream(GH_DocumentObject obj, HashSet<GH_DocumentObject> dirty, HashSet<GH_DocumentObject> done)
        {
            if (!done.Add(obj)) return;
            foreach (var upstream in obj.Upstream) SolveAfterUpstream(upstream, dirty, done);
            if (dirty.Contains(obj)) obj.Solve();
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public Kernel.GH_Document Document { get; set; }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public static GUI.Canvas.GH_Canvas ActiveCanvas { get; set; }
    }
}
