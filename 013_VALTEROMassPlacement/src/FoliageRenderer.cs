/*
 * Scatters foliage instances over the mesh of the attached MeshCollider and draws them with GPU
 * instancing. DoDistribute groups database elements by radius and casts a grid of downward rays
 * for each group. It filters each hit by the foliage density, slope and layers packed into vertex
 * colours, then stores instances per element index in Groups. UpdateAllMatrices turns the
 * instances into TRS matrices in blocks of up to BlockSize; the blocks are cleared before
 * serialization and rebuilt after it. On each variable-frame update, every group is drawn when the
 * main camera is within CullDistance of the cached bounds, and Groups[i] is always drawn with
 * FoliageSource.Elements[i].
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.DelayedUpdateQueue;
using VALTERO.MassPlacement;
using VALTERO.SlopeBasedBlending;
using VALTERO.Tools;
using VALTERO.Tweaking;
using VALTERO.UpdateLoop;

namespace VALTERO.MassPlacement
{
    /// <summary>
    /// ExecuteInEditMode makes OnEnable and the serialization callbacks run in the editor as well,
    /// so distribution and drawing happen there too.
    /// </summary>
    [RequireComponent(typeof(MeshCollider))]
    [ExecuteInEditMode]
    public class FoliageRenderer : MonoBehaviour, ISerializationCallbackReceiver, IVariableFrameUpdateable,
        IDelayUpdateable
    {
        /// <summary>
        /// These statics are shared by every FoliageRenderer. DrawAll also pushes CullDistance to
        /// shaders as a global fade distance.
        /// </summary>
        [TweakableItemFloat("FoliageRenderer.CullDistance", Min = 0f, Max = 2000f)]
        public static float CullDistance = 100f;

        [TweakableItemBoolean("FoliageRenderer.Rendering", DefaultBooleanNames.EnabledDisabled)]
        public static bool RenderingIsEnabled = true;

        /// <summary>
        /// Matrices per DrawMeshInstanced call. 1000 stays below that call's limit of 1023
        /// instances.
        /// </summary>
        private const int BlockSize = 1000;
        public FoliageDatabase FoliageSource;
        /// <summary>
        /// FuzzyScale is the amplitude, and FuzzyNoiseScale the spatial frequency, of the Perlin
        /// noise added to each sample's slope. This roughens the edges of slope bands.
        /// </summary>
        public float FuzzyScale = 0.03f;
        public float FuzzyNoiseScale = 2.582f;
        public float SlopeSizeFactorPower = 10f;

        [Serializable]
        public struct Instance
        {
            public Vector3 Position;
            public Vector3 Scale;
            public Quaternion Rotation;
        }

        /// <summary>
        /// One batch of matrices, passed whole to a single instanced draw call.
        /// </summary>
        [Serializable]
        private class InstanceBlock
        {
            public Matrix4x4[] Matrices;
        }

        /// <summary>
        /// All instances of one foliage element. Only Instances is meant to persist; Blocks is a
        /// cache that UpdateAllMatrices derives from it.
        /// </summary>
        [Serializable]
        private class InstanceGroup
        {
            public List<Instance> Instances;
            public InstanceBlock[] Blocks;
        }

        /// <summary>
        /// The position in this list equals the element index in FoliageSource.Elements, because
        /// DoDistribute sorts by that index before filling it.
        /// </summary>
        [SerializeField] private List<InstanceGroup> Groups;
        /// <summary>
        /// World-space collider bounds, cached by RefreshBounds and used only for the camera
        /// distance cull.
        /// </summary>
        [SerializeField] private Bounds bounds;

        /// <summary>
        /// One downward ray hit on the collider mesh, with the data needed to interpolate
        /// per-vertex normals and blend parameters.
        /// </summary>
        private struct Sample
        {
            public Vector3 Position;
            public int TriangleIndex;
            public Vector3 BarycentricCoordinate;
        }

        /// <summary>
        /// Returns how strongly the point lies on an allowed layer. Each triangle vertex scores 1
        /// when its vertical (or horizontal) layer is in includedLayers and 0 otherwise; the
        /// barycentric weights average these scores and the slope thresholds. slopeFactor picks the
        /// vertical score once slope reaches the threshold and the horizontal score at 0.5 or more
        /// below it. Example: threshold 0.3 and slope 0.1 give 1 - 0.4 = 0.6, so 60% vertical and
        /// 40% horizontal. A result of 0 means no contributing vertex carries an allowed layer.
        /// </summary>
        private static float GetPredominantLayerStrengths(BlendParameters bp0, BlendParameters bp1, BlendParameters bp2,
            Vector3 weights, float slope, float blendSharpness, int[] includedLayers)
        {
            Vector3 layersIncludedV = new Vector3(Array.IndexOf(includedLayers, bp0.VerticalLayer) == -1 ? 0f : 1f,
                Array.IndexOf(includedLayers, bp1.VerticalLayer) == -1 ? 0f : 1f,
                Array.IndexOf(includedLayers, bp2.VerticalLayer) == -1 ? 0f : 1f);
            Vector3 layersIncludedH = new Vector3(Array.IndexOf(includedLayers, bp0.HorizontalLayer) == -1 ? 0f : 1f,
                Array.IndexOf(includedLayers, bp1.HorizontalLayer) == -1 ? 0f : 1f,
                Array.IndexOf(includedLayers, bp2.HorizontalLayer) == -1 ? 0f : 1f);
            float degreeV = Vector3.Dot(weights, layersIncludedV);
            float degreeH = Vector3.Dot(weights, layersIncludedH);
            float slopeThreshold = Vector3.Dot(weights,
                new Vector3(bp0.SlopeThreshold, bp1.SlopeThreshold, bp2.SlopeThreshold));
            float slopeFactor = 1f - Mathf.Clamp((slopeThreshold - slope) * 2f, 0f, 1f);
            return Mathf.Lerp(degreeH, degreeV, slopeFactor);
        }

        /// <summary>
        /// Grid cells are objectRadius / SampleSize wide (radius 2 and SampleSize 4 give 0.5).
        /// Every pattern sample is placed in every cell and cast down onto the collider. The mesh
        /// must have one vertex colour per vertex, because blend parameters are indexed by vertex.
        /// </summary>
        private static Sample[] CreateWorldSpaceSamplesOnTerrain(float seed, PlacementDistribution distribution,
            MeshCollider mc, float objectRadius, float distanceMin, float distanceMax)
        {
            SlopeBasedColorBitsPacker bitPacker = new SlopeBasedColorBitsPackerForDefaultShader();
            int[] triangles = mc.sharedMesh.triangles;
            Vector3[] normals = mc.sharedMesh.normals;

            BlendParameters[] allBlendParameters = Array.ConvertAll(mc.sharedMesh.colors32, x =>
            {
                BlendParameters bp = default(BlendParameters);
                bitPacker.UnpackTextureIndices(SlopeBasedColorBitsPacker.Unpack(x), out bp.VerticalLayer,
                    out bp.HorizontalLayer, out bp.SlopeThreshold, out bp.UVScale, out bp.FoliageDensity);
                return bp;
            });

            List<Sample> samples = new List<Sample>();
            float sampleStep = objectRadius / distribution.SampleSize;
            var bounds = mc.bounds;
            var boundsMax = bounds.max;
            var size = bounds.size;
            var boundsMin = bounds.min;
            // The grid is aligned to multiples of the step and starts 1 unit above the top of the
            // bounds, so the rays begin outside the mesh.
            Vector3 gridStart = new Vector3(Mathf.Floor(boundsMin.x / sampleStep) * sampleStep, boundsMax.y + 1f,
                Mathf.Floor(boundsMin.z / sampleStep) * sampleStep);
            // The offsets depend only on seed. DoDistribute always passes 0, so every radius group
            // uses the same grid shift.
            var ox = Mathf.PerlinNoise(0f, seed);
            var oz = Mathf.PerlinNoise(0.5f, seed);
            gridStart += new Vector3(ox, 0, oz) * sampleStep;
            // The extra step covers the partial cell left by flooring the start and by the noise
            // shift.
            int stepCountX = Mathf.CeilToInt(size.x / sampleStep) + 1;
            int stepCountZ = Mathf.CeilToInt(size.z / sampleStep) + 1;
            for (int stepX = 0; stepX < stepCountX; stepX++)
            {
                for (int stepZ = 0; stepZ < stepCountZ; stepZ++)
                {
                    float increment = 1f / distribution.Samples.Count;
                    for (int i = 0; i < distribution.Samples.Count; i++)
                    {
                        PlacementDistribution.Sample sample = distribution.Samples[i];
                        Vector2 posInGrid = sample.Position * sampleStep + new Vector2(stepX * sampleStep, stepZ * sampleStep);
                        Vector3 wordSpacePosition = new Vector3(posInGrid.x, 0, posInGrid.y) + gridStart;
                        if (bounds.Contains(wordSpacePosition))
                        {
                            continue;
                        }
                        Ray ray = new Ray(wordSpacePosition, Vector3.down);
                        // The ray length of size.y + 2 reaches from 1 unit above the bounds to 1
                        // unit below them.
                        if (mc.Raycast(ray, out RaycastHit hit, size.y + 2f))
                        {
                            int triangleIndex = hit.triangleIndex;
                            BlendParameters bp0 = allBlendParameters[triangles[triangleIndex * 3]];
                            BlendParameters bp1 = allBlendParameters[triangles[triangleIndex * 3 + 1]];
                            BlendParameters bp2 = allBlendParameters[triangles[triangleIndex * 3 + 2]];
                            float foliageDensityInInterpolatedBarycentricCoord = Vector3.Dot(hit.barycentricCoordinate,
                                new Vector3(bp0.FoliageDensity, bp1.FoliageDensity, bp2.FoliageDensity));
                            // Density decides how many pattern samples survive. Sample i is kept
                            // only when density ≥ (i+1)/count, so with 4 samples and density 0.5
                            // only samples 0 and 1 (thresholds 0.25 and 0.5) are placed. The order
                            // of the pattern's samples therefore matters.
                            if (foliageDensityInInterpolatedBarycentricCoord < (i + 1) * increment)
                            {
                                continue;
                            }
                             
                            samples.Add(new Sample()
                            {
                                Position = hit.point,
                                BarycentricCoordinate = hit.barycentricCoordinate,
                                TriangleIndex = hit.triangleIndex
                            });
                        }
                    }
                }
            }

            return samples.ToArray();
        }

        UnityEngine.MonoBehaviour IDelayUpdateable.Behaviour => this;

        int IDelayUpdateable.RelativePriority => -1000;

        /// <summary>
        /// Caches the bounds, registers for per-frame drawing, and queues a delayed DoDistribute
        /// through IDelayUpdateable.DelayUpdate, so placement is rebuilt after every enable.
        /// </summary>
        void OnEnable()
        {
            RefreshBounds();
            UpdateablesMasterLoop.VariableFrameUpdateables.Add(this);
            UpdateQueue.Enqueue(this);
        }

        /// <summary>
        /// Stops drawing but leaves the generated instances in place.
        /// </summary>
        private void OnDisable()
        {
            UpdateablesMasterLoop.VariableFrameUpdateables.Remove(this);
        }

        [ContextMenu("Distribute")]
        public void Distribute()
        {
            DoDistribute();
        }

        /// <summary>
        /// Groups is replaced first, so a missing collider or database leaves an empty list and
        /// nothing is drawn.
        /// </summary>
        private void DoDistribute()
        {
            Groups = new List<InstanceGroup>();
            var mc = GetComponent<MeshCollider>();
            if (mc != null && FoliageSource != null)
            {
                SlopeBasedColorBitsPacker bitPacker = new SlopeBasedColorBitsPackerForDefaultShader();
                int[] triangles = mc.sharedMesh.triangles;
                Vector3[] normals = mc.sharedMesh.normals;

                BlendParameters[] allBlendParameters = Array.ConvertAll(mc.sharedMesh.colors32, x =>
                {
                    BlendParameters bp = default(BlendParameters);
                    bitPacker.UnpackTextureIndices(SlopeBasedColorBitsPacker.Unpack(x), out bp.VerticalLayer,
                        out bp.HorizontalLayer, out bp.SlopeThreshold, out bp.UVScale, out bp.FoliageDensity);
                    return bp;
                });
                // Keyed by the exact float radius. Elements in the same bucket share one sample
                // set, and each sample goes to only one of them, so they compete for spots instead
                // of stacking.
                Dictionary<float, List<int>> collidersToFoliage = new Dictionary<float, List<int>>();
                for (var i = 0; i < FoliageSource.Elements.Count; i++)
                {
                    var elem = FoliageSource.Elements[i];
                    if (!collidersToFoliage.TryGetValue(elem.Radius, out var list))
                    {
                        list = new List<int>();
                        collidersToFoliage.Add(elem.Radius, list);
                    }
                    list.Add(i);
                }

                Dictionary<int, InstanceGroup> allInstanceGroups = new Dictionary<int, InstanceGroup>();
                Matrix4x4 localToWorld = transform.localToWorldMatrix;
                // The inverse transpose maps mesh normals to world space correctly, even when the
                // transform has non-uniform scale.
                Matrix4x4 localToWorldIT = localToWorld.inverse.transpose;
                foreach (var kp in collidersToFoliage)
                {
                    var collisionRadius = kp.Key;
                    // The seed comes from the object position and the radius, so the same inputs
                    // repeat the same choices. The number and order of prng calls per sample
                    // (pick, size, yaw) then fix every later result, so changing them reshuffles
                    // all placements.
                    PseudoRandomNumberGenerator prng = new PseudoRandomNumberGenerator(transform.position.GetHashCode() * collisionRadius.GetHashCode());
                    var worldSpaceSamplePositions = CreateWorldSpaceSamplesOnTerrain(0f,
                        FoliageSource.DefaultPlacementDistribution, mc, collisionRadius, 1f, 120f);

                    // Every element in the bucket gets a group, even one that ends up with no
                    // instances, so each element index has an entry.
                    foreach (var foliageIndex in kp.Value)
                    {
                        allInstanceGroups.Add(foliageIndex,
                            new InstanceGroup()
                            {
                                Instances = new List<Instance>(worldSpaceSamplePositions.Length)
                            });
                    }

                    for (int i = 0; i < worldSpaceSamplePositions.Length; i++)
                    {
                        var sample = worldSpaceSamplePositions[i];
                        int triangleIndex = sample.TriangleIndex;
                        // The vertex normals in mesh space are blended with the hit's barycentric
                        // weights to get a smooth normal at the point.
                        Vector3 normal = normals[triangles[triangleIndex * 3]] *
                                         sample.BarycentricCoordinate.x +
                                         normals[triangles[triangleIndex * 3 + 1]] *
                                         sample.BarycentricCoordinate.y +
                                         normals[triangles[triangleIndex * 3 + 2]] *
                                         sample.BarycentricCoordinate.z;
                        Vector3 worldSpaceNormal = localToWorldIT.MultiplyVector(normal).normalized;
                        // 0 on flat ground and 1 on a vertical wall; a 45° face gives about 0.29.
                        float slope = 1f - Vector3.Dot(worldSpaceNormal, Vector3.up);
                        // Perlin output is roughly 0..1, so the fuzz is about ±FuzzyScale/2
                        // (±0.015 by default).
                        float fuzz = (Mathf.PerlinNoise(sample.Position.x * FuzzyNoiseScale,
                                          sample.Position.z * FuzzyNoiseScale) - 0.5f) * FuzzyScale;
                        slope += fuzz;
                        // The element is chosen before the slope and layer tests, so a sample
                        // rejected for that element is not offered to the others in its bucket.
                        int index = kp.Value[prng.Range(0, kp.Value.Count)];
                        var foliage = FoliageSource.Elements[index];
                        // Samples whose slope falls outside the element's band are rejected.
                        if (slope < foliage.MinSlope || slope > foliage.MaxSlope)
                        {
                            continue;
                        }
                        BlendParameters bp0 = allBlendParameters[triangles[triangleIndex * 3]];
                        BlendParameters bp1 = allBlendParameters[triangles[triangleIndex * 3 + 1]];
                        BlendParameters bp2 = allBlendParameters[triangles[triangleIndex * 3 + 2]];
                        float allowedStrength = GetPredominantLayerStrengths(bp0, bp1, bp2,
                            sample.BarycentricCoordinate, slope, 0f, foliage.GrowsOnLayers);
                        // Any positive strength passes; the value does not thin the result
                        // further.
                        if (allowedStrength <= 0f)
                        {
                            continue;
                        }
                        float sizeVariation = prng.Range(foliage.MinScale, foliage.MaxScale);
                        Quaternion allowedOrientation = Quaternion.identity;
                        // At 0 the plant stays upright; at 1 its up axis follows the ground
                        // normal. Values in between blend the two rotations.
                        if (foliage.GroundAlignmentStrength > 0f)
                        {
                            allowedOrientation = Quaternion.Lerp(Quaternion.identity,
                                Quaternion.FromToRotation(Vector3.up, worldSpaceNormal),
                                foliage.GroundAlignmentStrength);
                        }

                        // Random yaw is applied in local space, then the ground tilt. For scale, t
                        // = Lerp(0.8, 1, noise) × sizeVariation, clamped to 0..1 by Lerp. Example:
                        // Min 0.5, Max 1.5, sizeVariation 1.0 and noise 0.5 give t 0.9 and a
                        // uniform scale of 1.4.
                        allInstanceGroups[index].Instances.Add(new Instance()
                        {
                            Position = sample.Position,
                            Rotation = allowedOrientation * Quaternion.Euler(0, prng.Range(0f, 360f), 0),
                            Scale = Mathf.Lerp(foliage.MinScale, foliage.MaxScale,
                                        Mathf.Lerp(0.8f,
                                            1f,
                                            Mathf.PerlinNoise(sample.Position.x * 21.218f,
                                                sample.Position.z * 21.218f)) *
                                        sizeVariation) * Vector3.one
                        });
                    }
                }

                // Sorting by element index keeps Groups aligned with FoliageSource.Elements,
                // whatever order the dictionary yields.
                var sortedGroups = new List<KeyValuePair<int, InstanceGroup>>(allInstanceGroups);
                sortedGroups.Sort((x, y) => x.Key.CompareTo(y.Key));
                Groups.AddRange(sortedGroups.ConvertAll(x => x.Value));
            }

            try
            {
                // Matrices are rebuilt before the bounds refresh, so the new instances are ready
                // to draw on the next frame.
                UpdateAllMatrices();
            }
            finally
            {
            }

            RefreshBounds();
        }

        /// <summary>
        /// Pairs each group with the element at the same index, so Elements must still have at
        /// least Groups.Count entries in matching order when this runs.
        /// </summary>
        void DrawAll()
        {
            try
            {
                Shader.SetGlobalFloat("_VegetationFoliageFadeOutDistance", CullDistance);
                for (int i = 0; i < Groups.Count; i++)
                {
                    var g = FoliageSource.Elements[i];
                    var group = Groups[i];
                    DrawFoliageElement(ref g, ref group);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Blocks are null after serialization has cleared them. In that case the matrices of every
        /// group are rebuilt at once, not only this one.
        /// </summary>
        void DrawFoliageElement(ref FoliageDatabase.Element foliageElement, ref InstanceGroup group)
        {
            if (group.Blocks == null)
            {
                UpdateAllMatrices();
            }
            for (int i = 0; i < foliageElement.SharedMesh.subMeshCount; i++)
            {
                DrawBlocksForSubmesh(ref foliageElement, ref group, i);
            }
        }

        /// <summary>
        /// Draws one instanced call per block for this submesh, with no property block and the
        /// element's shadow mode.
        /// </summary>
        void DrawBlocksForSubmesh(ref FoliageDatabase.Element foliageElement, ref InstanceGroup group, int submeshIndex)
        {
            if (foliageElement.SharedMaterials.Length <= submeshIndex)
            {
                return;
            }
            for (int i = 0; i < group.Blocks.Length; i++)
            {
                InstanceBlock block = group.Blocks[i];
                // A submesh with no matching material is not drawn.
                Graphics.DrawMeshInstanced(
                    foliageElement.SharedMesh,
                    submeshIndex,
                    foliageElement.SharedMaterials[submeshIndex],
                    block.Matrices,
                    block.Matrices.Length,
                    null,
                    foliageElement.ShadowCasting);
            }
        }

        /// <summary>
        /// Comparing squared distances avoids a square root. SqrDistance is 0 when the camera is
        /// inside the bounds, so those are always drawn.
        /// </summary>
        bool IsVisibleFromMainCamera()
        {
            return Camera.main != null &&
                   bounds.SqrDistance(Camera.main.transform.position) < CullDistance * CullDistance;
        }

        /// <summary>
        /// Existing block arrays are resized rather than reallocated. The count is instances /
        /// BlockSize + 1, so 2500 instances give blocks of 1000, 1000 and 500, while 2000 give a
        /// trailing empty block, drawn with count 0.
        /// </summary>
        void UpdateAllMatrices()
        {
            for (int i = 0; i < Groups.Count; i++)
            {
                int elementsInGroup = Groups[i].Instances.Count;
                int matrixBlockCount = elementsInGroup / BlockSize + 1;
                if (Groups[i].Blocks == null)
                {
                    Groups[i].Blocks = new InstanceBlock[matrixBlockCount];
                }
                else
                {
                    Array.Resize(ref Groups[i].Blocks, matrixBlockCount);
                }

                for (int bi = 0; bi < matrixBlockCount; bi++)
                {
                    // For 2500 instances and bi = 2 this is min(1000, 500) = 500.
                    int elementCount = Mathf.Min(BlockSize, elementsInGroup - BlockSize * bi);
                    InstanceBlock block = Groups[i].Blocks[bi];
                    if (block == null || block.Matrices == null)
                    {
                        block = new InstanceBlock() { Matrices = new Matrix4x4[elementCount] };
                        Groups[i].Blocks[bi] = block;
                    }
                    else
                    {
                        Array.Resize(ref block.Matrices, elementCount);
                    }
                }

                for (var instanceIndex = 0; instanceIndex < Groups[i].Instances.Count; instanceIndex++)
                {
                    // For example, instance 1234 goes to block 1, slot 234.
                    var blockIndex = instanceIndex / BlockSize;
                    var elementIndex = instanceIndex % BlockSize;
                    Instance instance = Groups[i].Instances[instanceIndex];
                    ref Matrix4x4 matrix = ref Groups[i].Blocks[blockIndex].Matrices[elementIndex];
                    matrix = Matrix4x4.TRS(instance.Position, instance.Rotation, instance.Scale);
                }
            }
        }

        /// <summary>
        /// Redistributes at once, with no delay queue.
        /// </summary>
        private void OnTerrainShapeChanged()
        {
            Distribute();
        }

        private void OnSlopeBasedBlendingMeshPaintFinished()
        {
            Distribute();
        }

        /// <summary>
        /// Uses whichever Collider is on this object; RequireComponent guarantees a MeshCollider.
        /// </summary>
        void RefreshBounds()
        {
            bounds = GetComponent<Collider>().bounds;
        }

        /// <summary>
        /// Clearing Blocks keeps the derived matrices out of the saved data; only the instance
        /// lists are stored.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            foreach (InstanceGroup ig in Groups)
            {
                ig.Blocks = null;
            }
        }

        /// <summary>
        /// Rebuilds the matrix blocks that OnBeforeSerialize dropped.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            UpdateAllMatrices();
        }

        void IVariableFrameUpdateable.VariableFrameUpdate()
        {
            CullAndDraw();
        }

        /// <summary>
        /// Runs every variable frame and returns early when there is no database, rendering is
        /// switched off, or the camera is out of range.
        /// </summary>
        void CullAndDraw()
        {
            if (FoliageSource == null || !RenderingIsEnabled)
            {
                return;
            }
            try
            {
                if (!IsVisibleFromMainCamera())
                {
                    return;
                }

                DrawAll();
            }
            finally
            {
            }
        }

        /// <summary>
        /// Runs the distribution that OnEnable queued.
        /// </summary>
        void IDelayUpdateable.DelayUpdate()
        {
            DoDistribute();
        }
    }
}
