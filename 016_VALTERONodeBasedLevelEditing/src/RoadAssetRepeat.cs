/*
 * Builds a mesh by repeating a template's source meshes along a range of the parent BSpline, and
 * feeds it to this object's MeshFilter, MeshRenderer and MeshCollider. Changes reach the mesh
 * through UpdateQueue, which calls DelayUpdate and so UpdateMesh. The nested AsyncBuilder then
 * sets up one GeometryBuildJob for the render mesh, plus one for a separate collision mesh when
 * needed, and runs them on a JobNetwork. When they finish, it copies their output into Unity
 * meshes and assigns the collider and materials. The jobs read the spline through decorators that
 * add this component's per-t center offset and convert into this object's local space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using VALTERO.DelayedUpdateQueue;
using VALTERO.Geometry;
using VALTERO.Parallelism;
using VALTERO.Tools;

namespace VALTERO.NodeBasedLevelEditing
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshCollider))]
    public class RoadAssetRepeat : RoadDecoration, ICenterOffsetComputator, IDelayUpdateable, IQuicklyIterableProceduralGenerator
    {
        /// <summary>
        /// Selects how PartBeginT and PartEndT are read: WholeCurveSegment treats them as positions
        /// within the curve at CurveIndex, while Part treats them as t over the whole spline.
        /// </summary>
        public enum GenerationMode
        {
            WholeCurveSegment = 0,
            Part = 1,
        }

        [SerializeField]
        private BSpline spline = null;

        public RoadDecorationTemplateBase Template = default(RoadDecorationTemplateBase);
        /// <summary>
        /// Overwritten in OnEnable from a parent named "RoadSegment_&lt;n&gt;".
        /// </summary>
        public int CurveIndex = 0;
        /// <summary>
        /// Evaluated by ComputeOffset over a normalized position u, where 0 and 1 are the ends of
        /// the curve or part being generated.
        /// </summary>
        public AnimationCurve CenterOffset = new AnimationCurve(new Keyframe(0, 0));
        public bool NoHorizontalSkew = false;
        [Tooltip("Uses a more exact way to deform individual vertices so the mesh is following the spline better but takes ~20% more time during mesh generation")]
        public bool HighQuality = false;
        [Tooltip("Support large generated meshes with more than 64k vertices")]
        public bool SupportLargeMeshes = false;
        [Tooltip("Enforces the generation of a separate mesh for the collider instead of eventually reusing the render mesh as collider. Allows more optimization to the collision mesh")]
        public bool ForceSeparateCollisionMesh = false;

        public bool UtilizeSplineUp = false;

        public GenerationMode Mode = RoadAssetRepeat.GenerationMode.WholeCurveSegment;
        /// <summary>
        /// In WholeCurveSegment mode 0 and 1 are the ends of the chosen curve, and values outside
        /// that extrapolate before being clamped to the spline's 0..1.
        /// </summary>
        public float PartBeginT = 0;
        public float PartEndT = 1f;

		[Serializable]
		public struct LightmapUVUnwrapSettings
		{
			public float AngleError;
			public float AreaError;
			public float HardAngle;
			public float PackMargin;
		}

		public bool CreateLightmapUVs = false;
		public LightmapUVUnwrapSettings UVUnwrapSettingsForLightmap = new LightmapUVUnwrapSettings { AngleError = 8, AreaError = 15, HardAngle = 88, PackMargin = 4 };

		/// <summary>
		/// When false, generated meshes are hidden in the hierarchy and not saved in the editor.
		/// </summary>
		public bool PersistMeshInScene = false;

        /// <summary>
        /// Only used when a separate collision mesh is built.
        /// </summary>
        public bool WeldColliderMeshVertices = true;

        /// <summary>
        /// Set between BeginQuickIteration and EndQuickIteration; while set, builds skip the
        /// separate collision mesh and the lightmap UV step.
        /// </summary>
        private bool fastIterationMode = false;

        private AsyncBuilder asynchronousBuilder;

        /// <summary>
        /// For a parent named "RoadSegment_3", CurveIndex becomes 3; if the suffix is not a number,
        /// TryParse sets CurveIndex to 0.
        /// </summary>
        private void UpdateCurveIndexFromParent()
        {
            if (transform.parent != null && transform.parent.name.StartsWith("RoadSegment_"))
            {
                Int32.TryParse(transform.parent.name.Substring("RoadSegment_".Length), out CurveIndex);
            }
        }

        /// <summary>
        /// Rebinds the parent spline, used by ComputeOffset, and queues a delayed rebuild.
        /// </summary>
        void OnEnable()
        {
            UpdateCurveIndexFromParent();
            spline = GetComponentInParent<BSpline>();
            if (asynchronousBuilder == null)
			{
				asynchronousBuilder = new AsyncBuilder(this);
			}
            UpdateQueue.Enqueue(this);
        }

        void Start()
        {
        }

        void OnDisable()
        {
			asynchronousBuilder = null;
        }

        /// <summary>
        /// FinishBuild applies any finished build and returns true only then, so a fresh build
        /// starts only when none is running. Otherwise the running build is waited for and its
        /// result applied instead.
        /// </summary>
        public void UpdateMeshImmediately()
        {
			if (asynchronousBuilder == null)
			{
				asynchronousBuilder = new AsyncBuilder(this);
			}
			if (asynchronousBuilder.FinishBuild())
			{
				asynchronousBuilder.BeginBuild();
			}
			asynchronousBuilder.WaitFinishBuild();
		}

        public void WaitForMeshUpdateComplete()
        {
			if (asynchronousBuilder != null)
				asynchronousBuilder.WaitFinishBuild();
        }


        public void UpdateMesh()
        {
            DoUpdateMesh();
        }

        private void DoUpdateMesh()
        {
			if (asynchronousBuilder == null)
			{
				asynchronousBuilder = new AsyncBuilder(this);
			}
			// As UpdateMeshImmediately, but without blocking: the build runs on the job system
			// and is applied on the first frame on which its jobs have finished. A build still
			// running is cancelled by BeginBuild, so the latest edit is the one built.
			asynchronousBuilder.FinishBuild();
			asynchronousBuilder.BeginBuild();
			StartCoroutine(new WaitUntil(asynchronousBuilder.FinishBuild));
        }

        /// <summary>
        /// Reuses the MeshFilter's shared mesh, creating it on first use. UInt16 indices limit the
        /// mesh to 65535 vertices, which is why SupportLargeMeshes switches to UInt32.
        /// </summary>
        private Mesh CreateOrClearMesh()
        {
            if (Template == null)
                return null;
            var mf = GetComponent<MeshFilter>();
            var m = mf.sharedMesh;
            if (m == null)
            {
                mf.mesh = m = new Mesh();
                m.name = "RepeatedAsset-" + GameObjectHelper.GetGameObjectChildIndexPath(gameObject);
            }
            m.hideFlags = PersistMeshInScene ? HideFlags.None : (HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor);

            m.indexFormat = SupportLargeMeshes ? IndexFormat.UInt32 : IndexFormat.UInt16;
            m.Clear(true);
            mf.sharedMesh = m;
            return m;
        }

        /// <summary>
        /// A new mesh is created when the collider has none or shares the render mesh, so writing
        /// collision geometry never overwrites the render mesh.
        /// </summary>
        private Mesh CreateOrClearCollisionMesh(Mesh renderMesh)
        {
            if (Template == null)
                return null;
            var mc = GetComponent<MeshCollider>();
            var m = mc.sharedMesh;
            if (m == null || m == GetComponent<MeshFilter>().sharedMesh)
            {
                mc.sharedMesh = m = new Mesh();
                m.name = "RepeatedAssetCollision-" + GameObjectHelper.GetGameObjectChildIndexPath(gameObject);
            }
            m.hideFlags = PersistMeshInScene ? HideFlags.None : (HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor);

            m.indexFormat = SupportLargeMeshes ? IndexFormat.UInt32 : IndexFormat.UInt16;
            m.Clear(true);
            return m;
        }


        /// <summary>
        /// Owns the jobs and scheduler for one component. BeginBuild starts jobs, and FinishBuild
        /// or WaitFinishBuild applies their results on the main thread.
        /// </summary>
        class AsyncBuilder
        {
            readonly private RoadAssetRepeat asset;

            /// <summary> Job that generats the triangle geometry </summary>
            private GeometryBuildJob renderMeshJob = new GeometryBuildJob(SplineMeshGenerator.MeshType.RenderMesh);

            /// <summary> Job that generats the collision triangle geometry (if required) </summary>
            private GeometryBuildJob collisionMeshJob = new GeometryBuildJob(SplineMeshGenerator.MeshType.CollisionMesh);

            /// <summary> Scheduler for background jobs </summary>
            private JobNetwork jobGroup = new JobNetwork(GlobalJobSystem.Instance);



            public AsyncBuilder(RoadAssetRepeat asset)
            {
                this.asset = asset;
            }

            /// <summary>
            /// Cancels and drains any earlier jobs first, so at most one build per component is in
            /// flight. With no template or parent spline it returns without scheduling anything.
            /// </summary>
            public void BeginBuild()
            {
				using (Utility.ProfilingSample("BeginBuild"))
				{
					try
					{
						if (!jobGroup.AllFinished)
						{
							jobGroup.CancelAll();
						}
						jobGroup.WaitAllFinished();
						jobGroup.Rebind(GlobalJobSystem.Instance);


						if (asset.Template == null)
							return;

						var targetSpline = asset.GetComponentInParent<BSpline>();
						if (targetSpline == null)
							return;

						// need local->local spline transform for splineMeshGenerator.
						Matrix4x4 spaceTransform = asset.transform.worldToLocalMatrix * targetSpline.transform.localToWorldMatrix;

						// In WholeCurveSegment mode the part is mapped into the curve's slice of
						// the spline. Example: CurveCount 4, CurveIndex 1 and PartBeginT 0.5 give
						// lerp(0.25, 0.5, 0.5) = 0.375.
						float partBeginT = (asset.Mode == GenerationMode.WholeCurveSegment) ? Mathf.LerpUnclamped(1f / targetSpline.CurveCount * asset.CurveIndex, 1f / targetSpline.CurveCount * (asset.CurveIndex + 1), asset.PartBeginT) : asset.PartBeginT;
						float partEndT = (asset.Mode == GenerationMode.WholeCurveSegment) ? Mathf.LerpUnclamped(1f / targetSpline.CurveCount * asset.CurveIndex, 1f / targetSpline.CurveCount * (asset.CurveIndex + 1), asset.PartEndT) : asset.PartEndT;
						partBeginT = Mathf.Clamp01(partBeginT);
						partEndT = Mathf.Clamp01(partEndT);
						// Keeps the range non-negative; begin 0.6 with end 0.4 becomes 0.6..0.6,
						// an empty range.
						partEndT = Mathf.Max(partBeginT, partEndT);

						bool highQuality = asset.HighQuality && asset.Template.SupportsHighQuality;

						SplineMeshGenerator.MeshGenOptions generationOptions = new SplineMeshGenerator.MeshGenOptions
						{
							NoHorizontalSkew = asset.NoHorizontalSkew,
							IgnoreSplineUp = !asset.UtilizeSplineUp,
							HighQuality = highQuality,
						};

						// New job objects are made each build. A job cancelled before Work ran
						// keeps isWorkDone false, and calling Setup on it would throw.
						renderMeshJob = new GeometryBuildJob(SplineMeshGenerator.MeshType.RenderMesh);
						collisionMeshJob = null;

						renderMeshJob.Setup(targetSpline, spaceTransform, asset, asset.Template, generationOptions, partBeginT, partEndT, false);
						// In quick iteration no collision job is created, so the collider reuses
						// the render mesh.
						if (!asset.fastIterationMode)
						{
							if (asset.Template.RequiresSeparateCollisionMesh || asset.ForceSeparateCollisionMesh)
							{
								collisionMeshJob = new GeometryBuildJob(SplineMeshGenerator.MeshType.CollisionMesh);
								collisionMeshJob.Setup(targetSpline, spaceTransform, asset, asset.Template, generationOptions, partBeginT, partEndT, asset.WeldColliderMeshVertices);
							}
						}

						jobGroup.AddJob(renderMeshJob);
						if (collisionMeshJob != null)
						{
							jobGroup.AddJob(collisionMeshJob);
						}
					}
					catch (Exception ex)
					{
						// Wraps the failure with the object's hierarchy path so the failing road
						// piece can be found.
						throw new Exception("Could not generate mesh for " + GameObjectHelper.GetHierarchyPath(asset), ex);
					}
				}
			}

            /// <summary>
            /// Blocks until the jobs finish, then applies their output. A MeshTooLargeException
            /// captured on a worker is rethrown here by the OutputMesh getter, logged below and
            /// rethrown to the caller.
            /// </summary>
            public void WaitFinishBuild()
            {
				using (Utility.ProfilingSample("WaitFinishBuild"))
				{
					try
					{
                        using (Utility.ProfilingSample("WaitFinish"))

                        {
							jobGroup.WaitAllFinished();
						}

						// Null when nothing was set up or the result was already applied, since
						// the finally block below clears the jobs; a repeated call therefore
						// applies a build only once.
						if (renderMeshJob != null && renderMeshJob.OutputMesh != null)
						{
							var m = asset.CreateOrClearMesh();
							using (Utility.ProfilingSample("Copy Render Mesh"))

							{
								MeshTransfer.Transfer(renderMeshJob.OutputMesh.Mesh, new Unity3dMesh(m));
								m.RecalculateBounds();
							}
							// The collider uses the render mesh unless a separate collision job
							// ran.
							Mesh cm = m;
							if (!asset.fastIterationMode && asset.CreateLightmapUVs)
							{
                                using (Utility.ProfilingSample("Lightmap Unwrapping"))
                                {
                                    throw new NotSupportedException("Can not unwrap Lightmap UVs in non-editor build");
                                }
							} 
							if (collisionMeshJob != null)
							{
								{
									cm = asset.CreateOrClearCollisionMesh(cm);
									using (Utility.ProfilingSample("Copy Collision Mesh"))
									{
										MeshTransfer.Transfer(collisionMeshJob.OutputMesh.Mesh, new Unity3dMesh(cm));
										cm.RecalculateBounds();
									}
								}
							}
							try
							{
								using (Utility.ProfilingSample("Apply to MeshCollider"))
								{
									// reset the collider before assigning the new mesh
									asset.GetComponent<MeshCollider>().sharedMesh = null;
									asset.GetComponent<MeshCollider>().enabled = false;

									// An empty collision mesh leaves the collider disabled, and a
									// separate empty mesh is destroyed rather than kept.
									if (cm.vertexCount > 0)
									{
										asset.GetComponent<MeshCollider>().sharedMesh = cm;
										asset.GetComponent<MeshCollider>().enabled = true;
										asset.GetComponent<MeshCollider>().sharedMaterial = asset.Template.PhysicMaterial;
									}
									else if (cm != m)
									{
										// Collision mesh is empty but we have used a different mesh. Delete that mesh
										GameObject.DestroyImmediate(cm);
										cm = null;
									}
								}
								using (Utility.ProfilingSample("Apply to MeshRenderer"))
								{
									asset.GetComponent<MeshRenderer>().sharedMaterials = renderMeshJob.OutputMesh.SplitSourceMeshMaterialAssignment.ToArray();
								}
							}
							finally
							{
								// dereference bulky data
								renderMeshJob = null;
								collisionMeshJob = null;
							}

							// ensure created meshes are properly registered
							var container = ProceduralMeshContainerUtility.GetContainerRelatedToGameObject(asset.gameObject);
							// The render mesh is added with true only when the collider has its
							// own mesh.
							if (m == cm)
							{
								container.Add(m, false);
							}
							else
							{
								container.Add(m, true);
								container.Add(cm, false);
							}
						}
					}
					catch (MeshTooLargeException ex)
					{
						Debug.LogErrorFormat("{0}: Mesh '{1}' grows too big ({2} vertices) for RoadAssetRepeat! Please reduce curve segment length or enable support for large meshes!",
							asset.gameObject.scene.path, GameObjectHelper.GetGameObjectPath(asset.gameObject), ex.ExpectedVertexCapacity);
						throw;
					}
				}
            }

            /// <summary>
            /// Get whether the build has finished. If finished, <see cref="WaitFinishBuild"/> will provide the finalization to apply the build to the output
            /// mesh, thereby applying its effectivity.
            /// </summary>
            /// <returns>true if the build has finished execution, false if still in progress</returns>
            internal bool FinishBuild()
            {
                // Non-blocking check, also used as the WaitUntil predicate in DoUpdateMesh, so the
                // build is applied on the first frame its jobs are done.
                if (jobGroup.AllFinished)
                {
                    WaitFinishBuild();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Setup runs on the main thread and captures every input, including a copy of the
            /// preprocessed source meshes. Work then runs on a worker and writes into a
            /// SoftwareMesh, leaving Unity objects to the main thread.
            /// </summary>
            class GeometryBuildJob : IJob
            {
                private SplineMeshGenerator.RenderableMesh outputMesh = null;
                private MeshTooLargeException capturedMeshTooLarge = null;

                private readonly SplineMeshGenerator.MeshType forMeshType;

                private ISpline spline;
                private Matrix4x4 spaceTransform;

                private float startT, endT;
                private bool weldVerticesForCollider;

                private RoadDecorationTemplateBase template;
                private SplineMeshGenerator.MeshGenOptions generationOptions;
                private List<SplineMeshGenerator.PreprocessedSourceMesh> preprocessedSourceMeshes;

                /// <summary>
                /// Volatile so the worker's completion is seen by the main thread. It starts true
                /// so the first Setup is allowed.
                /// </summary>
                private volatile bool isWorkDone = true;

                private SplineMeshGenerator meshGenerator = new SplineMeshGenerator();

                public IMesh TargetMesh = new SoftwareMesh();
                public GeometryBuildJob(SplineMeshGenerator.MeshType forMeshType)
                {
                    this.forMeshType = forMeshType;
                }

                public void Setup(BSpline targetSpline, Matrix4x4 spaceTransform, ICenterOffsetComputator offsetComputator, RoadDecorationTemplateBase template, SplineMeshGenerator.MeshGenOptions generationOptions, float startT, float endT, bool weldVerticesForCollider)
                {
                    if (!isWorkDone)
                        throw new InvalidOperationException("Can not setup job that is not done yet");

                    // The spline is first offset per t through the center offset computator, then
                    // moved into this object's local space.
                    this.spline = new SplineTransformDecorator(
                        new VariedOffsetSplineDecorator(targetSpline.AsLocalSoftwareSpline, offsetComputator),
                        spaceTransform);
                    this.startT = startT;
                    this.endT = endT;
                    this.template = template;
                    this.spaceTransform = spaceTransform;
                    this.generationOptions = generationOptions;
                    this.weldVerticesForCollider = weldVerticesForCollider;

                    // Grab a copy of the source meshes
                    preprocessedSourceMeshes = meshGenerator.GetPreprocessedRenderMeshes(template, forMeshType);

                    OutputMesh = null;
                    capturedMeshTooLarge = null;
                    isWorkDone = false;
                    
                }

                public bool IsWorkDone { get { return isWorkDone; } }

                /// <summary>
                /// Rethrows a size failure captured on the worker when the main thread reads the
                /// result.
                /// </summary>
                public SplineMeshGenerator.RenderableMesh OutputMesh
                {
                    get
                    {
                        if (capturedMeshTooLarge != null)
                            throw capturedMeshTooLarge;
                        return outputMesh;
                    }
                    set { outputMesh = value; }
                }

                /// <summary>
                /// Does nothing unless Setup was called since the last run. The finally block marks
                /// the job done even when generation throws, so it can be set up again.
                /// </summary>
                public void Work(int workerThreadId)
                {
                    if (isWorkDone)
                        return;

                    try
                    {
                        using (Utility.ProfilingSample("Work"))

                        {
							try
							{
								OutputMesh = SplineMeshGenerator.UpdateMeshFromPreprocessedMeshes(
									forMeshType,
									TargetMesh,
									spline,
									startT,
									endT,
									template.MakeLayout(),
									spaceTransform,
									generationOptions,
									preprocessedSourceMeshes);
								// Colors, normals, tangents and UVs are emptied and their
								// thresholds set to infinity, so vertices merge on position alone,
								// within 0.01 units.
								if (forMeshType == SplineMeshGenerator.MeshType.CollisionMesh && weldVerticesForCollider)
								{
									using (Utility.ProfilingSample("VertexWelding"))
									{
										// clear unnecessary vertex data for collider before welding
										OutputMesh.Mesh.colors = new Color[0];
										OutputMesh.Mesh.normals = new Vector3[0];
										OutputMesh.Mesh.tangents = new Vector4[0];
										OutputMesh.Mesh.uv = new Vector2[0];
										OutputMesh.Mesh.uv2 = new Vector2[0];
										OutputMesh.Mesh.uv3 = new Vector2[0];
										OutputMesh.Mesh.uv4 = new Vector2[0];
										VertexWelder.Options opt = VertexWelder.Options.Default;
										opt.MaxColorDistance = float.PositiveInfinity;
										opt.MaxNormalDistance = float.PositiveInfinity;
										opt.MaxTangentDistance = float.PositiveInfinity;
										opt.MaxUVDistance = float.PositiveInfinity;
										opt.MaxDistance = 0.01f;
										new VertexWelder(opt).Apply(OutputMesh.Mesh);
									}
								}
							}
							catch (MeshTooLargeException ex)
							{

								OutputMesh = null;
								capturedMeshTooLarge = ex;
							}
						}
                    }
                    finally
                    {
                        isWorkDone = true;
                    }
                }
            }
        }

        #region IDelayUpdatable
        MonoBehaviour IDelayUpdateable.Behaviour
        {
            get { return this; }
        }
        int IDelayUpdateable.RelativePriority
        {
            get { return 750; }
        }
        void IDelayUpdateable.DelayUpdate()
        {
            UpdateMesh();
        }
        #endregion



        /// <summary>
        /// Maps spline t to the range's normalized u. Example: CurveCount 4 and CurveIndex 1 give
        /// start 0.25 and end 0.5, so t 0.375 yields u 0.5. In WholeCurveSegment mode u spans the
        /// whole curve, not PartBeginT..PartEndT.
        /// </summary>
        float ICenterOffsetComputator.ComputeOffset(float t)
        {
            using (Utility.ProfilingSample("ICenterOffsetComputator.ComputeOffset"))

            {
				var startRealCurveIndex = (Mode == GenerationMode.WholeCurveSegment) ? (1f / spline.CurveCount) * CurveIndex : (PartBeginT);
				var endRealCurveIndex = (Mode == GenerationMode.WholeCurveSegment) ? (1f / spline.CurveCount) * (CurveIndex + 1) : (PartEndT);
				var u = (t - startRealCurveIndex) / (endRealCurveIndex - startRealCurveIndex);
                lock(this)
                {
	                return CenterOffset.Evaluate(u);
                }
            }
        }

        void IQuicklyIterableProceduralGenerator.BeginQuickIteration()
        {
            fastIterationMode = true;
        }
        /// <summary>
        /// Rebuilds only if quick iteration was active, so the steps skipped during it run again.
        /// </summary>
        void IQuicklyIterableProceduralGenerator.EndQuickIteration()
        {
            if (fastIterationMode)
            {
                fastIterationMode = false;
                UpdateMesh();
            }
        }

        #region obsoletes
        public override uint CalculateVertexCountOfResultMesh()
		{
			throw new NotSupportedException();
		}
        #endregion obsoletes
    }
}
