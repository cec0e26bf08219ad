using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BATS.CrosSec;
using BATS.Elements;
using BATS.Enums;
using BATS.Exceptions;
using BATS.Interfaces;
using BATS.Materials;
using BATS.Misc;
using Rhino.Geometry;
using Rhino.Collections;

namespace BATS
{
    /// <summary>
    /// Model of the studied structure.
    /// </summary>
    [Serializable]
    public class Model : IDeepCloneable<Model>
    {
        #region Params

        #region Model data.

        /// <summary>
        /// List of all elements.
        /// </summary>
        public Dictionary<Guid, Element> elements = new Dictionary<Guid, Element>();

        /// <summary>
        /// List of all cross-sections by name.
        /// </summary>
        public Dictionary<string, CroSec> crosecs = new Dictionary<string, CroSec>();

        /// <summary>
        /// List of all nodes.
        /// </summary>
        public List<Node> nodes = new List<Node>();

        /// <summary>
        /// List of reference nodes.
        /// </summary>
        public List<Node> refNodes = new List<Node>();

        /// <summary>
        /// List of all materials by name.
        /// </summary>
        public Dictionary<string, Material> materials = new Dictionary<string, Material>();

        /// <summary>
        /// Gravity applied to model.
        /// </summary>
        public Vector3d gravity;

        /// <summary>
        /// List of all point loads
        /// </summary>
        public List<PLoad> pointloads = new List<PLoad>();

        /// <summary>
        /// List of all supports.
        /// </summary>
        public List<Supp> supports = new List<Supp>();

        /// <summary>
        /// If false, model is in the reference configuration.
        /// If true, model is in the current configuration.
        /// </summary>
        public bool config;

        /// <summary>
        /// Number of RequestedMeshType Meshes created by user.
        /// </summary>
        public int n_mesh;

        /// <summary>
        /// Model tolerance.
        /// </summary>
        public double tol;

        /// <summary>
        /// Indicates is the model is solved.
        /// </summary>
        public bool Solved;

        /// <summary>
        /// Object name.
        /// </summary>
        public string Name;

        /// <summary>
        /// FEA Model.
        /// </summary>
        public FEAModel fea_model;

        #endregion

        #region Generate HD mesh.

        #region HD Mesh parameters.

        /// <summary>
        /// Membrane patches by id.
        /// </summary>
        public Dictionary<Guid, MembranePatch> membranePatches = new Dictionary<Guid, MembranePatch>();

        /// <summary>
        /// Linear patches by id.
        /// </summary>
        public Dictionary<Guid, LinearPatch> linearPatches = new Dictionary<Guid, LinearPatch>();


        /// <summary>
        /// Mesh of the final model in the current configuration.
        /// </summary>
        public Mesh modelMesh = new Mesh();

        #endregion


        #endregion

        #region Display colors.

        /// <summary>
        /// Color gradient used to display results.
        /// </summary>
        private readonly List<Color> DisplayColors = new List<Color>()
        {
            Color.FromArgb(49, 54, 149),
            Color.FromArgb(69, 117, 180),
            Color.FromArgb(116, 173, 209),
            Color.FromArgb(171, 217, 233),
            Color.FromArgb(224, 243, 248),
            Color.FromArgb(255, 255, 191),
            Color.FromArgb(254, 224, 144),
            Color.FromArgb(253, 174, 97),
            Color.FromArgb(244, 109, 67),
            Color.FromArgb(215, 48, 39),
            Color.FromArgb(165, 0, 38)
        };

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Empty model.
        /// </summary>
        public Model()
        {
        }

        /// <summary>
        /// Creates a model from patches, gravity, point loads and supports.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="gravity"></param>
        /// <param name="pointload"></param>
        /// <param name="supports"></param>
        /// <param name="t"></param>
        public Model(List<Element> elements, Vector3d gravity, List<PLoad> pointload, List<Supp> supports, double t)
        {
            membranePatches = elements.OfType<MembranePatch>().ToDictionary(x => x.UniqueId, x => x);
            linearPatches = elements.OfType<LinearPatch>().ToDictionary(x => x.UniqueId, x => x);
            this.gravity = new Vector3d(gravity);
            pointloads = new List<PLoad>(pointload);
            this.supports = new List<Supp>(supports);
            config = false;
            tol = t;
        }

        /// <summary>
        /// Creates a model from patches, nodes, gravity, point loads and supports.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="crosec"></param>
        /// <param name="nodes"></param>
        /// <param name="materials"></param>
        /// <param name="gravity"></param>
        /// <param name="pointload"></param>
        /// <param name="supports"></param>
        public Model(List<Element> elements, List<CroSec> crosec, List<Node> nodes, List<Material> materials, Vector3d gravity, List<PLoad> pointload, List<Supp> supports)
        {
            membranePatches = elements.OfType<MembranePatch>().ToDictionary(x => x.UniqueId, x => x);
            linearPatches = elements.OfType<LinearPatch>().ToDictionary(x => x.UniqueId, x => x);
            this.nodes = new List<Node>(nodes);
            this.gravity = new Vector3d(gravity);
            pointloads = new List<PLoad>(pointload);
            this.supports = new List<Supp>(supports);
            config = false;
        }

