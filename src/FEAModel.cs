/*
 * Converts a Model into flat, marshal-ready record arrays and hands them to native solver
 * routines. The FEAModel(Model) constructor walks nodes, reference nodes, elements, supports and
 * loads once each. It fills matching result arrays with placeholder values and records the counts
 * that travel with every native call. Elements get sequential ids from 0, and elementGuids keeps
 * each element's UniqueId at the same index, so results can be matched back to their source
 * element. FormFinding, Analysis, AnalysisWithRef and Flattening differ only in which arrays and
 * counts they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BATS
{
    /// <summary>
    /// Per-element record whose arrays are marshalled inline at their SizeConst lengths. node_ids
    /// has four slots; the builder pads unused ones with 0 for trusses and -1 for triangles and
    /// short beams. The meaning of the material, cross_section and element_data slots depends on
    /// type: 0 truss, 1 membrane, 2 three-node beam, 3 any other beam.
    /// </summary>
    [Serializable]
    public struct ElementParser
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] refnode_ids;

        /// <summary>
        /// First 3 nodes for surrounding deformations, 
        /// fouth node (if needed then) to express orientation in 3d space
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] node_ids;
        /// <summary>
        /// element_id is the record's position in FEAModel.elements, the same index used in
        /// elementGuids and elements_results.
        /// </summary>
        public int element_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] initial_stress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public double[] material;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] cross_section;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] element_data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] element_options;
        public int type;

        /// <summary>
        /// Used when the model has no reference nodes: refnode_ids is set to the very same array
        /// object as node_ids.
        /// </summary>
        public ElementParser(int[] node_ids, int element_id, double[] initial_stress, double[] material, double[] cross_section, double[] element_data, int[] element_options, int type)
        {
            this.node_ids = node_ids;
            this.refnode_ids = node_ids;
            this.element_id = element_id;
            this.initial_stress = initial_stress;
            this.material = material;
            this.cross_section = cross_section;
            this.element_data = element_data;
            this.element_options = element_options;
            this.type = type;
        }

        /// <summary>
        /// Used when reference nodes exist, so refnode_ids can differ from node_ids.
        /// </summary>
        public ElementParser(int[] node_ids, int[] refnode_ids, int element_id, double[] initial_stress, double[] material, double[] cross_section, double[] element_data, int[] element_options, int type)
        {
            this.node_ids = node_ids;
            this.refnode_ids = refnode_ids;
            this.element_id = element_id;
            this.initial_stress = initial_stress;
            this.material = material;
            this.cross_section = cross_section;
            this.element_data = element_data;
            this.element_options = element_options;
            this.type = type;
        }
    }

    [Serializable]
    public struct SupportParser
    {
        public int node_id;
        /// <summary>
        /// 0 = free, 1 = restrained. Same length as DOF
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] conditions;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] pre_displacement;
        /// <summary>
        /// Nine components packed as the plane's X axis, then Y axis, then Z axis.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public double[] support_plane;
        public bool activate_plane;

        /// <summary>
        /// Booleans are stored as bytes, true as 1 and false as 0, so
        /// {true,true,true,false,false,false} becomes {1,1,1,0,0,0}; DeepClone converts them back
        /// with Convert.ToBoolean before calling this constructor again.
        /// </summary>
        public SupportParser(int node_id, bool[] conditions, double[] pre_displacement, double[] support_plane, bool activate_plane)
        {
            this.node_id = node_id;
            this.conditions = conditions.Select(x => x ? (byte)1 : (byte)0).ToArray(); // Alloc + Linq enumeration cost (minimal for small arrays)
            this.pre_displacement = pre_displacement;
            this.support_plane = support_plane;
            this.activate_plane = activate_plane;
        }
    }

    [Serializable]
    public struct ReactionParser
    {
        /// <summary>
        /// FEAModel(Model) creates one reaction record per support, in the supports' sorted order,
        /// seeded with a shared zero array.
        /// </summary>
        public int node_id;
        /// <summary>
        /// Same length as DOF and Support.conditions
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public double[] reactions;

        public ReactionParser(int node_id, double[] reactions)
        {
            this.node_id = node_id;
            this.reactions = reactions;
        }
    }

    /// <summary>
    /// Results of an element described at the middle of the element or when mesh the average stresses and strains are delivered
    /// </summary>
    [Serializable]
    public struct ElementResultParser
    {
        public int element_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] stresses;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] strains;

        /// <summary>
        /// The element_index argument is stored as element_id.
        /// </summary>
        public ElementResultParser(int element_index, double[] stresses, double[] strains)
        {
            element_id = element_index;
            this.stresses = stresses;
            this.strains = strains;
        }
    }

    [Serializable]
    public struct NodeResultParser
    {
        /// <summary>
        /// FEAModel(Model) seeds current_coord with the node's own coordinate array and
        /// displacement and rotation with one shared zero array.
        /// </summary>
        public int node_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] current_coord;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] displacement;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] rotation;

        public NodeResultParser(int node_id, double[] current_coord, double[] displacement, double[] rotation)
        {
            this.node_id = node_id;
            this.current_coord = current_coord;
            this.displacement = displacement;
            this.rotation = rotation;
        }
    }

    [Serializable]
    public struct LoadParser
    {
        public int node_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] force_load;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] moment_load;

        /// <summary>
        /// node_index is the Index of the loaded node; force and moment hold three components each.
        /// </summary>
        public LoadParser(int node_index, double[] force_load, double[] moment_load)
        {
            node_id = node_index;
            this.force_load = force_load;
            this.moment_load = moment_load;
        }
    }

    [Serializable]
    public struct OptionsParser
    {
        /// <summary>
        /// Enum options are stored as int and the report flag as a byte, giving the struct plain
        /// fields for marshalling.
        /// </summary>
        public int solver_type;
        public int max_iterations; // Max displacement iterations
        public int total_iterations;
        public double error;
        public double final_error;
        // non-linear analysis only
        public int load_steps; // Force iterations
        public double non_linear_factor;
        public int damping_mode; // 0: None, 1: Viscous damping, 2: Kinetic damping
        // dynamic relaxation only
        public int mass_tuning;
        public int mass_update;
        public double artificial_gyration_radius;
        // newmark method only
        public double beta;
        public double gamma;

        public double damping_factor;

        public byte report;

        public int implicit_iterations;

        /// <summary>
        /// Integer-typed constructor whose defaults differ from the enum one: non_linear_factor
        /// 1.5, implicit_iterations equal to iterations, and damping_mode 0.
        /// </summary>
        public OptionsParser(int type, int iterations, double error)
        {
            this.solver_type = type;
            this.max_iterations = iterations;
            this.error = error;
            this.total_iterations = 0;
            // Before any solve, final_error starts at 10000 and total_iterations at 0.
            this.final_error = 10000;
            this.load_steps = 1;
            this.non_linear_factor = 1.5;
            this.damping_mode = 0;

            this.damping_factor = 0.1;
            this.mass_tuning = (int)MassTuningOption.MassTuning;
            this.mass_update = (int)MassUpdateOption.KEUpdate;
            this.artificial_gyration_radius = 1;

            this.beta = 0.25;
            this.gamma = 0.5;

            this.report = 0;
            this.implicit_iterations = max_iterations;
        }

        /// <summary>
        /// Enum-typed constructor; damping_mode is first set to 0 and then overwritten at the end
        /// with the damping argument, which defaults to kinetic damping.
        /// </summary>
        public OptionsParser(SolverType type, int iterations, double error,
            double nlFactor = 1, MassTuningOption masstuning = MassTuningOption.MassTuning, MassUpdateOption update = MassUpdateOption.KEUpdate, bool report = false,
            int implicitIterations = 1, DampingMode damping = DampingMode.KinecticDamping)
        {
            this.solver_type = (int)type;
            this.max_iterations = iterations;
            this.error = error;
            this.total_iterations = 0;
            this.final_error = 10000;
            this.load_steps = 1;
            this.non_linear_factor = nlFactor;
            this.damping_mode = 0;

            this.damping_factor = 0.1;
            this.mass_tuning = (int)masstuning;
            this.mass_update = (int)update;
            this.artificial_gyration_radius = 1;

            this.beta = 0.25;
            this.gamma = 0.5;

            // report is stored as 1 for true and 0 for false.
            this.report = (byte)(report ? 1 : 0);
            this.implicit_iterations = implicitIterations;
            this.damping_mode = (int)damping;
        }
    }

    /// <summary>
    /// Structure to attach GUID's (from elements), it allows to create a relationship between
    /// BATS FEA (C# language) to Rhino/Grasshopper and RhinoCommon API (used to create elements)
    /// </summary>
    [Serializable]
    public class FEAModel : Interfaces.IDeepCloneable<FEAModel>
    {
        public NodeParser[] nodes;                  // Zero index always, -1 is undefined
        public NodeParser[] refNodes;               // Reference nodes to define initial reference position
        public ElementParser[] elements;            // Zero index always, -1 is undefined 
        public SupportParser[] supports;            // Support and appy a pre-displacement
        public LoadParser[] loads;                  // Point load assigned to nodes 
        public ReactionParser[] reactions;          // Response from analysis
        public ElementResultParser[] elements_results;     // Results from  analysis stored element-wise
        public NodeResultParser[] node_results;     // Results from  analysis stored node-wise
        /// <summary>
        /// elementGuids[i] is the UniqueId of the source element of elements[i].
        /// </summary>
        public Guid[] elementGuids;
        /// <summary>
        /// Passed by reference to each native call except Flattening.
        /// </summary>
        public double max_displacement;
        public double[] gravity;
        public string Name { get; set; }
        /// <summary>
        /// Element counts per family: [0] trusses, [1] membranes, [2] beams of both node counts;
        /// elements of any other class are not counted.
        /// </summary>
        public int[] Nelem;
        /// <summary>
        /// Taken from the lists built in FEAModel(Model) and passed to the native calls next to
        /// their arrays.
        /// </summary>
        public int Nnodes, Nrefnodes, Nsup, Nload; 

        /// <summary>
        /// Arrays inside each record are shared, not copied, so writing into a clone's node or
        /// result arrays also changes the source model.
        /// </summary>
        public FEAModel DeepClone() => new FEAModel()
        {
            // Complex types
            nodes = nodes.Select(x => new NodeParser(x.node_id, x.coord, x.have_rotation)).ToArray(),
            refNodes = refNodes.Select(x => new NodeParser(x.node_id, x.coord, x.have_rotation)).ToArray(),
            elements = elements.Select(x => new ElementParser(x.node_ids, x.refnode_ids, x.element_id, x.initial_stress, x.material, x.cross_section, x.element_data, x.element_options, x.type)).ToArray(),
            supports = supports.Select(x => new SupportParser(x.node_id, x.conditions.Select(a => Convert.ToBoolean(a)).ToArray(), x.pre_displacement, x.support_plane, x.activate_plane)).ToArray(),
            loads = loads.Select(x => new LoadParser(x.node_id, x.force_load, x.moment_load)).ToArray(),
            reactions = reactions.Select(x => new ReactionParser(x.node_id, x.reactions)).ToArray(),
            elements_results = elements_results.Select(x => new ElementResultParser(x.element_id, x.stresses, x.strains)).ToArray(),
            node_results = node_results.Select(x => new NodeResultParser(x.node_id, x.current_coord, x.displacement, x.rotation)).ToArray(),
            elementGuids = elementGuids.ToArray(),

            // Basic types
            max_displacement = max_displacement,
            gravity = gravity,
            Nelem = Nelem,
            Nnodes = Nnodes,
            Nrefnodes = Nrefnodes,
            Nsup = Nsup,
            Nload = Nload,
            Name = Name,
        };

        /// <summary>
        /// Default empty model
        /// </summary>
        public FEAModel() { }

        /// <summary>
        /// Builds every array from model in one pass. It first sorts model.supports by Index in
        /// place, so the caller's list is reordered too, and supports and reactions then follow
        /// ascending node Index.
        /// </summary>
        public FEAModel(Model model)
        {
            Name = model.Name;
            // Supports order
            model.supports.Sort((a, b) => a.Index.CompareTo(b.Index));

            var nodes = new List<NodeParser>();
            var refnodes = new List<NodeParser>();
            var elements = new List<ElementParser>();
            var supports = new List<SupportParser>();
            var loads = new List<LoadParser>();
            var nodeResults = new List<NodeResultParser>();
            var elementResults = new List<ElementResultParser>();
            var reactions = new List<ReactionParser>();
            var guids = new List<Guid>();
            Nelem = new int[3];
            // One zero array shared by every node result's displacement and rotation.
            var undefined = new double[3] { 0, 0, 0 };

            
            // Nodes of model
            foreach (var item in model.nodes)
            {
                // The same coord array is referenced by the node record and its result record, so
                // changing entries through one also changes the other.
                var coord = new double[] { item.Point.X, item.Point.Y, item.Point.Z };
                nodes.Add(new NodeParser(item.Index, coord, item.haveRot));
                nodeResults.Add(new NodeResultParser(item.Index, coord, undefined, undefined));
            }
            this.nodes = nodes.ToArray();
            this.node_results = nodeResults.ToArray();

            // Reference nodes
            foreach (var item in model.refNodes)
            {
                var coord = new double[] { item.Point.X, item.Point.Y, item.Point.Z };
                refnodes.Add(new NodeParser(item.Index, coord, item.haveRot));
            }
            this.refNodes = refnodes.ToArray();

            // Ids follow the enumeration order of model.elements.Values, starting at 0.
            int elementId = 0;
            // One 18-entry zero array shared by every element result and every reaction; its
            // length exceeds the 12 result slots and 6 reaction slots declared by SizeConst.
            double[] undef = new double[18];
            foreach (var item in model.elements.Values)
            {
                // An element that matches none of the three branches keeps these empty arrays and
                // type -1. It still gets an id, a Guid and a result entry, but is not counted in
                // Nelem.
                int[] nodeIds = new int[0];
                // Only membranes overwrite this; trusses and beams keep {0, 0, 0}.
                int[] nodeRefIds = new int[3];
                double[] prestress = new double[0];
                double[] material = new double[0];
                double[] crossSection = new double[0];
                double[] elementData = new double[0];
                int[] elementOptions = new int[0];
                int type = -1;

                // Truss
                if (item is Elements.Truss truss)
                {
                    // Trusses pad to four node slots with 0, e.g. nodes 5 and 9 give {5, 9, 0, 0}.
                    nodeIds = new int[] { truss.Nodes[0].Index, truss.Nodes[1].Index, 0, 0 };
                    prestress = new double[] { truss.initial_stress, 0, 0 };
                    // The cast throws InvalidCastException if the material is not an IsoMaterial;
                    // the beam branch casts the same way.
                    var mat = (Materials.IsoMaterial)truss.Material;
                    material = new double[] { mat.E, mat.pk, 0, 0, 0, 0 };
                    crossSection = new double[] { truss.CrossSection.A, 0, 0, 0 };
                    elementData = new double[3];
                    elementOptions = new int[] { truss.type, 0, 0 };
                    type = 0;

                    Nelem[0]++;
                }
                // Membrane
                else if (item is Elements.Membrane membrane)
                {
                    // Takes however many nodes the membrane has; only three-node lists are padded
                    // below.
                    nodeIds = membrane.Nodes.Select(x => x.Index).ToArray();
                    prestress = membrane.initial_stress;
                    // mod in element_data tells the solver which layout the material values use: 0
                    // isotropic, 1 orthotropic.
                    int mod = 0;
                    // A material that is neither IsoMaterial nor OrthoMaterial leaves material
                    // empty and mod at 0.
                    switch (membrane.Material)
                    {
                        case Materials.IsoMaterial mat:
                            material = new double[] { mat.E, mat.mi, 0, 0, 0, mat.pk };
                            break;
                        case Materials.OrthoMaterial mat:
                            material = new double[] { mat.E1, mat.f1k, mat.E2, mat.f2k, mat.G, mat.pk };
                            mod = 1;
                            break;
                        default:
                            break;
                    }
                    crossSection = new double[] { membrane.thickness, 0, 0, 0 };
                    // Packs {fiber_angle, pressure, mod}.
                    elementData = new double[] { membrane.fiber_angle, membrane.pressure, mod };
                    elementOptions = new int[] { membrane.wrinkle_active ? 1 : 0, 0, 0 };

                    // Triangles get -1 in the fourth slot, e.g. {3, 7, 8} becomes {3, 7, 8, -1};
                    // other lengths pass unchanged.
                    if (nodeIds.Length == 3)
                        nodeIds = new int[] { nodeIds[0], nodeIds[1], nodeIds[2], -1 };
                    // A membrane of a patch with no strips has no reference nodes: -1 keeps its own
                    // geometry as the reference.
                    nodeRefIds = membrane.RefNodes.Length > 0 ? membrane.RefNodes.Select(x => x.Index).ToArray() : new[] { -1, -1, -1 };

                    Nelem[1]++;
                    type = 1;
                }
                // Beam
                else if (item is Elements.Beam beam)
                {
                    // Beams start from four -1 slots filled from the front, so a two-node beam on
                    // nodes 2 and 6 gives {2, 6, -1, -1}; more than four nodes would throw
                    // IndexOutOfRangeException.
                    nodeIds = Enumerable.Repeat(-1, 4).ToArray();
                    for (int i = 0; i < beam.Nodes.Length; i++)
                    {
                        nodeIds[i] = beam.Nodes[i].Index;
                    }
                    prestress = new double[] { beam.S0, 0, 0 };
                    var mat = (Materials.IsoMaterial)beam.Material;
                    material = new double[] { mat.E, mat.G, 0, 0, 0, 0 };
                    crossSection = new double[] { beam.CrossSection.A, beam.CrossSection.Iy, beam.CrossSection.Iz, beam.CrossSection.It };
                    elementData = new double[] { beam.z_orientation.X, beam.z_orientation.Y, beam.z_orientation.Z };
                    elementOptions = new int[] { 0, 0, 0 };

                    // A three-node beam gets type 2; any other node count gets type 3.
                    type = beam.Nodes.Length == 3 ? 2 : 3;
                    Nelem[2]++;
                }

                guids.Add(item.UniqueId);

                // refNodes here is the field filled above, not the local list. Any reference node
                // in the model selects the constructor with separate reference ids; otherwise
                // refnode_ids reuses nodeIds.
                if (refNodes.Length != 0)
                    elements.Add(new ElementParser(nodeIds, nodeRefIds, elementId, prestress, material, crossSection, elementData, elementOptions, type));
                else
                    elements.Add(new ElementParser(nodeIds, elementId, prestress, material, crossSection, elementData, elementOptions, type));
                elementResults.Add(new ElementResultParser(elementId, undef, undef));

                elementId++;
            }
            this.elements = elements.ToArray();
            this.elements_results = elementResults.ToArray();
            this.elementGuids = guids.ToArray();

            // Point supports
            foreach (var item in model.supports)
            {
                var imposedDisp = new double[] { item.Displacement.X, item.Displacement.Y, item.Displacement.Z };

                // Plane specification
                bool hasPlane = !item.plane.Equals(Rhino.Geometry.Plane.WorldXY); // As far i know, this is the faster way
                var axis = new double[] { item.plane.XAxis.X, item.plane.XAxis.Y, item.plane.XAxis.Z, item.plane.YAxis.X, item.plane.YAxis.Y, item.plane.YAxis.Z, item.plane.ZAxis.X, item.plane.ZAxis.Y, item.plane.ZAxis.Z };
                supports.Add(new SupportParser(item.Index, item.constraint, imposedDisp, axis, hasPlane));
                // One reaction per support, in the same sorted order as supports.
                reactions.Add(new ReactionParser(item.Index, undef));
            }
            this.supports = supports.ToArray();
            this.reactions = reactions.ToArray();

            // Loads
            foreach (var item in model.pointloads)
            {
                var force = new double[] { item.load.X, item.load.Y, item.load.Z };
                var moment = new double[] { item.moment.X, item.moment.Y, item.moment.Z };
                // Each load refers to its node by Index; several loads on one node stay separate
                // entries.
                loads.Add(new LoadParser(item.node.Index, force, moment));
            }
            this.loads = loads.ToArray();
            this.Nnodes = nodes.Count;
            this.Nrefnodes = refnodes.Count;
            // Counts come from the local lists, so they always equal the lengths of the arrays
            // just assigned.
            this.Nsup = supports.Count; this.Nload = loads.Count;

            // Gravity
            this.gravity = new double[] { model.gravity.X, model.gravity.Y, model.gravity.Z };
        }

        /// <summary>
        /// Perform form-finding procedure
        /// </summary>
        /// <param name="options"></param>
        public void FormFinding(ref OptionsParser options)
        {
            // Arguments are positional and must follow the order of the
            // UnsafeNativeMethods.FormFinding declaration; this call passes nodes but neither
            // refNodes nor Name.
            BATS.Misc.UnsafeNativeMethods.FormFinding(
                elements,
                nodes,
                supports,
                loads,
                gravity,
                ref options,
                Nelem,
                Nsup,
                Nnodes,
                Nload,
                elements_results,
                reactions,
                node_results,
                ref max_displacement);
        }

        /// <summary>
        /// Perfom a model analysis
        /// </summary>
        /// <param name="options"></param>
        public void Analysis(ref OptionsParser options)
        {
            // Takes Name first, then the same arrays and counts as FormFinding.
            BATS.Misc.UnsafeNativeMethods.Analize(
                Name,
                elements,
                nodes,
                supports,
                loads,
                gravity,
                ref options,
                Nelem,
                Nsup,
                Nnodes,
                Nload,
                elements_results,
                reactions,
                node_results,
                ref max_displacement);
        }

        /// <summary>
        /// Perfom a model analysis using reference nodes
        /// </summary>
        /// <param name="options"></param>
        public void AnalysisWithRef(ref OptionsParser options)
        {
            // Adds refNodes before nodes and passes Nrefnodes between Nsup and Nnodes.
            BATS.Misc.UnsafeNativeMethods.AnalizeWithRef(
                Name,
                elements,
                refNodes,
                nodes,
                supports,
                loads,
                gravity,
                ref options,
                Nelem,
                Nsup,
                Nrefnodes,
                Nnodes,
                Nload,
                elements_results,
                reactions,
                node_results,
                ref max_displacement);
        }

        /// <summary>
        /// Perform a model flattening
        /// </summary>
        /// <param name="options"></param>
        public void Flattening(ref OptionsParser options)
        {
            // Passes no loads, gravity, reactions or max_displacement, and puts Nnodes before
            // Nrefnodes, the reverse of AnalysisWithRef.
            BATS.Misc.UnsafeNativeMethods.Flattening(
                Name,
                elements,
                refNodes,
                nodes,
                supports,
                ref options,
                Nelem,
                Nsup,
                Nnodes,
                Nrefnodes,
                elements_results,
                node_results);
        }
    }
}
