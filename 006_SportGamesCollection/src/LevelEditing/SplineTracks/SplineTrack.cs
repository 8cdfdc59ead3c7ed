/*
 * Generates a track mesh and collider along the BSpline found in the parent hierarchy, out of the
 * mesh parts of a SplineTrackTileset. The Layout property turns the Sections into a
 * one-dimensional sequence of start, straight, section and finish parts, and the tileset's GetPart
 * resolves their part numbers. AsyncBuilder runs geometry jobs on the global job system and then
 * copies their output into the MeshFilter and MeshCollider meshes on the calling thread. A version
 * counter tracks update requests that arrive while a build runs, and they lead to one follow-up
 * build after the running one has been applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using VALTERO.NodeBasedLevelEditing;
using VALTERO.Parallelism;
using VALTERO.Geometry;
using VALTERO.Tools;
using VALTERO.NodeBasedLevelEditing.Layout1D;
using VALTERO.DelayedUpdateQueue;
using SportGamesCollection.LevelEditing.SplineTracks;
using static VALTERO.NodeBasedLevelEditing.SplineMeshGenerator;

namespace SportGamesCollection.LevelEditing.SplineTracks
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshCollider))]
    public class SplineTrack : MonoBehaviour, IDelayUpdateable, IQuicklyIterableProceduralGenerator
    {
        public SplineTrackTileset Tileset;
        /// <summary>
        /// Each entry marks a span of the spline, from BeginT to EndT, that is built from one of
        /// the tileset's PlaceableSections instead of plain straights. Layout sorts the entries by
        /// BeginT, so their order in this array does not matter.
        /// </summary>
        public Section[] Sections;
        public LightmapUVUnwrapSettings UVUnwrapSettingsForLightmap = new LightmapUVUnwrapSettings()
        {
            AngleError = 8,
            AreaError = 15,
            HardAngle = 88,
            PackMargin = 4
        };
        /// <summary>
        /// Set while a quick iteration runs. Builds then skip the separate collision mesh, and the
        /// collider reuses the render mesh.
        /// </summary>
        bool fastIterationMode = false;
        /// <summary>
        /// Created on enable or on the first update request, and dropped on disable. A re-enabled
        /// track therefore starts with a fresh builder and fresh version counters.
        /// </summary>
        AsyncBuilder asynchronousBuilder;

        public enum GenerationMode
        {
            WholeCurveSegment,
            Part
        }

        [Serializable]
        public struct Section
        {
            [Range(0, 1)]
            public float BeginT;
            [Range(0, 1)]
            public float EndT;
            public int SectionIndex;
         }

        [Serializable]
        public struct LightmapUVUnwrapSettings
        {
            public float AngleError;
            public float AreaError;
            public float HardAngle;
            public float PackMargin;
        }

        /// <summary>
        /// Yields the start part, and then, for each section, a fitted run of straights over the
        /// gap since the previous section followed by a group of entry, repeated straight and exit.
        /// It ends with the straights up to the end and the finish part. Expects curves sorted by
        /// BeginT. Example: sections 0.2–0.4 and 0.6–0.7 give gaps of 0.2, 0.2 and 0.3 and groups
        /// of 0.2 and 0.1; these values passed to LengthValue.R add up to 1.
        /// </summary>
        static IEnumerable<ILayoutItem> GenerateLayoutItemsFromCurves(SplineTrackTileset tileset, IEnumerable<Section> curves)
        {
            // Part numbers 0, 1 and 2 are the tileset's start, straight and finish, and GetPart
            // maps them back.
            yield return new Item(LengthValue.A(tileset.StartPrefab.Length), 0);

            float lastStraightEnd = 0;
            foreach (var c in curves)
            {
                yield return new RepeatFitting(LengthValue.R(c.BeginT - lastStraightEnd),
                                                                new Item(LengthValue.A(tileset.StraightPrefab.Length), 1));
                {
                    var section = tileset.PlaceableSections[c.SectionIndex];

                    // Section parts are numbered from 3 on, three per section. SectionIndex 1
                    // gives entry 6, straight 7 and exit 8, matching the (index - 3) / 3 and
                    // (index - 3) % 3 split in GetPart.
                    var entry = new Item(LengthValue.A(section.Entry.Length), c.SectionIndex * 3 + 3);
                    var straight = new Item(LengthValue.A(section.Straight.Length), c.SectionIndex * 3 + 3 + 1);
                    var exit = new Item(LengthValue.A(section.Exit.Length), c.SectionIndex * 3 + 3 + 2);

                    // Only the section's straight tile is wrapped in RepeatFitting; the entry and
                    // exit appear once per section.
                    var repeatedCurveStraight = new RepeatFitting(LengthValue.R(1), straight);

                    yield return new Group(LengthValue.R(c.EndT - c.BeginT), new ILayoutItem[] { entry, repeatedCurveStraight, exit });
                }
                // The next gap is measured from this section's EndT.
                lastStraightEnd = c.EndT;
            }

            yield return new RepeatFitting(LengthValue.R(1 - lastStraightEnd),
                                                            new Item(LengthValue.A(tileset.StraightPrefab.Length), 1));
            yield return new Item(LengthValue.A(tileset.FinishPrefab.Length), 2);
        }

        /// <summary>
        /// Rebuilt on every read from the current Sections and Tileset, so the next build picks up
        /// edits. BeginBuild reads it once for each job it sets up.
        /// </summary>
        ILayoutItem Layout
        {
            get
            {
                // Sorts a copy, so the serialized Sections array keeps its order.
                var sectionList = new List<Section>(Sections);
                sectionList.Sort((a, b) => a.BeginT.CompareTo(b.BeginT));
                return new VALTERO.NodeBasedLevelEditing.Layout1D.Group(LengthValue.R(1),
                                                                                            GenerateLayoutItemsFromCurves(
                                                                                                Tileset,
                                                                                                sectionList).ToArray());
            }
        }

        /// <summary>
        /// Queues a delayed update, which reaches UpdateMesh through DelayUpdate.
        /// </summary>
        private void OnEnable()
        {
            if (asynchronousBuilder == null)
                asynchronousBuilder = new AsyncBuilder(this);
            UpdateQueue.Enqueue(this);
        }

        private void Start()
        {
        }

        private void OnDisable()
        {
            asynchronousBuilder = null;
        }

        /// <summary>
        /// Runs at most one build at a time. BeginBuild raises currentVersion and starts jobs only
        /// when the previous ones have finished. WaitFinishBuild applies finished output and starts
        /// one more build if currentVersion moved on meanwhile. Example: three requests during a
        /// running build raise currentVersion from 1 to 4; once version 1 is applied, a single
        /// build for version 4 starts.
        /// </summary>
        class AsyncBuilder
        {
            readonly SplineTrack asset;

            /// <summary>
            /// Counts build requests; buildingVersion holds the count that the current or last
            /// build started from.
            /// </summary>
            int currentVersion = 0;
            int buildingVersion = 0;

            /// <summary>
            /// These initial jobs are never set up, so their OutputMesh is null and WaitFinishBuild
            /// applies nothing until BeginBuild has created new jobs.
            /// </summary>
            GeometryBuildJob renderMeshJob = new GeometryBuildJob(MeshType.RenderMesh);
            GeometryBuildJob collisionMeshJob = new GeometryBuildJob(MeshType.CollisionMesh);

            JobNetwork jobGroup = new JobNetwork(GlobalJobSystem.Instance);

            public AsyncBuilder(SplineTrack asset)
            {
                this.asset = asset;
            }

            public void BeginBuild()
            {
                try
                {
                    ++currentVersion;
                    // A request during a running build only leaves the raised currentVersion
                    // behind. WaitFinishBuild notices it and calls BeginBuild again.
                    if (!jobGroup.AllFinished)
                        return;

                    // Set before the spline check, so on a track without a parent BSpline the
                    // request counts as served and nothing is built.
                    buildingVersion = currentVersion;

                    jobGroup.Rebind(GlobalJobSystem.Instance);

                    var spline = asset.GetComponentInParent<BSpline>();
                    if (spline == null)
                        return;

                    // Maps spline-local points into this object's local space, since the meshes
                    // are assigned to this object's MeshFilter and MeshCollider.
                    var spaceTransform = asset.transform.worldToLocalMatrix * spline.transform.localToWorldMatrix;

                    var startT = 0.0f;
                    var endT = 1.0f;
                    {
                        startT = 0.0f;
                    }

                    {
                        startT = Mathf.Clamp01(startT);
                        endT = Mathf.Clamp01(endT);
                        // The range is always the whole spline, 0 to 1, and the clamps keep 0 <=
                        // startT <= endT <= 1.
                        endT = Mathf.Max(startT, endT);
                    }

                    var generationOptions = new MeshGenOptions()
                    {
                        NoHorizontalSkew = false,
                        IgnoreSplineUp = true,
                        HighQuality = true
                    };

                    // Fresh jobs are created for each build. A null collisionMeshJob tells
                    // WaitFinishBuild to use the render mesh as the collider.
                    renderMeshJob = new GeometryBuildJob(MeshType.RenderMesh);
                    collisionMeshJob = null;

                    renderMeshJob.Setup(spline,
                                                    spaceTransform,
                                                    asset.Tileset,
                                                    asset.Layout,
                                                    generationOptions,
                                                    startT,
                                                    endT,
                                                    false);

                    // In quick iteration mode only the render mesh is generated. The last argument
                    // asks the collision job to weld vertices.
                    if (!asset.fastIterationMode)
                    {
                        collisionMeshJob = new GeometryBuildJob(MeshType.CollisionMesh);
                        collisionMeshJob.Setup(spline,
                                                            spaceTransform,
                                                            asset.Tileset,
                                                            asset.Layout,
                                                            generationOptions,
                                                            startT,
                                                            endT,
                                                            true);
                    }

                    jobGroup.AddJob(renderMeshJob);
                    if (collisionMeshJob != null)
                        jobGroup.AddJob(collisionMeshJob);
                }
                catch(Exception e)
                {
                    // Wraps any setup failure with the track's hierarchy path so the failing
                    // object can be found.
                    throw new Exception($"Could not generate mesh for {GameObjectHelper.GetHierarchyPath(asset)}", e);
                }
                finally
                {
                }
            }

            /// <summary>
            /// Blocks until the jobs finish, then copies their output into Unity meshes, sets up
            /// the collider and materials, and registers the meshes with the procedural mesh
            /// container. Reading OutputMesh rethrows a MeshTooLargeException captured by a job,
            /// which is logged here and rethrown.
            /// </summary>
            public void WaitFinishBuild()
            {
                try
                {
                    jobGroup.WaitAllFinished();

                    // False once a result has been applied, because the finally below clears both
                    // jobs. A second call without a new build therefore only checks the version.
                    if(renderMeshJob != null && renderMeshJob.OutputMesh != null)
                    {
                        var renderMesh = asset.CreateOrClearMesh();

                        MeshTransfer.Transfer(renderMeshJob.OutputMesh.Mesh, new Unity3dMesh(renderMesh));
                        renderMesh.RecalculateBounds();

                        var collisionMesh = renderMesh;

                        if (collisionMeshJob != null)
                        {
                            // Gets a mesh separate from the render mesh, so clearing it cannot
                            // wipe the render mesh that was just filled.
                            collisionMesh = asset.CreateOrClearCollisionMesh(collisionMesh);

                            MeshTransfer.Transfer(collisionMeshJob.OutputMesh.Mesh, new Unity3dMesh(collisionMesh));
                            collisionMesh.RecalculateBounds();
                        }

                        try
                        {
                            // The collider is detached and disabled first, so an empty collision
                            // mesh leaves it off.
                            asset.GetComponent<MeshCollider>().sharedMesh = null;
                            asset.GetComponent<MeshCollider>().enabled = false;

                            // An empty collision mesh leaves the collider disabled. A separate
                            // empty mesh is destroyed, while a shared render mesh is kept.
                            if (collisionMesh.vertexCount > 0)
                            {
                                asset.GetComponent<MeshCollider>().sharedMesh = collisionMesh;
                                asset.GetComponent<MeshCollider>().enabled = true;
                                asset.GetComponent<MeshCollider>().sharedMaterial = asset.Tileset.PhysicMaterial;
                            }
                            else if (collisionMesh != renderMesh)
                            {
                                GameObject.DestroyImmediate(collisionMesh);
                                collisionMesh = null;
                            }

                            // Assigns one material per submesh, in the order the generator split
                            // the source meshes.
                            asset.GetComponent<MeshRenderer>().sharedMaterials =
                                renderMeshJob.OutputMesh.SplitSourceMeshMaterialAssignment.ToArray();
                        }
                        finally
                        {
                            renderMeshJob = null;
                            collisionMeshJob = null;
                        }

                        var meshContainer = ProceduralMeshContainerUtility.GetContainerRelatedToGameObject(asset.gameObject);
                        // When the collider reuses the render mesh, it is registered once.
                        // Otherwise both meshes are registered, with true passed only for the
                        // render mesh.
                        if (renderMesh == collisionMesh)
                            meshContainer.Add(renderMesh, false);
                        else
                        {
                            meshContainer.Add(renderMesh, true);
                            meshContainer.Add(collisionMesh, false);
                        }
                    }
                    
                    // Starts the build for requests that came in while this one ran.
                    if(currentVersion != buildingVersion)
                        BeginBuild();
                }
                catch (MeshTooLargeException meshTooLarge)
                {
                    UnityEngine.Debug.LogErrorFormat("{0}: Mesh '{1}' grows too big ({2} vertices) for RoadAssetRepeat! Please reduce curve segment length or enable support for large meshes!", asset.gameObject.scene.path, GameObjectHelper.GetGameObjectPath(asset.gameObject), meshTooLarge.ExpectedVertexCapacity);
                    throw;
                }
                finally
                {
                }
            }

            /// <summary>
            /// Non-blocking variant that applies the result only when all jobs are done and returns
            /// whether it did. That return value lets it serve as a WaitUntil predicate.
            /// </summary>
            internal bool FinishBuild()
            {
                if (jobGroup.AllFinished)
                {
                    WaitFinishBuild();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Holds the inputs for one mesh build so Work can run on a worker thread. Setup must
            /// be called on a finished job, and afterwards the result, or a captured
            /// MeshTooLargeException, is read through OutputMesh.
            /// </summary>
            class GeometryBuildJob : IJob
            {
                public IMesh TargetMesh = new SoftwareMesh();

                /// <summary>
                /// Starts true so Work does nothing before Setup. Volatile because Work sets it on
                /// a worker thread while other threads read IsWorkDone.
                /// </summary>
                private volatile bool isWorkDone = true;

                RenderableMesh outputMesh = null;
                MeshTooLargeException capturedMeshTooLarge = null;

                readonly MeshType forMeshType;
                readonly SplineMeshGenerator meshGenerator = new SplineMeshGenerator();

                ISpline spline;
                Matrix4x4 spaceTransform;

                float startT;
                float endT;

                bool weldVerticesForCollider;

                ILayoutItem layout;
                MeshGenOptions generationOptions;
                List<PreprocessedSourceMesh> preprocessedSourceMeshes;

                public GeometryBuildJob(MeshType forMeshType)
                {
                    this.forMeshType = forMeshType;
                }

                public void Setup(BSpline targetSpline,
                                                Matrix4x4 spaceTransform,
                                                IMeshPartsProvider template,
                                                ILayoutItem layout,
                                                MeshGenOptions generationOptions,
                                                float startT,
                                                float endT,
                                                bool weldVerticesForCollider)
                {
                    if (!isWorkDone)
                        throw new System.InvalidOperationException("Can not setup job that is not done yet");

                    this.spline = new SplineTransformDecorator(targetSpline.AsLocalSoftwareSpline, spaceTransform);
                    this.startT = startT;
                    this.endT = endT;
                    this.layout = layout;
                    this.spaceTransform = spaceTransform;
                    this.generationOptions = generationOptions;
                    this.weldVerticesForCollider = weldVerticesForCollider;
                    // Source meshes are preprocessed here, on the thread calling Setup, not inside
                    // Work.
                    this.preprocessedSourceMeshes = this.meshGenerator.GetPreprocessedRenderMeshes(template, forMeshType);

                    OutputMesh = null;
                    capturedMeshTooLarge = null;
                    isWorkDone = false;
                }

                public bool IsWorkDone
                {
                    get => isWorkDone;
                }

                public RenderableMesh OutputMesh
                {
                    get
                    {
                        // A size failure captured on the worker thread surfaces on whichever
                        // thread reads the output.
                        if (capturedMeshTooLarge != null)
                            throw capturedMeshTooLarge;
                        return outputMesh;
                    }
                    set
                    {
                        outputMesh = value;
                    }
                }

                public void Work(int workerThreadId)
                {
                    if (isWorkDone)
                        return;

                    try
                    {
                        OutputMesh = UpdateMeshFromPreprocessedMeshes(forMeshType,
                                                                            TargetMesh,
                                                                            spline,
                                                                            startT, endT,
                                                                            layout,
                                                                            spaceTransform,
                                                                            generationOptions,
                                                                            preprocessedSourceMeshes);
                        // For a welded collider mesh, colors, normals, tangents and UVs are
                        // emptied and their welder tolerances made infinite. Vertices then merge
                        // by position alone when closer than 0.01.
                        if (forMeshType==MeshType.CollisionMesh && weldVerticesForCollider)
                        {
                            try
                            {
                                OutputMesh.Mesh.colors = new Color[0];
                                OutputMesh.Mesh.normals = new Vector3[0];
                                OutputMesh.Mesh.tangents = new Vector4[0];
                                OutputMesh.Mesh.uv = new Vector2[0];
                                OutputMesh.Mesh.uv2 = new Vector2[0];
                                OutputMesh.Mesh.uv3 = new Vector2[0];
                                OutputMesh.Mesh.uv4 = new Vector2[0];

                                var welderOptions = VertexWelder.Options.Default;
                                welderOptions.MaxColorDistance = Single.PositiveInfinity;
                                welderOptions.MaxNormalDistance = Single.PositiveInfinity;
                                welderOptions.MaxTangentDistance = Single.PositiveInfinity;
                                welderOptions.MaxUVDistance = Single.PositiveInfinity;
                                welderOptions.MaxDistance = 0.01f;
                                var vertexWelder = new VertexWelder(welderOptions);
                                vertexWelder.Apply(OutputMesh.Mesh);
                            }
                            finally
                            {
                            }
                        }
                    }
                    catch (MeshTooLargeException meshTooLarge)
                    {
                        // The exception is stored rather than thrown, so the job still finishes
                        // and the error reaches the main thread through OutputMesh.
                        OutputMesh = null;
                        capturedMeshTooLarge = meshTooLarge;
                    }
                    finally
                    {
                        // Set in finally so the job counts as done even when generation fails,
                        // which lets Setup be called again.
                        isWorkDone = true;
                    }
                }
            }

            
        }

        /// <summary>
        /// Reuses the MeshFilter's shared mesh when there is one, so a rebuild does not allocate a
        /// new mesh. A new mesh is named after the object's child index path.
        /// </summary>
        Mesh CreateOrClearMesh()
        {
            var meshFilter = GetComponent<MeshFilter>();
            var mesh = meshFilter.sharedMesh;
            if (mesh == null)
            {
                meshFilter.mesh = mesh = new Mesh();
                mesh.name = "SplineTrack-" + GameObjectHelper.GetGameObjectChildIndexPath(gameObject);
            }
            mesh.hideFlags = HideFlags.None;
            // 32-bit indices let the track exceed 65,535 vertices.
            mesh.indexFormat = IndexFormat.UInt32;
            mesh.Clear(true);
            meshFilter.sharedMesh = mesh;
            return mesh;
        }

        /// <summary>
        /// Reuses the collider's mesh unless it is missing or is the MeshFilter's mesh, as after a
        /// quick-iteration build; clearing that shared mesh would clear the render mesh.
        /// </summary>
        Mesh CreateOrClearCollisionMesh(Mesh renderMesh)
        {
            var meshCollider = GetComponent<MeshCollider>();
            var mesh = meshCollider.sharedMesh;
            if (mesh == null || mesh == GetComponent<MeshFilter>().sharedMesh)
            {
                meshCollider.sharedMesh = mesh = new Mesh();
                mesh.name = "SplineTrackCollision-" + GameObjectHelper.GetGameObjectChildIndexPath(gameObject);
            }
            mesh.hideFlags = HideFlags.None;
            mesh.indexFormat = IndexFormat.UInt32;
            mesh.Clear(true);
            return mesh;
        }

        void IDelayUpdateable.DelayUpdate()  { UpdateMesh(); }

        MonoBehaviour IDelayUpdateable.Behaviour => this;

        /// <summary>
        /// Priority handed to the delayed update queue along with this behaviour.
        /// </summary>
        int IDelayUpdateable.RelativePriority => 750;

        public void UpdateMeshImmediately()
        {
            if (asynchronousBuilder == null)
                asynchronousBuilder = new AsyncBuilder(this);

            // A finished build is applied first; then a new one starts and is waited on, so this
            // returns with a mesh built from the current settings. Asked for while a build runs,
            // the new one starts once the running one is applied, hence the second wait.
            asynchronousBuilder.FinishBuild();
            asynchronousBuilder.BeginBuild();

            asynchronousBuilder.WaitFinishBuild();
            asynchronousBuilder.WaitFinishBuild();
        }

        public void WaitForMeshUpdateComplete()
        {
            asynchronousBuilder?.WaitFinishBuild();
        }

        public void UpdateMesh()
        {
            DoUpdateMesh();
        }

        void DoUpdateMesh()
        {
            if (asynchronousBuilder == null)
                asynchronousBuilder = new AsyncBuilder(this);

            // As UpdateMeshImmediately, but without blocking: the build runs on the job system and
            // is applied on the first frame on which its jobs have finished. One asked for while a
            // build runs is started by the running build's WaitFinishBuild.
            asynchronousBuilder.FinishBuild();
            asynchronousBuilder.BeginBuild();

            // WaitUntil calls FinishBuild once per frame, and the coroutine ends on the first call
            // that applies a result.
            StartCoroutine(new WaitUntil(asynchronousBuilder.FinishBuild));
        }

        /// <summary>
        /// Quick iteration drops the collision mesh until EndQuickIteration.
        /// </summary>
        void IQuicklyIterableProceduralGenerator.BeginQuickIteration() { fastIterationMode = true; }

        void IQuicklyIterableProceduralGenerator.EndQuickIteration()
        {
            // Rebuilds once with the collision mesh when a quick iteration ends; calling it
            // outside a quick iteration does nothing.
            if (fastIterationMode)
            {
                fastIterationMode = false;
                UpdateMesh();
            }
        }

        /// <summary>
        /// Marks each section's start with a wire cube and its end with a wire sphere of radius 1,
        /// in the section's debug color. With the identity matrix, GetPoint results are drawn as
        /// world positions.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.matrix = Matrix4x4.identity;

            var spline = GetComponentInParent<BSpline>();
            foreach (var s in Sections)
            {
                Gizmos.color = Tileset.PlaceableSections[s.SectionIndex].DebugColor;
                var begin = spline.GetPoint(s.BeginT);
                var end = spline.GetPoint(s.EndT);
                Gizmos.DrawWireCube(begin, Vector3.one * 1);
                Gizmos.DrawWireSphere(end, 1);
            }
        }
    }
}