        /// <summary>
        /// Creates a model from the results of a solved FEA model.
        /// </summary>
        /// <param name="fea"></param>
        /// <param name="refmodel"></param>
        public Model(FEAModel fea, Model refmodel)
        {
            Name = fea.Name;
            membranePatches = refmodel.membranePatches;
            linearPatches = refmodel.linearPatches;
            fea_model = fea;
            crosecs = new Dictionary<string, CroSec>(refmodel.crosecs);
            materials = new Dictionary<string, Material>(refmodel.materials);
            gravity = refmodel.gravity;
            pointloads = new List<PLoad>(refmodel.pointloads);
            // The list is new, but it holds the same Node objects as refmodel, so the coordinates
            // set below also change the nodes of refmodel.
            nodes = new List<Node>(refmodel.nodes);
            config = refmodel.config;
            tol = refmodel.tol;

            //Nodal results.
            for (int c = 0; c < refmodel.nodes.Count; c++)
            {
                // Node results are matched by position, so fea.node_results must follow the order
                // of refmodel.nodes.
                nodes[c].setCoord(fea.node_results[c].current_coord);
                nodes[c].setDisplacement(fea.node_results[c].displacement);
                nodes[c].setRotation(fea.node_results[c].rotation);
            }

            //Supports and reactions.
            supports = new List<Supp>(refmodel.supports);
            foreach (Supp sup in refmodel.supports)
            {
                // The prescribed displacement is folded into the support position and then
                // cleared, so it is not applied a second time on a later solve.
                sup.Point = sup.Point + sup.Displacement;
                sup.Displacement = Vector3d.Zero;
            }
            for (int g = 0; g < refmodel.supports.Count; g++)
            {
                // Reactions are matched to supports by position, so fea.reactions must follow the
                // order of refmodel.supports.
                supports[g].SetReactions(fea.reactions[g].reactions);
            }

            //Element results.
            elements = new Dictionary<Guid, Element>(refmodel.elements);
            // Each iteration changes only the properties of its own element and never adds or
            // removes dictionary entries, so the loop bodies do not write to the same data.
            Parallel.For(0, refmodel.elements.Count, i =>
            {
                Guid guid = fea.elementGuids[i];
                // This swaps the element's node references for the nodes of this model, matched by
                // Index, so the element picks up the coordinates and displacements set above.
                elements[guid].Nodes = elements[guid].Nodes.Select(x => nodes[x.Index]).ToArray();
                var results = fea.elements_results[i];

                switch (elements[guid])
                {
                    case Truss truss:
                        truss.stress = results.stresses[0];
                        // Axial force is stress times area. For example, a stress of 200 on an
                        // area of 0.5 gives a normal force of 100.
                        truss.normal_force = truss.stress * truss.CrossSection.A;
                        truss.strain = results.strains[0];
                        break;

                    case Membrane membrane:
                        // Only the first three components are kept, the in-plane stress and strain
                        // of the membrane. UpdateElement then works from them.
                        membrane.stress = results.stresses.Take(3).ToArray();
                        membrane.strain = results.strains.Take(3).ToArray();
                        membrane.UpdateElement();
                        break;

                    // Beam results hold 12 values per element: 0-2 normal force at the first Gauss
                    // point, 3-5 moment there, 6-8 normal force at the second, 9-11 moment there;
                    // a 2-node beam has its mid-length values in both. Strains and curvatures use
                    // the same layout.
                    case Beam beam:
                        beam.Normal = new Vector3d[]
                        {
                            MathUtils.ToVector3d(results.stresses.Take(3).ToArray()),
                            MathUtils.ToVector3d(results.stresses.Skip(6).Take(3).ToArray())
                        };
                        beam.Moment = new Vector3d[]
                        {
                            MathUtils.ToVector3d(results.stresses.Skip(3).Take(3).ToArray()),
                            MathUtils.ToVector3d(results.stresses.Skip(9).Take(3).ToArray())
                        };
                        beam.Strain = new Vector3d[]
                        {
                            MathUtils.ToVector3d(results.strains.Take(3).ToArray()),
                            MathUtils.ToVector3d(results.strains.Skip(6).Take(3).ToArray())
                        };
                        beam.Curvature = new Vector3d[]
                        {
                            MathUtils.ToVector3d(results.strains.Skip(3).Take(3).ToArray()),
                            MathUtils.ToVector3d(results.strains.Skip(9).Take(3).ToArray())
                        };
                        break;

                    default:
                        break;
                }
            });

            //Update elements of the linear patches.
            foreach (LinearPatch patch in linearPatches.Values)
            {
                for (int p = 0; p < patch.elements.Length; p++)
                {
                    // The patch keeps references to its elements. They are replaced by the
                    // instances held in this model's dictionary, which carry the results.
                    patch.elements[p] = elements[patch.elements[p].UniqueId];
                }

                if (patch is TrussPatch trussPatch)
                {
                    foreach (Truss truss in trussPatch.Trusses)
                    {
                        truss.stress = ((Truss)elements[truss.UniqueId]).stress;
                    }
                }
            }

            //Nodal stresses weighted by the membrane areas.
            nodes.ForEach(node => node.NodalStress = new double[3]);
            double[] nodalArea = new double[nodes.Count];
            foreach (Membrane membrane in elements.Values.OfType<Membrane>())
            {
                foreach (Node node in membrane.Nodes)
                {
                    nodalArea[node.Index] += membrane.area;
                    for (int k = 0; k < 3; k++)
                    {
                        nodes[node.Index].NodalStress[k] += membrane.stress[k] * membrane.area;
                    }
                }
            }
            nodes.ForEach(node =>
            {
                for (int k = 0; k < 3; k++)
                {
                    // The accumulated sum is divided by the total membrane area gathered for that
                    // node; a node no membrane touches keeps zero stress.
                    if (nodalArea[node.Index] > 0) node.NodalStress[k] /= nodalArea[node.Index];
                }
            });

            n_mesh = refmodel.n_mesh;
        }

        #endregion

        #region AUXILIAR METHODS

        #region Mesh Visualization

        /// <summary>
        /// Calculates the mesh of the membrane patches.
        /// </summary>
        public List<MembranePatch> GetMembraneMeshes()
        {
            List<Membrane> membranes = elements.Values.OfType<Membrane>().ToList();

            foreach (KeyValuePair<Guid, MembranePatch> keyValuePair in membranePatches)
            {
                //Get Membrane Elements for that specific Patch.
                List<Membrane> patchMembranes = membranes.Where(x => x.PatchId == keyValuePair.Key).ToList();

                Mesh m = new Mesh();
                // Every model node is added as a vertex, so a node's Index is also its vertex
                // index in each patch mesh. Unused vertices stay in the mesh until they are
                // culled.
                foreach (Node node in nodes) m.Vertices.Add(node.Point);

                foreach (Membrane membrane in patchMembranes)
                {
                    // Only faces with 3 or 4 nodes are added. A membrane with any other node count
                    // is left out of the mesh.
                    if (membrane.Nodes.Length == 3)
                        m.Faces.AddFace(membrane.Nodes[0].Index, membrane.Nodes[1].Index, membrane.Nodes[2].Index);
                    else if (membrane.Nodes.Length == 4)
                        m.Faces.AddFace(
                            membrane.Nodes[0].Index,
                            membrane.Nodes[1].Index,
                            membrane.Nodes[2].Index,
                            membrane.Nodes[3].Index
                        );
                }

                keyValuePair.Value.mesh = m;
            }

            return membranePatches.Values.ToList();
        }

        /// <summary>
        /// Generates a colored mesh based on the parameters.
        /// </summary>
        /// <param name="resultType"></param>
        /// <param name="displayMode"></param>
        /// <param name="legend"></param>
        /// <param name="thresshold"></param>
        /// <param name="wrinklingTolerance"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public Mesh DisplayMembranesMesh(MembraneResultType resultType, DisplayMode displayMode,
            out Tuple<List<Color>, List<string>> legend, Interval thresshold, double wrinklingTolerance = 0.001,
            double maxValue = 0)
        {
            Mesh mesh;
            legend = new Tuple<List<Color>, List<string>>(new List<Color>(), new List<string>());
            Mesh allMesh = new Mesh();

            //if no result (None) -> just print the final model mesh.
            if (resultType == MembraneResultType.None)
            {
                foreach (Mesh m in GetMembraneMeshes().Select(x => x.mesh))
                {
                    allMesh.Append(m);
                }
                // The patch meshes overlap at shared nodes. Combining identical vertices and
                // culling unused ones gives a single connected mesh.
                allMesh.HealNakedEdges(this.tol);
                allMesh.Vertices.CombineIdentical(true, true);
                allMesh.Vertices.CullUnused();
                allMesh.Normals.ComputeNormals();
                allMesh.FaceNormals.ComputeFaceNormals();

                return allMesh;
            }

            // With None already handled above, only the nodal and element-wise modes are
            // accepted. Any other display mode throws.
            switch (displayMode) //visualize element stresses or results.
            {
                case DisplayMode.NodalStress:
                    mesh = DisplayMeshNodeWise(resultType, out legend, maxValue);
                    break;
                case DisplayMode.ElementStress:
                    mesh = DisplayMeshElementWise(resultType, out legend, thresshold, wrinklingTolerance, maxValue);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return mesh;
        }

        /// <summary>
        /// Generates a colored mesh for the beam elements.
        /// </summary>
        /// <param name="directionEnum"></param>
        /// <param name="resultEnum"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public Mesh DisplayBeamMesh(Direction directionEnum, Result resultEnum, double maxValue = 0)
        {
            List<BeamPatch> patchs = linearPatches.Values.OfType<BeamPatch>().ToList();

            //Gets the list with all values for that direction... AllValues for moments and forces;

            #region Get colored mesh values.

            List<double[]> allValues =
                patchs.Select(bP => DisplayUtils.ColoredMeshPatchValues(bP, directionEnum, resultEnum)).ToList();

            #endregion

            #region Colored min and max Values through all elements or a selected.

            //SelectMany = flattern the list of lists into one list.
            //Min = orderby... first() but more performatic (does not sort the values in order to find min and max).
            List<double> allValuesList = allValues.SelectMany(a => a).ToList();
            // A maxValue of 0 means the largest computed value is used as the upper bound. Min and
            // Max need at least one value, so this needs at least one patch with values.
            Interval thressholds = new Interval(allValuesList.Min(), maxValue == 0 ? allValuesList.Max() : maxValue);

            #endregion

            #region Colored Mesh

            Mesh coloredMesh = new Mesh();
            for (int i = 0; i < allValues.Count; i++)
            {
                BeamPatch patch = patchs[i];
                Mesh m = DisplayUtils.ColoredMeshFromPatch(patch, allValues[i], patch.CrossSection, thressholds, 1);
                coloredMesh.Append(m);
            }

            #endregion

            return coloredMesh;
        }

        /// <summary>
        /// Generates a colored mesh for the truss elements.
        /// </summary>
        /// <param name="resultEnum"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public Mesh DisplayTrussMesh(Result resultEnum, double maxValue = 0)
        {
            List<TrussPatch> patchs = linearPatches.Values.OfType<TrussPatch>().ToList();

            //Gets the list with all values for that direction... AllValues for moments and forces;

            #region Get colored mesh values.

            List<double[]> allValues = patchs.Select(bP => DisplayUtils.ColoredTrussMeshPatchValues(bP, Direction.All, resultEnum)).ToList();

            #endregion

            #region Colored min and max Values through all elements or a selected.

            //SelectMany = flattern the list of lists into one list.
            //Min = orderby... first() but more performatic (does not sort the values in order to find min and max).
            List<double> allValuesList = allValues.SelectMany(a => a).ToList();
            // A maxValue of 0 means the largest computed value is used as the upper bound. Min and
            // Max need at least one value, so this needs at least one truss patch with values.
            Interval thressholds = new Interval(allValuesList.Min(), maxValue == 0 ? allValuesList.Max() : maxValue);

            #endregion

            #region Colored Mesh

            Mesh coloredMesh = new Mesh();
            for (int i = 0; i < allValues.Count; i++)
            {
                TrussPatch patch = patchs[i];
                Mesh m = DisplayUtils.ColoredMeshFromPatch(patch, allValues[i], patch.CrossSection, thressholds, 1);
                coloredMesh.Append(m);
            }

            #endregion

            return coloredMesh;
        }

        /// <summary>
        /// Calculates the wrinkling values for a list of membranes.
        /// </summary>
        /// <param name="membranes"></param>
        /// <param name="wrinklingTolerance"></param>
        /// <returns></returns>
        private List<double> WrinklingValues(List<Membrane> membranes, double wrinklingTolerance)
        {
            List<double> vals = new List<double>();
            foreach (Membrane membrane in membranes)
            {

                // principal_stress[0] is compared first. If it is at or below the tolerance, the
                // membrane counts as slack. If only principal_stress[1] is at or below it, the
                // membrane counts as wrinkled.
                if (membrane.principal_stress[0] <= wrinklingTolerance)
                    vals.Add(2.0); //Slackened
                else if (membrane.principal_stress[1] <= wrinklingTolerance)
                    vals.Add(1.0); //Wrinkled
                else vals.Add(0.0); //Taut
            }

            return vals;
        }

        /// <summary>
        /// Gets color given wrinkling value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private Color GetWrinklingColor(double value)
        {
            // The codes 0, 1 and 2 come from WrinklingValues. Any value other than 1 or 2 is drawn
            // as taut.
            switch (value)
            {
                case 1.0:
                    return Color.LightGray;
                case 2.0:
                    return Color.DarkGray;
                default:
                    return Color.WhiteSmoke;
            }
        }

        /// <summary>
        /// Displays all membranes colored.
        /// </summary>
        /// <param name="resultType"></param>
        /// <param name="legend"></param>
        /// <param name="thresshold"></param>
        /// <param name="wrinklingTolerance"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private Mesh DisplayMeshElementWise(MembraneResultType resultType, out Tuple<List<Color>, List<string>> legend, Interval thresshold, double wrinklingTolerance = 0.001, double maxValue = 0)
        {
            //Outputs
            legend = new Tuple<List<Color>, List<string>>(new List<Color>(), new List<string>());
            Mesh m = new Mesh();

            List<Membrane> membranes = elements.Values.OfType<Membrane>().ToList();
            if (membranes.Count == 0) return m;

            //Values to Color
            List<double> vals;
            switch (resultType)
            {
                case MembraneResultType.FirstPrincipalStress:
                    vals = membranes.Select(x => x.principal_stress[0]).ToList();
                    break;
                case MembraneResultType.SecondPrincipalStress:
                    vals = membranes.Select(x => x.principal_stress[1]).ToList();
                    break;
                case MembraneResultType.PrincipalStressRatio:
                    vals = membranes.Select(x => x.principal_stress[0] / x.principal_stress[1]).ToList();
                    break;
                case MembraneResultType.Wrinkling:
                    vals = WrinklingValues(membranes, wrinklingTolerance);
                    break;
                default:
                    throw new BATSInvalidOperationException("ResultType not existent");
            }

            //Assure numbers.
            for (int k = 0; k < membranes.Count; k++)
            {
                // The stress ratio can be NaN, for example when both principal stresses are zero.
                // Such values are set to 0 so that Min, Max and the colour mapping still work.
                if (Double.IsNaN(vals[k]))
                    vals[k] = 0;
            }

            //Values thresshold.
            double minDv = vals.Min();
            double maxDv = vals.Max();

            // The threshold interval holds fractions of the data range. For example, with data
            // from 2 to 12 and an interval of 0.1 to 0.9, the colours span 3 to 11.
            double minV = minDv + thresshold.T0 * (maxDv - minDv);
            double maxV = minDv + thresshold.T1 * (maxDv - minDv);

            //Color Legend
            legend = GetLegend(minV, maxV, TrialHandler.IsTrialActive ? 3 : 10);

            //Wrinkling Values and legends
            if (MembraneResultType.Wrinkling == resultType)
            {
                //Value simplification:
                minV = 0.0;
                // Wrinkling codes are drawn as flat categories. They are not normalised, and this
                // legend replaces the numeric one.
                maxV = 2.0;
                // The colours run in reverse, as GetLegend's do, since the views reverse them.
                legend = new Tuple<List<Color>, List<string>>(
                    new List<Color>() { Color.DarkGray, Color.LightGray, Color.WhiteSmoke },
                    new List<string> { "Taut", "Wrinkled", "Slackened" }
                    );
            }
            else
                vals = vals.Select(x => (x - minV) / (maxV - minV)).ToList();



            //Iterators
            int j = 0, i = 0;
            List<Color> colors = new List<Color>();

            foreach (Membrane membrane in membranes)
            {
                Color col = resultType == MembraneResultType.Wrinkling
                    ? GetWrinklingColor(vals[i])
                    : DisplayUtils.colorInterpolation(DisplayColors, vals[i]);

                for (int k = 0; k < membrane.Nodes.Length; k++)
                {
                    // Each membrane gets its own copies of its vertices, so every face takes one
                    // flat colour and vertex indexes run in steps of j.
                    m.Vertices.Add(membrane.Nodes[k].Point);
                    colors.Add(col);
                }

                if (membrane.Nodes.Length == 3)
                {
                    // Faces are numbered by the running vertex counter j, not by node Index,
                    // because the vertices were duplicated above.
                    m.Faces.AddFace(j, j + 1, j + 2);
                    j += 3;
                }
                if (membrane.Nodes.Length == 4)
                {
                    m.Faces.AddFace(j, j + 1, j + 2, j + 3);
                    j += 4;
                }

                i++;
            }

            Color[] colorsArr = colors.ToArray();

            m.VertexColors.SetColors(colorsArr);

            return m;
        }

        /// <summary>
        /// Displays all membranes colored.
        /// </summary>
        /// <param name="resultType"></param>
        /// <param name="legend"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private Mesh DisplayMeshNodeWise(MembraneResultType resultType, out Tuple<List<Color>, List<string>> legend, double maxValue = 0)
        {
            legend = new Tuple<List<Color>, List<string>>(new List<Color>(), new List<string>());
            Mesh m = new Mesh();

            List<Membrane> membranes = elements.Values.OfType<Membrane>().ToList();
            if (membranes.Count == 0) return m;

            List<double> vals;

            switch (resultType)
            {
                case MembraneResultType.FirstPrincipalStress:
                    vals = nodes.Select(x => x.NodalPrincipalStresses[0]).ToList();
                    break;
                case MembraneResultType.SecondPrincipalStress:
                    vals = nodes.Select(x => x.NodalPrincipalStresses[1]).ToList();
                    break;
                case MembraneResultType.PrincipalStressRatio:
                    vals = nodes.Select(x => x.NodalPrincipalStresses[0] / x.NodalPrincipalStresses[1]).ToList();
                    break;
                case MembraneResultType.Displacement:
                    vals = nodes.Select(x => x.Displacement.Length).ToList();
                    break;
                default:
                    throw new BATSInvalidOperationException("ResultType not existent");
            }

            //Values thresshold.
            var minVal = vals.Min();
            // A maxValue of 0 means the largest nodal value is used as the upper bound, or the
            // largest magnitude when any value is negative.
            var maxVal = (maxValue != 0) ? maxValue : minVal < 0 ? vals.Max(x => Math.Abs(x)) : vals.Max();
            // If any value is negative, the lower bound becomes -maxVal so that the scale is
            // symmetric.
            if (vals.Min() < 0)
                minVal = -maxVal;
            else
                minVal = vals.Min();

            //Legend values
            legend = GetLegend(minVal, maxVal, TrialHandler.IsTrialActive ? 3 : 10);

            //Value simplification:
            vals = vals.Select(x => (x - minVal) / (maxVal - minVal)).ToList();

            Color[] colors = new Color[nodes.Count];

            int j = 0;
            List<Color> cols = new List<Color>();

            foreach (Node node in nodes)
            {
                // Vertices follow the order of the nodes, so the node indexes can be used directly
                // as face indexes below.
                m.Vertices.Add(node.Point);
                cols.Add(DisplayUtils.colorInterpolation(DisplayColors, vals[j]));
                j++;
            }

            foreach (Membrane membrane in membranes)
            {
                MeshFace face;
                switch (membrane.Nodes.Length)
                {
                    case 3:
                        face = new MeshFace(membrane.Nodes[0].Index, membrane.Nodes[1].Index, membrane.Nodes[2].Index);
                        break;
                    case 4:
                        face = new MeshFace(membrane.Nodes[0].Index, membrane.Nodes[1].Index, membrane.Nodes[2].Index, membrane.Nodes[3].Index);
                        break;
                    default:
                        throw new Exception("Membrane elements should have 3 or 4 nodes");
                }

                m.Faces.AddFace(face);
            }
            colors = cols.ToArray();

            m.VertexColors.SetColors(colors);

            return m;
        }

        /// <summary>
        /// Gets Legends for Mesh according to 2 number boundaries and steps.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="steps"></param>
        /// <returns></returns>
        internal static Tuple<List<Color>, List<string>> GetLegend(double minValue, double maxValue, int steps = 20)
        {
            List<string> texts = new List<string>();
            List<Color> colors = new List<Color>();

            // There are steps+1 entries, covering both ends. For example, min 0, max 10 and 10
            // steps give the labels 0, 1, ..., 10.
            double text_step = (maxValue - minValue) / steps;

            double color_step = 1 / (double)steps;

            List<Color> colors_list = DisplayUtils.StandardColors;

            for (int i = 0; i <= steps; i++)
            {
                texts.Add((minValue + text_step * i).ToString());

                colors.Add(DisplayUtils.colorInterpolation(colors_list, color_step * i));
            }
            return new Tuple<List<Color>, List<string>>(colors, texts);
        }
        #endregion

        #region Auxiliar methods.
        /// <summary>
        /// Deep Clone of the Model.
        /// </summary>
        /// <returns></returns>
        public Model DeepClone()
        {
            // fea_model, Solved and modelMesh are not copied, so the clone has to be built and
            // solved again before results are read from it.
            Model model = new Model
            {
                // Copy membranes
                membranePatches = membranePatches.ToDictionary(x => x.Key, x => (MembranePatch)x.Value.DeepClone()),
                linearPatches = linearPatches.ToDictionary(x => x.Key, x => (LinearPatch)x.Value.DeepClone()),
                elements = elements.ToDictionary(x => x.Key, x => x.Value.DeepClone()),
                crosecs = crosecs.ToDictionary(x => x.Key, x => x.Value.DeepClone()),
                nodes = nodes.Select(e => e.DeepClone()).ToList(),
                refNodes = refNodes.Select(e => e.DeepClone()).ToList(),
                materials = materials.ToDictionary(x => x.Key, x => x.Value.DeepClone()),
                gravity = new Vector3d(this.gravity),
                pointloads = pointloads.Select(e => e.DeepClone()).ToList(),
                supports = supports.Select(e => (Supp)e.DeepClone()).ToList(),
                config = this.config,
                n_mesh = this.n_mesh,
                tol = this.tol,
                Name = this.Name
            };

            return model;
        }

        /// <summary>
        /// Gets all the vertices of a MeshFace.
        /// </summary>
        /// <param name="mf"></param>
        /// <returns></returns>
        private int[] VerticesfromFace(MeshFace mf)
        {
            int[] verts = new int[] { };

            if (mf.IsTriangle) verts = new int[] { mf.A, mf.B, mf.C };

            else if (mf.IsQuad) verts = new int[] { mf.A, mf.B, mf.C, mf.D };

            return verts;
        }


        public object Clone()
        {
            return this.DeepClone();
        }

        #region Compute Materials and Cross Sections

        /// <summary>
        /// Compute and add a material to the model.
        /// </summary>
        /// <param name="element"></param>
        public void ComputeMaterial(Element element)
        {
            // For use in Grasshopper, we need to use the same material.
            if (materials.ContainsKey(element.Material.name))
            {
                // A material name already in the model reuses the stored id, so elements with the
                // same name share one material entry.
                element.Material.id = materials[element.Material.name].id;
                return;
            }

            // New ids are the current count, so ids run 0, 1, 2, ... in the order the materials
            // are first seen.
            element.Material.id = materials.Count;
            materials.Add(element.Material.name, element.Material);
        }

        /// <summary>
        /// Compute and add a cross section to the model.
        /// </summary>
        /// <param name="element"></param>
        public void ComputeCrossSection(Element element)
        {
            // For use in Grasshopper, we need to use the same cross section.
            if (crosecs.ContainsKey(element.CrossSection.name))
            {
                // A cross-section name already in the model reuses the stored id.
                element.CrossSection.id = crosecs[element.CrossSection.name].id;
                return;
            }

            // New ids are the current count, so ids run 0, 1, 2, ... in the order the
            // cross-sections are first seen.
            element.CrossSection.id = crosecs.Count;
            crosecs.Add(element.CrossSection.name, element.CrossSection);
        }


        /// <summary>
        /// Compute and add materials to the model.
        /// </summary>
        public void ComputeMaterials()
        {
            foreach (Element element in elements.Values)
            {
                ComputeMaterial(element);
            }
        }

        /// <summary>
        /// Compute and add cross sections to the model.
        /// </summary>
        public void ComputeCrossSections()
        {
            foreach (Element element in elements.Values)
            {
                ComputeCrossSection(element);
            }
        }
        #endregion
        #endregion

        #region Solve&Control
        /// <summary>
        /// Build the model with all the nodes and the elements.
        /// </summary>
        public void BuildModel(bool stressMapping = false)
        {
            // Clear model, recompute if already exists.
            #region Reset model

            StressMapperNew mapper = new StressMapperNew(this.nodes, this.elements.Values.ToList(), this.tol);

            //Placeholder for visualization.
            Point3dList points = new Point3dList();
            #endregion
            // The mapper was created above, before this point, so it is given the nodes and
            // elements that existed before the clear.
            this.nodes.Clear();
            this.refNodes.Clear();
            this.elements.Clear();

            this.crosecs.Clear();
            this.materials.Clear();

            // needs to be zero for mesh creation of the model
            int id = 0;
            
            // Runs on the cleared element list, so no cross section is gathered: sections carry no
            // name to key them by.
            this.ComputeCrossSections();

            #region Define Membranes
            
            // Calculate Mesh from Nodes
            void MeshNodes()
            {
                List<MembranePatch> membranePatches = this.membranePatches.Values.ToList();

                this.n_mesh = membranePatches.Count();

                #region MembranePatches
                if (membranePatches.Count > 0)
                {
                    
                    // dictionary to save the ids to create the membranes later
                    Dictionary<Guid, int> membranElementIds = new Dictionary<Guid, int>();


                    Mesh mesh = new Mesh();

                    #region Create Mesh for all membranes and Configure membrane for Stress Mapping

                    // elementId counts faces in the order the meshes are appended, so it equals
                    // the face index in the combined mesh. That index is used later to find each
                    // element's vertices.
                    int elementId = 0;

                    foreach (MembranePatch membranePatch in membranePatches)
                    {
                        membranePatch.elementsIds.Clear();

                        #region Simplified Method

                        // A patch with no strips keeps its own mesh.
                        if (stressMapping && membranePatch.strips.Count > 0)
                        {
                            int stripIndex = 0;
                            foreach (MembraneStrip strip in membranePatch.strips)
                            {
                                // In stress mapping, each strip's in-place mesh stands for the
                                // patch, and each face becomes one membrane that carries its
                                // strip's local vertex indexes.
                                mesh.Append(strip.MeshInPlace);

                                // Computing Refnodes for plain mesh
                                int i = 0;
                                List<Node> stripNodes = new List<Node>();
                                foreach (Point3f point3F in strip.MeshInPlace.Vertices)
                                {
                                    Node node = new Node(point3F, i++);
                                    stripNodes.Add(node);
                                }


                                foreach (MeshFace meshFace in strip.MeshInPlace.Faces)
                                {
                                    Membrane membrane = new Membrane(
                                        membranePatch.Identifier,
                                        membranePatch.Material,
                                        membranePatch.CrossSection,
                                        membranePatch.initial_stress[0],
                                        membranePatch.initial_stress[1],
                                        membranePatch.director,
                                        elementId,
                                        membranePatch.pressure,
                                        membranePatch.wrinkle_active
                                        )
                                    { stripIndexes = VerticesfromFace(meshFace),strip_id = stripIndex };
                                    membranePatch.elementsIds.Add(membrane.UniqueId);
                                    membranElementIds.Add(membrane.UniqueId, elementId);

                                    membrane.PatchId = membranePatch.UniqueId;
                                    
                                    // RefNodes are strip-local nodes, numbered from 0 within each
                                    // strip. PrepareForAssembly later shifts them into one global
                                    // numbering.
                                    membrane.RefNodes = membrane.stripIndexes.Select(x => stripNodes[x]).ToArray();

                                    this.elements.Add(membrane.UniqueId, membrane);
                                    elementId++;
                                }

                                stripIndex++;
                            }
                        }

                        #endregion

                        #region Normal Method

                        else
                        {
                            mesh.Append(membranePatch.mesh);

                            //Get all elements properties
                            foreach (MeshFace meshFace in membranePatch.mesh.Faces)
                            {
                                var element = new Membrane(
                                    membranePatch.Identifier,
                                    membranePatch.Material,
                                    membranePatch.CrossSection,
                                    membranePatch.initial_stress[0],
                                    membranePatch.initial_stress[1],
                                    membranePatch.director,
                                    elementId,
                                    membranePatch.pressure,
                                    membranePatch.wrinkle_active
                                    );
                                element.PatchId = membranePatch.UniqueId;

                                membranePatch.elementsIds.Add(element.UniqueId);
                                membranElementIds.Add(element.UniqueId, elementId);

                                this.elements.Add(element.UniqueId, element);
                                elementId++;
                            }
                        }

                        #endregion
                    }


                    // Healing and merging identical vertices joins neighbouring patches, so faces
                    // on a shared edge use the same node.
                    mesh.HealNakedEdges(this.tol);
                    mesh.Vertices.CombineIdentical(true, true);
                    mesh.Vertices.CullUnused();
                    mesh.Normals.ComputeNormals();
                    mesh.FaceNormals.ComputeFaceNormals();

                    #endregion

                    //This is grate. Now the model is the mesh itself.
                    this.modelMesh = mesh;

                    //Adds all nodes from mesh.
                    foreach (Point3f p in mesh.Vertices)
                    {
                        Point3d pt = p;
                        // id starts at 0, so each node's Index equals its vertex index in
                        // modelMesh. Faces and elements rely on this.
                        nodes.Add(new Node(pt, id));
                        points.Add(pt);
                        id++;
                    }

                    #region Assign Member into its Strips

                    // The nodal stresses are mapped once all nodes exist and before the nodes are
                    // assigned to the elements.
                    if (stressMapping) mapper.InterpolateNodalStresses(ref nodes);

                    //Assign nodes to created elements...
                    foreach (var elementpair in membranElementIds)
                    {
                        // The element's stored face index picks its vertices from the merged mesh.
                        // Those vertex indexes are node indexes.
                        int[] array = VerticesfromFace(mesh.Faces[elementpair.Value]);
                        Node[] elementNodes = array.Select(x => nodes[x]).ToArray();
                        Membrane element = (Membrane)this.elements[elementpair.Key];

                        //Assign nodes to element.
                        element.Nodes = elementNodes;

                        var pointsMembrane = elementNodes.Select(x => x.Point).ToList();
                        // The local plane is defined by the first three nodes. The fibre angle is
                        // measured in it from the edge from node 0 to node 1.
                        Plane elementPlane = new Plane(pointsMembrane[0], pointsMembrane[1], pointsMembrane[2]);

                        Vector3d dir = pointsMembrane[1] - pointsMembrane[0];

                        element.fiber_angle = Vector3d.VectorAngle(dir, element.fiber_direction, elementPlane);

                        if (stressMapping)
                        {
                            mapper.AssignElementStress(ref element);
                            // strip_id is the position of the strip in the patch's strips list, so
                            // the copy goes back to the strip the face came from; it is -1 in a
                            // patch with no strips, which takes no copy.
                            if (element.strip_id >= 0)
                            {
                                Membrane fullMembrane = (Membrane)element.DeepClone();
                                this.membranePatches[element.PatchId].strips[element.strip_id].membranes.Add(elementpair.Key, fullMembrane);
                            }
                        }
                        this.elements[elementpair.Key] = element;
                    }
                    #endregion
                }
                #endregion
            }
            MeshNodes();
            #endregion

            #region Elements

            // Compute Beam and Truss Nodes
            void ComputeNodesLinearPatches()
            {
                foreach (var patch in linearPatches.Values.ToList())
                {
                    // Linear patches are processed after the membranes, so their end points can
                    // merge with membrane nodes that already exist.
                    ComputeLinearPatch(patch, stressMapping);
                }
            }
            ComputeNodesLinearPatches();

            // Materials are gathered from the elements just built.
            this.ComputeMaterials();

            #endregion

            #region Post-Processing

            // Loads and supports are attached to the nearest node within tol. This runs only after
            // all nodes exist.
            points = new Point3dList(nodes.Select(n => n.Point));
            foreach (PLoad pointload in this.pointloads)
            {
                pointload.node.SetIndex(points, this.tol);
            }

            foreach (Supp sup in this.supports)
            {
                sup.SetIndex(points, this.tol);
            }
            #endregion
        }

        /// <summary>
        /// Computes the linear parameters for a linear patch.
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="stressMapping"></param>
        public void ComputeLinearPatch(LinearPatch patch, bool stressMapping = false)
        {
            //New Point list placeholder.
            Point3dList points = new Point3dList();

            //Placehold points to for checks.
            foreach (Point3d pt in nodes.Select(n => n.Point).ToList()) points.Add(pt);
            // New nodes continue the numbering after the existing ones, so Index stays equal to
            // the position in nodes.
            int id = points.Count;

            if (stressMapping)
            {
                //Define patch from stress mapping to answer individual elements.
                patch.ComputePolylineFromElements();

                //Adapts Polyline to final mesh.
                //It gets the elements and not the strips, because we need final values.
                patch.AdaptPatchToMesh(modelMesh, tol);
            }

            foreach (var element in patch.elements)
            {
                List<int> ids = new List<int>();

                // Make elements 3D
                foreach (var point in element.Points)
                {
                    //is candidate
                    if (points.Count == 0)
                    {
                        points.Add(point);
                        nodes.Add(new Node(point, id));
                        ids.Add(id);
                        id++;
                    }
                    else if (point.DistanceTo(Point3dList.ClosestPointInList(points, point)) > this.tol)
                    {
                        points.Add(point);
                        nodes.Add(new Node(point, id));
                        ids.Add(id);
                        id++;
                    }
                    else
                    {
                        int pointIndex = Point3dList.ClosestIndexInList(points, point);
                        ids.Add(pointIndex);
                    }
                    // Nodes used by beams are marked as carrying rotations.
                    if (element is Beam) nodes[ids.Last()].haveRot = 1;
                }
                //Assign ID to nodes

                element.Nodes = ids.Select(x => nodes[x]).ToArray();

                //Add the element to the model.
                this.elements.Add(element.UniqueId, element);
            }
        }
        #endregion

        public Model SolveFormFinding(ref OptionsParser options)
        {
            // The clone is taken before beam nodes are fixed, so the returned model keeps the
            // supports as they were given.
            Model config_last = this.DeepClone();

            // Beam nodes are fully fixed during form finding.
            ConstraintElementType<Beam>();

            fea_model = new FEAModel(this);
            fea_model.FormFinding(ref options);
            // The reactions follow this model's supports, sorted and with the beam nodes' fixings;
            // the returned model reads them in the order of the supports as they were given.
            fea_model.reactions = config_last.supports.Select(s => fea_model.reactions.First(r => r.node_id == s.Index)).ToArray();

            Model model = new Model(fea_model, config_last)
            {
                config = true
            };
            return model;
        }

        public void ConstraintElementType<T>() where T : Element
        {
            Dictionary<int, Supp> nodeIdSup = this.supports.ToDictionary(s => s.Index);
            // All six degrees of freedom are fixed. This single array is shared by every support
            // it is assigned to.
            bool[] constraintRestriction = {true, true, true, true, true, true };

            foreach (Element element in elements.Values.OfType<T>()) {
            foreach (Node node in element.Nodes)
            {
                if (nodeIdSup.ContainsKey(node.Index))
                {
                    // A support already at this node is kept, but its constraint becomes fully
                    // fixed.
                    nodeIdSup[node.Index].constraint = constraintRestriction;
                    continue;
                } 
                Supp newsupport = new Supp(node.Point, node.Index, Plane.WorldXY, Vector3d.Zero,
                    constraintRestriction);
                this.supports.Add(newsupport);
                nodeIdSup.Add(node.Index, newsupport);
            }
            }
        }

        /// <summary>
        /// Solves the model given the options and create a new Model with the solutions.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="withRef"></param>
        /// <returns></returns>
        public Model SolveAnalysis(ref OptionsParser options, bool withRef = false)
        {
            fea_model = new FEAModel(this);
            #region Solve Model

            Model solved_model;

            if (withRef)
            {
                fea_model.AnalysisWithRef(ref options);
            }

            else
            {
                fea_model.Analysis(ref options);
            }

            #endregion

            #region Assign results back into model

            // The results are copied into a new Model. The node objects are shared with this
            // model, so this model's nodes change too.
            solved_model = new Model(this.fea_model, this)
            {
                config = true
            };
            #endregion

            return solved_model;
        }

        /// <summary>
        /// Solves the model given the options and create a new Model with the solutions.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public Model SolveFlattening(ref OptionsParser options)
        {
            fea_model = new FEAModel(this);
            fea_model.Flattening(ref options);

            #region Assign results back into model
            Model solved_model = new Model(this.fea_model, this);
            #endregion

            return solved_model;
        }

        public void PrepareForAssembly()
        {
            this.refNodes.Clear();
            // Strip node lists are joined one after another. For example, if the first strip has
            // 40 nodes, local node 3 of the second strip becomes 43.
            int nodes_index_prior = 0;
            foreach (MembranePatch patch in this.membranePatches.Values)
            {
                foreach (MembraneStrip strip in patch.strips)
                {
                    this.refNodes.AddRange(strip.FlatteningModel.nodes);

                    foreach (Element element in strip.FlatteningModel.elements.Values)
                    {
                        if (element is Membrane)
                        {
                            Membrane ele = this.elements[element.UniqueId] as Membrane;
                            // Initial stress is set to zero for membranes. For trusses, the
                            // current stress becomes the initial stress.
                            ele.initial_stress = new double[3];
                            foreach (Node node in ele.RefNodes)
                            {
                                node.Index += nodes_index_prior;
                                node.Point = this.refNodes[node.Index].Point;
                            }
                        }
                    }

                    nodes_index_prior = this.refNodes.Count();
                }
            }
            foreach (Truss truss in this.elements.Values.OfType<Truss>())
            {
                truss.initial_stress = truss.stress;
            }
        }

        public void ChangeConfig()
        {
            // The point is shifted back or forward by the displacement, depending on config. The
            // config flag itself is not changed here.
            if (this.config)
            {
                foreach (Node node in nodes)
                {
                    node.Point -= node.Displacement;
                }
            }
            else
            {
                foreach (Node node in nodes)
                {
                    node.Point += node.Displacement;
                }
            }
        }

        /// <summary>
        /// Reset the model to begin the analysis.
        /// </summary>
        public void ResetAnalysis()
        {
            foreach (var node in nodes)
            {
                // The current position becomes the reference for the next analysis, and the
                // displacement starts again from zero.
                node.RefPoint = node.Point;
                node.Displacement = Vector3d.Zero;
            }

            foreach (var element in elements.Values)
            {
                foreach (Node node in element.Nodes)
                {
                    node.RefPoint = nodes[node.Index].Point;
                }

                switch (element)
                {
                    case Truss truss:
                        // The current stress is carried over as prestress, and the working stress
                        // is reset to zero.
                        truss.initial_stress = truss.stress;
                        truss.stress = 0;
                        break;

                    case Membrane membrane:
                        for (int i = 0; i < membrane.stress.Length; i++)
                        {
                            membrane.initial_stress[i] = membrane.stress[i];
                            membrane.stress[i] = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
