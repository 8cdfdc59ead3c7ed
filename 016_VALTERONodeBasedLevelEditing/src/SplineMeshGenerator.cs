/*
 * Builds a deformed mesh by laying copies of prefab parts end to end along a spline. Each part
 * prefab is first split into one vertex-compacted MeshData per submesh, pre-transformed into the
 * prefab's world space, and kept in SplineMeshCache. A layout then picks which part fills each
 * slot and how long that slot is. InstanceGen turns the slots into spline parameter ranges and
 * per-instance bending transforms. MeshGen then pushes every part's vertices through those
 * transforms into per-material buffers on a job network and merges the buffers into one mesh with
 * one submesh per material. GetPreprocessedRenderMeshes must run first, and its result can be
 * passed repeatedly to UpdateMeshFromPreprocessedMeshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using VALTERO;
using VALTERO.Parallelism;
using VALTERO.Tools;
using UnityEngine.Profiling;
using VALTERO.Geometry;
using VALTERO.NodeBasedLevelEditing.Layout1D;

namespace VALTERO.NodeBasedLevelEditing {
    /// <summary>
    /// The class has no instance fields, so every call works only on its arguments and on the
    /// shared SplineMeshCache.
    /// </summary>
    public class SplineMeshGenerator {
        public const float DistanceApproximationStepSizeDefault = 0.01f;
        /// <summary>
        /// One submesh of a source part after splitting. vertices holds only the vertices that this
        /// submesh's triangles reference, and each non-null channel list runs parallel to vertices.
        /// A channel list is set to null when the source mesh lacks that channel, so readers test
        /// for null rather than for an empty list.
        /// </summary>
        public class MeshData {
            /// <summary>
            /// Triangle list into vertices of this same MeshData, three entries per triangle.
            /// </summary>
            public int[]       indices;
            public List<Vector3> vertices = new List<Vector3>();
            public List<Vector3> normals = new List<Vector3>();
            public List<Vector2> uv0     = new List<Vector2>();
            public List<Vector2> uv1     = new List<Vector2>();
            public List<Vector2> uv2     = new List<Vector2>();
            public List<Vector2> uv3     = new List<Vector2>();
            public List<Vector4> tangents= new List<Vector4>();

            /// <summary>
            /// A byte estimate that counts every element of every non-null list at 12*4 = 48 bytes
            /// whatever its type, plus 4 bytes per index. For example, 10 vertices with normals
            /// only and 30 indices give (10+10)*48 + 30*4 = 1080. indices must be set before this
            /// is read.
            /// </summary>
            public int Size { get { return (vertices.Count +
                                           (normals  != null ? normals.Count  : 0) +
                                           (uv0      != null ? uv0.Count      : 0) +
                                           (uv1      != null ? uv1.Count      : 0) +
                                           (uv2      != null ? uv2.Count      : 0) +
                                           (uv3      != null ? uv3.Count      : 0) +
                                           (tangents != null ? tangents.Count : 0)) * 12 * 4
                                   + indices.Length * 4 /* indices are 4 bytes each*/;
            }
            }
        }

        /// <summary>
        /// Result of a mesh update. Entry k of SplitSourceMeshMaterialAssignment is the material
        /// for submesh k of Mesh, and a null entry groups every source submesh that had no
        /// material.
        /// </summary>
        public class RenderableMesh {
            public IMesh                      Mesh;
            public List<Material> SplitSourceMeshMaterialAssignment;
        }

        /// <summary>
        /// Static and writable, so a change reaches every generator; it starts at the constant
        /// declared above.
        /// </summary>
        public static float DistanceApproximationStepSize = DistanceApproximationStepSizeDefault;

        public SplineMeshGenerator() {
        }

#region Interpolators
        /// <summary>
        /// Maps a vertex from a part's local space, where z runs from 0 to the part's Length, onto
        /// the spline. The overload without normal and tangent serves sources that have neither, so
        /// no unused data is rotated.
        /// </summary>
        private interface ITransform {
            void Transform(ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent);
            void Transform(ref Vector3 vertex);
        }

        /// <summary>
        /// Cheap bend that needs only the two end frames of an instance, not the spline itself.
        /// Orientation is slerped between the frames, and position is shifted sideways so that the
        /// part's far end lands on the end point.
        /// </summary>
        private class NonlinearSplineFollowTransform : ITransform {
            private Quaternion d0Quat;

            private Quaternion d1Quat;

            private float      partLength = 0;

            private Vector3    p0;

            private Vector3    p1;

            public NonlinearSplineFollowTransform (float partLength,
                                                   Vector3 splinePoint0,
                                                   Vector3 splinePoint1,
                                                   Quaternion splineDirection0,
                                                   Quaternion splineDirection1) {
                this.partLength  = partLength;
                this.p0 = splinePoint0;
                this.p1 = splinePoint1;
                this.d0Quat = splineDirection0;
                this.d1Quat = splineDirection1;
            }

            public void Transform(ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent) {
                // t is the vertex's fraction along the part: z = 0 gives the start frame and z =
                // partLength the end frame. Quaternion.Slerp and Vector3.Lerp clamp t to [0,1], so
                // vertices beyond either end keep that end's rotation and offset.
                var t = vertex.z / partLength;
                var tquat = Quaternion.Slerp(d0Quat, d1Quat, t);

                Vector3 approxStartDir = (tquat * Vector3.forward).normalized;
                var approxEndPosition = p0 + (approxStartDir * partLength);
                // A straight run of partLength along the current direction would end at
                // approxEndPosition; the miss to p1 is added to p0, and the translation blends
                // toward that point by t. Trace with x = y = 0: z = 0 maps to p0, and z =
                // partLength maps to p0 + (p1 - approxEndPosition) + d1·forward·partLength = p1.
                var sideWayDist = p1 - approxEndPosition;
                var actualMidP  = p0 + sideWayDist;
                var tmat = Matrix4x4.TRS(Vector3.Lerp(p0, actualMidP, t), tquat, Vector3.one);

                // w holds the tangent's handedness sign, so it is saved and restored rather than
                // rotated with xyz.
                var tang = tangent.w;

                // The vertex keeps its own z, so the matrix carries it forward along the rotated
                // axis by z itself, while the translation supplies only the sideways correction.
                vertex = tmat.MultiplyPoint3x4(vertex);
                normal = (tquat * normal);
                tangent = (Vector4) (tquat * (Vector3)tangent);
                tangent.w = tang;
            }

            /// <summary>
            /// Position-only twin of the overload above. The two must stay identical so that parts
            /// with and without normals bend the same way.
            /// </summary>
            public void Transform(ref Vector3 vertex) {
                var t = vertex.z / partLength;
                var tquat = Quaternion.Slerp(d0Quat, d1Quat, t);

                Vector3 approxStartDir = (tquat * Vector3.forward).normalized;
                var approxEndPosition = p0 + (approxStartDir * partLength);
                var sideWayDist = p1 - approxEndPosition;
                var actualMidP  = p0 + sideWayDist;
                var tmat = Matrix4x4.TRS(Vector3.Lerp(p0, actualMidP, t), tquat, Vector3.one);

                vertex = tmat.MultiplyPoint3x4(vertex);
            }
        }

        /// <summary>
        /// Exact bend used for the high-quality option. Each vertex samples the spline at a
        /// parameter interpolated between the instance's t0 and t1, so the part follows the curve
        /// between its end frames as well as at them.
        /// </summary>
        private class SplineFollowTransform : ITransform {
            private readonly ISpline spline;
            private readonly float t0;
            private readonly float t1;
            private readonly bool  ignoreSplineUp;
            private readonly float partLength = 0;

            public SplineFollowTransform (float partLength,
                                          ISpline splineSource,
                                          float t0,
                                          float t1,
                                          bool ignoreSplineUp) {
                this.partLength = partLength;
                this.t0         = t0;
                this.t1         = t1;
                this.ignoreSplineUp = ignoreSplineUp;
                this.spline     = splineSource;
            }

            public void Transform(ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent) {
                var t = vertex.z / partLength;
                // z/partLength maps linearly into [t0, t1]. For example, partLength 2, t0 0.2, t1
                // 0.4 and z 0.5 give t 0.25 and tval 0.25. The mapping is linear in the parameter,
                // not in arc length, so an uneven parameterization stretches the part unevenly.
                var tval = Mathf.Lerp(t0, t1, t);

                var tp = spline.GetLocalPoint(tval);
                // With ignoreSplineUp the frame uses world up, which keeps parts upright whatever
                // the spline's roll.
                var tquat = Quaternion.LookRotation(spline.GetLocalVelocity(tval).normalized,
                                                    ignoreSplineUp ? Vector3.up : spline.GetLocalUp(tval).normalized);

                Vector3 approxStartDir = (tquat * Vector3.forward).normalized;
                // The right-hand matrix first removes the vertex's z, because that distance is
                // already expressed by sampling the spline at tval. Only x and y are then rotated
                // into the frame and offset from the spline point.
                var tmat = Matrix4x4.TRS(tp, tquat, Vector3.one) * Matrix4x4.TRS(new Vector3(0,0, -vertex.z), Quaternion.identity, Vector3.one);

                var tang = tangent.w;
                vertex = tmat.MultiplyPoint3x4(vertex);
                normal = (tquat * normal);
                tangent = (Vector4) (tquat * (Vector3)tangent);
                tangent.w = tang;
            }

            /// <summary>
            /// Position-only twin of the overload above; keep the two in step.
            /// </summary>
            public void Transform(ref Vector3 vertex) {
                var t = vertex.z / partLength;
                var tval = Mathf.Lerp(t0, t1, t);

                var tp = spline.GetLocalPoint(tval);
                var tquat = Quaternion.LookRotation(spline.GetLocalVelocity(tval).normalized,
                                                       ignoreSplineUp ? Vector3.up : spline.GetLocalUp(tval).normalized);

                Vector3 approxStartDir = (tquat * Vector3.forward).normalized;
                var tmat = Matrix4x4.TRS(tp, tquat, Vector3.one) * Matrix4x4.TRS(new Vector3(0, 0, -vertex.z), Quaternion.identity, Vector3.one);

                vertex = tmat.MultiplyPoint3x4(vertex);
            }
        }
#endregion
        /// <summary>
        /// Preprocesses the provider's parts and builds the mesh in one call, returning null when
        /// partProvider is null. The profiler sample is closed in finally, so an exception thrown
        /// during the build, such as MeshTooLargeException, still leaves the samples balanced.
        /// </summary>
        public RenderableMesh UpdateMesh(MeshType   forMeshType,
                                         [CanBeNull]IMesh existingMesh,
                                         ISpline    spline,
                                         float      t0,
                                         float      t1,
                                         [NotNull]IMeshPartsProvider partProvider,
                                         ILayoutItem                 layout,
                                         Matrix4x4  spaceTransform,
                                         MeshGenOptions options) {
            Profiler.BeginSample("SplineMeshGenerator.UpdateMesh");
            try {
                if (partProvider == null) {
                    return null;
                }//if

                var ppsm = GetPreprocessedRenderMeshes(partProvider, forMeshType);
                return UpdateMeshFromPreprocessedMeshes(forMeshType, existingMesh, spline, t0, t1, layout, spaceTransform, options, ppsm);
            } finally {
                Profiler.EndSample();
            }//finally
        }

        /// <summary>
        /// One layout part after splitting. splitSourceMeshes[k] and
        /// splitSourceMeshMaterialAssignment[k] describe the same submesh. Length is the part's
        /// extent along local z, which the bending transforms divide by.
        /// </summary>
        public class PreprocessedSourceMesh {
            [NotNull] public List<MeshData> splitSourceMeshes;
            [NotNull] public List<Material> splitSourceMeshMaterialAssignment;
            public float Length;
        }

        /// <summary>
        /// Entry i of the result matches part i of the provider, and layout items later refer to
        /// parts by that index. Collision parts take geometry from MeshColliders and render parts
        /// from active MeshRenderers. The identity pre-transform means each mesh is placed only by
        /// its own world matrix.
        /// </summary>
        public List<PreprocessedSourceMesh> GetPreprocessedRenderMeshes(IMeshPartsProvider partProvider, MeshType forMeshType) {
            var ret = new List<PreprocessedSourceMesh>();
            for (int i = 0; i < partProvider.NumberOfParts; i++) {
                var ret_splitSourceMeshes    = new List<MeshData>();
                var ret_splitSourceMeshesMat = new List<Material>();
                var part = partProvider.GetPart(i);
                // isCollision is passed as false for both kinds; collision entries still get
                // separate cache keys through the name suffix added in FindCollisionMeshes.
                SplitUpPrefabAndPreTransform(false, 
                                            forMeshType == MeshType.RenderMesh ? FindRenderMeshes(part.Prefab) : FindCollisionMeshes(part.Prefab),
                                            Matrix4x4.identity,                                            
                                            ret_splitSourceMeshes,
                                            ret_splitSourceMeshesMat);

                ret.Add(new PreprocessedSourceMesh {
                    splitSourceMeshes = ret_splitSourceMeshes,
                    splitSourceMeshMaterialAssignment = ret_splitSourceMeshesMat,
                    Length = part.Length
                });
            }//for

            return ret;
        }

        /// <summary>
        /// Static, so preprocessed parts can be reused across calls with different spline ranges or
        /// layouts. Collision output carries only positions, while render output takes every
        /// channel the sources have. Throws MeshTooLargeException when the vertex count reaches the
        /// target mesh's limit.
        /// </summary>
        public static RenderableMesh UpdateMeshFromPreprocessedMeshes(MeshType   forMeshType,
                                         [CanBeNull]IMesh existingMesh,
                                         ISpline    spline,
                                         float      t0,
                                         float      t1,
                                         ILayoutItem                 layout,
                                         Matrix4x4  spaceTransform,
                                         MeshGenOptions options,
                                         List<PreprocessedSourceMesh> ppsm) {
            var igen           = new InstanceGen(spline,
                                                t0,
                                                t1,
                                                options.NoHorizontalSkew,
                                                options.IgnoreSplineUp,
                                                options.HighQuality,
                                                ppsm.ToArray(),
                                                layout);
            // All instances are computed before any mesh building, because MeshGen needs every
            // instance's transform and the instance count per part up front.
            var instanceConfig = igen.GenerateInstances();

            var meshGen        = new MeshGen(spaceTransform,
                                             forMeshType == MeshType.CollisionMesh ?
                                                MeshGen.ChannelMask.Position : 
                                                MeshGen.ChannelMask.All,
                                             ppsm.ToArray(),
                                             instanceConfig);

            return meshGen.Update(existingMesh);
        }

        /// <summary>
        /// The instance id is appended so that two different meshes sharing a name get different
        /// cache keys.
        /// </summary>
        private static string GetUniqueNameOfUnityMesh(Mesh mesh) {
            return mesh.name + ":" + mesh.GetInstanceID();
        }

        /// <summary>
        /// Inactive children are searched, but a renderer is kept only if its own GameObject is
        /// activeSelf and its MeshFilter holds a mesh; the activity of parents is not checked. The
        /// renderer's world matrix is used, so the prefab root's own transform is baked into the
        /// vertices.
        /// </summary>
        private IEnumerable<SourceMesh> FindRenderMeshes(GameObject reference) {
            foreach (var mr in reference.gameObject.GetComponentsInChildren<MeshRenderer>(true)) {
                if (mr.gameObject.activeSelf && mr.GetComponent<MeshFilter>() != null && mr.GetComponent<MeshFilter>().sharedMesh != null) {
                    var unityMesh = mr.GetComponent<MeshFilter>().sharedMesh;
                    yield return new SourceMesh {
                        objectToWorld   = mr.transform.localToWorldMatrix,
                        mesh            = new IdentifiableMesh {
                            Name = GetUniqueNameOfUnityMesh(unityMesh),
                            Mesh = new Unity3dMesh(unityMesh)
                        },
                        subMeshMaterialAssignments = mr.sharedMaterials
                    };
                }
            }
        }

        /// <summary>
        /// Yields the same material count times, one entry per submesh, so collision meshes keep a
        /// per-submesh array shape.
        /// </summary>
        private IEnumerable<PhysicMaterial> GenerateRepeatedPhysicalMaterial(PhysicMaterial m, int count) {
            for (int i = 0; i < count; i++) {
                yield return m;
            }//for
        }

        /// <summary>
        /// Every MeshCollider with a mesh is taken, active or not. The decorator exposes vertex
        /// data only, and no render materials are set, so every collision submesh later resolves to
        /// a null material.
        /// </summary>
        private IEnumerable<SourceMesh> FindCollisionMeshes(GameObject reference) {
            foreach (var mc in reference.gameObject.GetComponentsInChildren<MeshCollider>(true)) {
                if (mc.sharedMesh != null) {
                    var unityMesh = mc.sharedMesh;
                    yield return new SourceMesh {
                        objectToWorld = mc.transform.localToWorldMatrix,
                        mesh = new IdentifiableMesh {
                            Name = GetUniqueNameOfUnityMesh(unityMesh) + "-CollisionOnly",
                            Mesh = new VertexOnlyMeshDecorator(new Unity3dMesh(unityMesh))
                        },
                        subMeshPhysicalMaterialAssignments = new List<PhysicMaterial>(GenerateRepeatedPhysicalMaterial(mc.sharedMaterial, mc.sharedMesh.subMeshCount)).ToArray(),
                    };
                }
            }
        }

        /// <summary>
        /// Appends to both output lists in step: each source mesh adds its split submeshes and one
        /// material per submesh, in source order. The lookup lambda returns null when the renderer
        /// lists fewer materials than the mesh has submeshes, or lists none at all.
        /// </summary>
        void SplitUpPrefabAndPreTransform(bool isCollision,
                                         IEnumerable<SourceMesh> meshes,
                                         Matrix4x4 preTransform,
                                         List<MeshData> splitSourceMeshes,
                                         List<Material> splitSourceMeshMaterialAssignment) {
            foreach (var mr in meshes) {
                Profiler.BeginSample("SplineMeshGenerator.SplitUpPrefabAndPreTransform Part");
                var objToWorld = mr.objectToWorld;
                var mesh = mr.mesh;
                // In preTransform * objToWorld, a point gets the object's own matrix first and
                // preTransform afterwards, so preTransform acts in world space.
                SplitUpMeshAndPreTransform(isCollision,
                                           mesh,
                                           preTransform * objToWorld,
                                           splitSourceMeshes,
                                           splitSourceMeshMaterialAssignment,
                                           (m, smi) => {
                                               if (mr.subMeshMaterialAssignments != null &&
                                                   smi < mr.subMeshMaterialAssignments.Length) {
                                                   return (mr.subMeshMaterialAssignments[smi]);
                                               } else {
                                                   return null;
                                               }
                                           });
                Profiler.EndSample();
            }
        }

        /// <summary>
        /// Splits each mesh in list order with the same pre-transform and lookup; the outputs
        /// accumulate across meshes.
        /// </summary>
        void SplitUpMeshAndPreTransform(bool isCollision,
                                        List<IdentifiableMesh> originalSourceMeshes,
                                        Matrix4x4 preTransform,
                                        List<MeshData> splitSourceMeshes,
                                        List<Material> splitSourceMeshMaterialAssignment,
                                        LookupMaterialForMesh materialLookup) {
            for (int j = 0; j < originalSourceMeshes.Count; j++) {
                var mesh = originalSourceMeshes[j];
                SplitUpMeshAndPreTransform(isCollision,
                                           mesh,
                                           preTransform,
                                           splitSourceMeshes,
                                           splitSourceMeshMaterialAssignment,
                                           materialLookup);
            }//for
        }

        /// <summary>
        /// Only xyz is transformed, as a direction without translation; w, the handedness sign, is
        /// kept.
        /// </summary>
        private static Vector4 RotateTangent(Vector4 tangent,
                                             ref Matrix4x4 trans) {
            Vector3 el3 = (Vector3)tangent;
            el3 = trans.MultiplyVector(el3);
            return new Vector4(el3.x, el3.y, el3.z, tangent.w);
        }

        /// <summary>
        /// Splits one source mesh into a MeshData per submesh with pre-transformed vertices, then
        /// appends those plus one material per submesh. Splits are keyed by collision flag, mesh
        /// name and pre-transform in SplineMeshCache, so a repeat call with the same key reuses the
        /// split and skips reading the source.
        /// </summary>
        private void SplitUpMeshAndPreTransform(bool isCollision,
                                                IdentifiableMesh sourceIdentifiableMesh,
                                                Matrix4x4 preTransform,
                                                List<MeshData> splitSourceMeshes,
                                                List<Material> splitSourceMeshMaterialAssignment,
                                                LookupMaterialForMesh materialLookup) {
            var cachedSplit = SplineMeshCache.Find(isCollision,
                                           sourceIdentifiableMesh.Name,
                                           preTransform);
            if (cachedSplit == null) {
                cachedSplit = new SplineMeshCache.CachedSplitMesh(isCollision,
                                                      sourceIdentifiableMesh.Name,
                                                      preTransform);
                var sourceMesh = sourceIdentifiableMesh.Mesh;
                // Channel arrays are read once up front; an empty array marks a missing channel.
                var sourceVertices = sourceMesh.vertices;
                var sourceNormals = sourceMesh.normals;
                var sourceUV = sourceMesh.uv;
                var sourceUV1 = sourceMesh.uv2;
                var sourceUV2 = sourceMesh.uv3;
                var sourceUV3 = sourceMesh.uv4;
                var sourceTangents = sourceMesh.tangents;

                for (int smi = 0; smi < sourceMesh.subMeshCount; smi++) {
                    var currentPartMesh = new MeshData();
                    // Maps a source vertex index to its index in this submesh's compacted list, so
                    // a shared vertex is copied once and only the vertices this submesh uses are
                    // kept.
                    var previousToNewIndexMap = new Dictionary<int, int>();
                    var sourceTriangles = sourceMesh.GetTriangles(smi);

                    var partTriangles = new List<int>();
                    partTriangles.Capacity = sourceTriangles.Length;
                    // Capacity guess of two vertices per triangle: 300 indices make 100 triangles,
                    // so 200 slots are reserved.
                    var guessListSize = sourceTriangles.Length / 3 * 2;
                    currentPartMesh.vertices.Capacity = guessListSize;
                    // Missing channels become null lists, which Size, the MeshGen constructor and
                    // BuildPartMesh all treat as absent.
                    if (sourceNormals.Length    > 0) currentPartMesh.normals.Capacity = guessListSize;
                    else currentPartMesh.normals  = null;
                    if (sourceUV.Length         > 0) currentPartMesh.uv0.Capacity = guessListSize;
                    else currentPartMesh.uv0      = null;
                    if (sourceUV1.Length        > 0) currentPartMesh.uv1.Capacity = guessListSize;
                    else currentPartMesh.uv1      = null;
                    if (sourceUV2.Length        > 0) currentPartMesh.uv2.Capacity = guessListSize;
                    else currentPartMesh.uv2      = null;
                    if (sourceUV3.Length        > 0) currentPartMesh.uv3.Capacity = guessListSize;
                    else currentPartMesh.uv3      = null;
                    if (sourceTangents.Length   > 0) currentPartMesh.tangents.Capacity = guessListSize;
                    else currentPartMesh.tangents = null;

                    // Example: triangles 5,2,5,7 produce vertices v5,v2,v7 and indices 0,1,0,2,
                    // with new vertices numbered in order of first use.
                    foreach (var triangleIndex in sourceTriangles) {
                        bool contains = previousToNewIndexMap.ContainsKey(triangleIndex);
                        int  newIndex = 0;
                        if (!contains) {
                            newIndex = currentPartMesh.vertices.Count;
                            previousToNewIndexMap.Add(triangleIndex, newIndex);
                            // Positions get the full matrix, including translation; normals and
                            // tangents below get only its rotation and scale.
                            currentPartMesh.vertices.Add(preTransform.MultiplyPoint(sourceVertices[triangleIndex]));
                            if (sourceNormals.Length > 0)
                                currentPartMesh.normals.Add(preTransform.MultiplyVector(sourceNormals[triangleIndex]));

                            if (sourceUV.Length > 0)
                                currentPartMesh.uv0.Add(sourceUV[triangleIndex]);

                            if (sourceUV1.Length > 0)
                                currentPartMesh.uv1.Add(sourceUV1[triangleIndex]);

                            if (sourceUV2.Length > 0)
                                currentPartMesh.uv2.Add(sourceUV2[triangleIndex]);

                            if (sourceUV3.Length > 0)
                                currentPartMesh.uv3.Add(sourceUV3[triangleIndex]);

                            if (sourceTangents.Length > 0)
                                currentPartMesh.tangents.Add(RotateTangent(sourceTangents[triangleIndex], ref preTransform));
                        } else {
                            newIndex = previousToNewIndexMap[triangleIndex];
                        }
                        partTriangles.Add(newIndex);
                    }
                    currentPartMesh.indices = partTriangles.ToArray();

                    cachedSplit.OutputMeshes.Add(currentPartMesh);
                }//for
            }//if

            // Called on cache hits as well as on misses.
            SplineMeshCache.Update(cachedSplit);

                // Materials are looked up on every call rather than cached, so the same split
                // geometry can be paired with different materials. The number added equals
                // subMeshCount, which keeps them one to one with the cached outputs.
                splitSourceMeshes.AddRange(cachedSplit.OutputMeshes);
                for (int smi = 0; smi < sourceIdentifiableMesh.Mesh.subMeshCount; smi++) {
                    splitSourceMeshMaterialAssignment.Add(materialLookup(sourceIdentifiableMesh.Mesh, smi));
                }//for
        }

        /// <summary>
        /// Returns the material for a submesh index, or null when none applies.
        /// </summary>
        private delegate Material LookupMaterialForMesh(IMesh m, int submeshIndex);

        /// <summary>
        /// NoHorizontalSkew measures length on a flattened spline and drops the vertical part of
        /// directions. IgnoreSplineUp uses world up for frames. HighQuality picks the per-vertex
        /// spline-sampling transform over the two-frame approximation.
        /// </summary>
        public struct MeshGenOptions {
                public bool NoHorizontalSkew;
                public bool IgnoreSplineUp;
                public bool HighQuality;
        };

        public enum MeshType {
            RenderMesh,
            CollisionMesh
        }

        /// <summary>
        /// One placed copy of a part. t0 and t1 are the spline parameters at its ends, the
        /// positions and orientations are the spline frames there, and Transformer maps the part's
        /// vertices into place.
        /// </summary>
        private struct MeshInstance {
            public Vector3 StartPosition;
            public Vector3 EndPosition;
            public int     SourceMeshIndex;
            public ITransform Transformer;
            public Quaternion StartOrientation;
            public Quaternion EndOrientation;
            public float t0;
            public float t1;
        }

        /// <summary>
        /// A layout slot before placement: which part to use, and its length in layout units, which
        /// is later scaled to the curve.
        /// </summary>
        private struct MeshInstanceProposal {
            public int SourceMeshIndex;
            public float Length;
        }

        /// <summary>
        /// Name is the cache key, so meshes with the same name share a cached split.
        /// </summary>
        private struct IdentifiableMesh {
            [CanBeNull] public string Name;
            [NotNull] public IMesh Mesh;
        }

        /// <summary>
        /// A mesh found in a prefab together with its world matrix. The render search fills only
        /// subMeshMaterialAssignments, and the collision search fills only
        /// subMeshPhysicalMaterialAssignments.
        /// </summary>
        private struct SourceMesh {
            public Matrix4x4 objectToWorld;
            public IdentifiableMesh mesh;
            public Material[] subMeshMaterialAssignments;
            public PhysicMaterial[] subMeshPhysicalMaterialAssignments;
        }

        /// <summary>
        /// Turns a layout into placed instances. The constructor measures the curve between t0 and
        /// t1 and asks the layout for slots covering that length. GenerateInstances then converts
        /// cumulative slot lengths into spline parameters and builds a transform for each instance.
        /// </summary>
        private class InstanceGen {
            public InstanceGen(ISpline    spline,
                        float      t0,
                        float      t1,
                        bool       NoHorizontalSkew,
                        bool       ignoreSplineUp,
                        bool       HighQuality,
                        PreprocessedSourceMesh[] preprocessedSourceMeshes,
                        ILayoutItem                    layout) {
                this.spline     = spline;
                this.t0         = t0;
                this.t1         = t1;
                this.NoHorizontalSkew = NoHorizontalSkew;
                this.ignoreSplineUp = ignoreSplineUp;
                this.preprocessedSourceMeshes = preprocessedSourceMeshes;
                this.HighQuality = HighQuality;
                this.layout      = layout;
                this.splineForLengthComputations = spline;
                if (NoHorizontalSkew) {
                    // With NoHorizontalSkew, lengths and distance-to-parameter lookups use the
                    // flattened spline, while positions and frames still come from the original
                    // spline.
                    this.splineForLengthComputations = new FlattenedSplineDecorator(splineForLengthComputations);
                }
                BSplineLengthCalculator lcomputer = new BSplineLengthCalculator();
                this.curveLength = lcomputer.ComputeApproximateLength(splineForLengthComputations, t0, t1, 0.001f);
                this.instanceSequence = GenerateSequence();
            }

            private MeshInstanceProposal[] GenerateSequence() {
                // Each slot's Item is cast to int and used as an index into the preprocessed
                // parts, so it must lie within that array.
                var layoutItems = this.layout.Compute(curveLength);
                var instance = new MeshInstanceProposal[layoutItems.Length];

                for (int i = 0; i < layoutItems.Length; i++) {
                    instance[i].SourceMeshIndex = (int)layoutItems[i].Item;
                    instance[i].Length = layoutItems[i].Length;
                }//for
                return instance;
            }

            public List<MeshInstance> GenerateInstances() {
                try {
                // totalLength is the layout's own sum, which may differ from curveLength; the
                // ratio below scales the slots to fit.
                double totalLength = 0;
                for (int i = 0; i < instanceSequence.Length; i++) {
                    totalLength += instanceSequence[i].Length;
                }//for

                int instanceCount = instanceSequence.Length;
                // With no slots there are no instances, and the result is an empty mesh.
                if (instanceCount == 0) {
                    return new List<MeshInstance>();
                }//if

                // instanceCount slots need instanceCount + 1 boundary parameters, the first being
                // t0.
                var tForPartDistances = new float[instanceCount + 1];

                tForPartDistances[0] = t0;
                // Example: a curve length of 10 and slot lengths summing to 8 give 1.25, so a
                // 2-unit slot covers 2.5 units of curve.
                var curveLengthPerUnityDistancePerOneUnitySplineLength = curveLength / totalLength;
                IApproximateTForDistance tForDistanceApproximator = new SplineTApproximatorBinarySearch(splineForLengthComputations, 0.001f);
                for (int i = 0; i < instanceCount; i++) {
                    var partLengthInUnity = instanceSequence[i].Length * curveLengthPerUnityDistancePerOneUnitySplineLength;
                    var partT0 = tForPartDistances[i];
                    // Each boundary is found by walking the slot's scaled length along the spline
                    // from the previous boundary, so the boundaries are cumulative. Any mismatch
                    // at the far end is removed by the rescale below.
                    tForPartDistances[i + 1] = tForDistanceApproximator.ApproximateTForDistance(partT0, (float)partLengthInUnity);
                }//for

                RescaleAllInstancesToTotalSplineLength(tForPartDistances);

                var instanceConfig = new List<MeshInstance>();
                // instanceCount + 1 frames are sampled: frame i starts instance i, and the last
                // frame only sets the end of the final instance.
                for (int i = 0; i < instanceCount + 1; i++) {
                    var distance     = tForPartDistances[i];
                    var direction    = spline.GetLocalVelocity(distance).normalized;
                    var up           = ignoreSplineUp ? Vector3.up : spline.GetLocalUp(distance).normalized;
                    var position = spline.GetLocalPoint(distance);
                    if (NoHorizontalSkew) {
                        // Flattening a purely vertical direction leaves zero length; normalizing
                        // that yields zero, and the check below replaces it with forward.
                        direction.y = 0;
                        direction.Normalize();
                    }

                    if (direction.sqrMagnitude <= float.Epsilon) {
                        direction = Vector3.forward;
                    }

                    var orientation = Quaternion.LookRotation(direction, up);
                    // looks awkward but it's just to set the last element to be the same
                    // as the one before, we only actually need to update the trans matrix
                    if (i == instanceCount) {
                        var instconfigN = instanceConfig[i - 1];
                        instconfigN.EndPosition = position;
                        instconfigN.EndOrientation = orientation;
                        instanceConfig[i - 1] = instconfigN;
                    } else {
                        instanceConfig.Add(new
                            MeshInstance {
                                SourceMeshIndex = instanceSequence[i].SourceMeshIndex,
                                StartOrientation = orientation,
                                StartPosition = position,
                                EndOrientation = orientation,
                                EndPosition = position,
                                t0 = distance,
                                t1 = tForPartDistances[i + 1]
                        });
                    }//if
                }//for

                // Each end is taken from the next instance's start, so neighbouring parts meet
                // with the same position and rotation. With NoHorizontalSkew the end height is
                // held at the start height. The last instance keeps the end that the final frame
                // set.
                for (int i = 0; i < instanceCount - 1; i++) {
                    var current = instanceConfig[i];
                    var next = instanceConfig[i + 1];
                    current.EndPosition = next.StartPosition;
                    current.EndOrientation = next.StartOrientation;
                    if (NoHorizontalSkew) {
                        current.EndPosition.y = current.StartPosition.y;
                    }
                    instanceConfig[i] = current;
                }//for

                for (int i = 0; i < instanceCount; i++) {
                    var current = instanceConfig[i];
                    // partLength is the source part's own Length, not the slot length, so the
                    // source's z range [0, Length] spans the whole instance range; a slot longer
                    // than the part stretches it.
                    var partLength = preprocessedSourceMeshes[instanceSequence[i].SourceMeshIndex].Length;
                    if (HighQuality) {
                        current.Transformer = new SplineFollowTransform(partLength, spline, current.t0, current.t1, ignoreSplineUp);
                    } else {
                        current.Transformer = new NonlinearSplineFollowTransform(partLength,
                                                                                 current.StartPosition,
                                                                                 current.EndPosition,
                                                                                 current.StartOrientation,
                                                                                 current.EndOrientation);
                    }
                    instanceConfig[i] = current;
                }//for

                return instanceConfig;
                } finally {
                }//finally
            }

            /// <summary>
            /// Scales the boundaries so the last one lands on t1 while t0 stays fixed. Example:
            /// with t0 0, t1 1 and a last boundary of 0.8, the factor is 0.8, so 0.4 becomes 0.5
            /// and 0.8 becomes 1.
            /// </summary>
            private void RescaleAllInstancesToTotalSplineLength(float[] splineTforPartDistancesFromSplineStart) {
                double t0 = this.t0;
                double t1 = this.t1;
                var finalLengthComputed = splineTforPartDistancesFromSplineStart[splineTforPartDistancesFromSplineStart.Length - 1];
                var desiredTotalLengthFactor = (finalLengthComputed - t0) / (t1 - t0);
                for (int i = 0; i < splineTforPartDistancesFromSplineStart.Length; i++) {
                    double distWithoutOffset = splineTforPartDistancesFromSplineStart[i] - t0;
                    distWithoutOffset /= desiredTotalLengthFactor;
                    splineTforPartDistancesFromSplineStart[i] = (float)(distWithoutOffset + t0);
                }//for
            }

            private readonly ISpline spline;
            private readonly float   t0;
            private readonly float   t1;
            private PreprocessedSourceMesh[] preprocessedSourceMeshes;
            private readonly bool NoHorizontalSkew;
            private readonly bool ignoreSplineUp;
            private readonly bool HighQuality;
            private readonly float curveLength;
            private MeshInstanceProposal[] instanceSequence;
            private ILayoutItem            layout;
            private readonly ISpline       splineForLengthComputations;
        }

        /// <summary>
        /// Copies every instance's part geometry through its transform into per-material buffers,
        /// then merges the buffers into one mesh. The channels written are those both required and
        /// present in at least one source split mesh.
        /// </summary>
        private class MeshGen {
            /// <summary>
            /// Bit flags. All is -1, so every bit is set, including bits not listed.
            /// </summary>
            [Flags] public enum ChannelMask : int {
                Position =  0x01,
                Normal   =  0x02,
                Tangent  =  0x04,
                UV0      =  0x08,
                UV1      = 0x010,
                UV2      = 0x020,
                UV3      = 0x040,
                All      = -1,
                None     = 0x00,
            };

            private PreprocessedSourceMesh[] preprocessedSourceMeshes;
            /// <summary>
            /// Channels that get output arrays: present in some source and also required.
            /// </summary>
            private ChannelMask              sourceMeshExistingChannels;
            private ChannelMask              requiredChannels;
            private List<MeshInstance>       instances = new List<MeshInstance>();

            /// <summary>
            /// Vertex channel arrays that grow in place. VertexCount counts reserved slots, which
            /// may be filled later by index, and Tris holds one index array per added split mesh.
            /// </summary>
            private class DynamicExpandableMesh {
                public Vector3[] Vertices;
                public Vector2[] Uv0;
                public Vector2[] Uv1;
                public Vector2[] Uv2;
                public Vector2[] Uv3;
                public Vector3[] Normals;
                public Vector4[] Tangents;
                public List<int[]> Tris;
                public int VertexCount;

                public DynamicExpandableMesh(ChannelMask requiredChannels, int initialCapacity) {
                    Vertices = new Vector3[initialCapacity];
                    if ((requiredChannels & ChannelMask.Normal) == ChannelMask.Normal) {
                        Normals = new Vector3[initialCapacity];
                    }
                    if ((requiredChannels & ChannelMask.Tangent) == ChannelMask.Tangent) {
                        Tangents = new Vector4[initialCapacity];
                    }
                    if ((requiredChannels & ChannelMask.UV0) == ChannelMask.UV0) {
                        Uv0 = new Vector2[initialCapacity];
                    }
                    if ((requiredChannels & ChannelMask.UV1) == ChannelMask.UV1) {
                        Uv1 = new Vector2[initialCapacity];
                    }
                    if ((requiredChannels & ChannelMask.UV2) == ChannelMask.UV2) {
                        Uv2 = new Vector2[initialCapacity];
                    }
                    if ((requiredChannels & ChannelMask.UV3) == ChannelMask.UV3) {
                        Uv3 = new Vector2[initialCapacity];
                    }
                    Tris = new List<int[]>(10);
                }

                /// <summary>
                /// Reserves vertexCount slots at the end without writing them, and callers then
                /// write those slots directly. Vertices grows by exactly the requested amount,
                /// relying on the initial capacity to avoid repeated growth.
                /// </summary>
                public void Expand(int vertexCount) {
                    // We do not do actual doubling here because at the very end
                    // we may only need a fraction of the original size
                    if (VertexCount + vertexCount >= Vertices.Length) {
                        Grow(vertexCount);
                    }//if
                    VertexCount += vertexCount;
                }

                private void Grow(int vertexCount) {

                    Array.Resize(ref Vertices, Vertices.Length + vertexCount);
                    if (Uv0 != null)
                        Array.Resize(ref Uv0, Vertices.Length + vertexCount);
                    if (Uv1 != null)
                        Array.Resize(ref Uv1, Vertices.Length + vertexCount);
                    if (Uv2 != null)
                        Array.Resize(ref Uv2, Vertices.Length + vertexCount);
                    if (Uv3 != null)
                        Array.Resize(ref Uv3, Vertices.Length + vertexCount);
                    if (Normals != null)
                        Array.Resize(ref Normals, Vertices.Length + vertexCount);
                    if (Tangents != null)
                        Array.Resize(ref Tangents, Vertices.Length + vertexCount);
                }

                /// <summary>
                /// Copies whole source arrays after the current end. The array for every channel
                /// this mesh holds must be non-null and at least as long as vertices, or Array.Copy
                /// throws.
                /// </summary>
                public void Append(Vector3[] vertices,
                                    Vector2[] uv0,
                                    Vector2[] uv1,
                                    Vector2[] uv2,
                                    Vector2[] uv3,
                                    Vector3[] normals,
                                    Vector4[] tangents) {
                    if (vertices == null) {
                        throw new ArgumentNullException("vertices", "Must at least give vertices to expand mesh");
                    }
                    // We do not do actual doubling here because at the very end
                    // we may only need a fraction of the original size
                    if (VertexCount + vertices.Length >= Vertices.Length) {
                        Grow(vertices.Length);
                    }//if

                    Array.Copy(vertices, 0, Vertices, VertexCount, vertices.Length);
                    if (Uv0 != null)
                        Array.Copy(uv0, 0, Uv0, VertexCount, vertices.Length);
                    if (Uv1 != null)
                        Array.Copy(uv1, 0, Uv1, VertexCount, vertices.Length);
                    if (Uv2 != null)
                        Array.Copy(uv2, 0, Uv2, VertexCount, vertices.Length);
                    if (Uv3 != null)
                        Array.Copy(uv3, 0, Uv3, VertexCount, vertices.Length);
                    if (Normals != null)
                        Array.Copy(normals, 0, Normals, VertexCount, vertices.Length);
                    if (Tangents != null)
                        Array.Copy(tangents, 0, Tangents, VertexCount, vertices.Length);
                    VertexCount += vertices.Length;
                }

                /// <summary>
                /// Cuts every array to VertexCount, dropping unused capacity; it must run only
                /// after all reserved slots are written.
                /// </summary>
                public void Trim() {
                    if (Vertices != null)
                        Array.Resize(ref Vertices, VertexCount);
                    if (Uv0 != null)
                        Array.Resize(ref Uv0, VertexCount);
                    if (Uv1 != null)
                        Array.Resize(ref Uv1, VertexCount);
                    if (Uv2 != null)
                        Array.Resize(ref Uv2, VertexCount);
                    if (Uv3 != null)
                        Array.Resize(ref Uv3, VertexCount);
                    if (Normals != null)
                        Array.Resize(ref Normals, VertexCount);
                    if (Tangents != null)
                        Array.Resize(ref Tangents, VertexCount);
                }
            }

            /// <summary>
            /// One expandable mesh per material, created on first request with the shared channel
            /// set and capacity. Through WrapMat, a null material is a valid key.
            /// </summary>
            private class MaterialSeparatedExpandableMeshes : IEnumerable<DynamicExpandableMesh> {
                private Dictionary<WrapMat, DynamicExpandableMesh> perMatMesh = new Dictionary<WrapMat, DynamicExpandableMesh>();
                private readonly int approximateVertexCount;
                private readonly ChannelMask requiredChannels;

                /// <summary>
                /// Wraps a material so that null can be a dictionary key, which Dictionary refuses
                /// for a bare null reference; equality and hash follow the wrapped material.
                /// </summary>
                struct WrapMat {
                    public Material mat;
                    public override bool Equals(object obj) {
                        if (obj is WrapMat) {
                            return object.Equals(mat, ((WrapMat) obj).mat);
                        }//if
                        return false;
                    }

                    public override int GetHashCode() {
                        return mat == null ? 0 : mat.GetHashCode();
                    }
                }

                public MaterialSeparatedExpandableMeshes(ChannelMask requiredChannels, int approximateVertexCount) {
                    this.approximateVertexCount = approximateVertexCount;
                    this.requiredChannels = requiredChannels;
                }

                public DynamicExpandableMesh GetMeshFor(Material matRaw) {
                    var mat = new WrapMat { mat = matRaw };
                    if (perMatMesh.ContainsKey(mat))
                        return perMatMesh[mat];
                    else {
                        var xmesh = new DynamicExpandableMesh(requiredChannels, approximateVertexCount);
                        perMatMesh[mat] = xmesh;
                        return xmesh;
                    }//if
                }
                /// <summary>
                /// Appends each material's buffer into a fresh mesh and adds all of that buffer's
                /// index arrays as a single submesh, shifted by the vertex count before the append.
                /// Materials go into submeshMaterialAssignments in the same order, so entry k names
                /// submesh k. Buffers must be trimmed first, because Append copies whole arrays.
                /// </summary>
                public void CombineInto(out DynamicExpandableMesh into, IList<Material> submeshMaterialAssignments) {
                    into = new DynamicExpandableMesh(requiredChannels, approximateVertexCount);
                    submeshMaterialAssignments.Clear();
                    foreach (var meshKv in perMatMesh) {
                        var currentVertexCount = into.VertexCount;
                        into.Append(meshKv.Value.Vertices,
                                    meshKv.Value.Uv0,
                                    meshKv.Value.Uv1,
                                    meshKv.Value.Uv2,
                                    meshKv.Value.Uv3,
                                    meshKv.Value.Normals,
                                    meshKv.Value.Tangents);
                        var newTris = new List<int>();
                        var triangles = meshKv.Value.Tris;
                        for (int i = 0; i < triangles.Count; i++) {
                            var tlist = triangles[i];
                            for (int j = 0; j < tlist.Length; j++) {
                                // Example: for a buffer appended after 120 vertices, its index 5
                                // is written as 125.
                                newTris.Add(tlist[j] + currentVertexCount);
                            }
                        }
                        into.Tris.Add(newTris.ToArray());
                        submeshMaterialAssignments.Add(meshKv.Key.mat);
                    }
                   
                }

                public IEnumerator<DynamicExpandableMesh> GetEnumerator() {
                    return perMatMesh.Values.GetEnumerator();
                }
                IEnumerator IEnumerable.GetEnumerator() {
                    return perMatMesh.Values.GetEnumerator();
                }
            }

            public MeshGen(Matrix4x4 spaceTransform,
                            ChannelMask generateChannels,
                            PreprocessedSourceMesh[] preprocessedSourceMeshes,
                            IEnumerable<MeshInstance> instances) {
                    this.preprocessedSourceMeshes = preprocessedSourceMeshes;
                    this.instances = new List<MeshInstance>(instances);
                    requiredChannels = generateChannels;
                    // Position has to be available in the source mesh otherwise we can't do anything
                    this.sourceMeshExistingChannels = ChannelMask.Position;
                    foreach (var partMesh in preprocessedSourceMeshes) {
                        foreach (var splitSourceMesh in partMesh.splitSourceMeshes) {
                            if (splitSourceMesh.normals != null && splitSourceMesh.normals.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.Normal;
                            }
                            if (splitSourceMesh.tangents != null && splitSourceMesh.tangents.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.Tangent;
                            }
                            if (splitSourceMesh.uv0 != null && splitSourceMesh.uv0.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.UV0;
                            }
                            if (splitSourceMesh.uv1 != null && splitSourceMesh.uv1.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.UV1;
                            }
                            if (splitSourceMesh.uv2 != null && splitSourceMesh.uv2.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.UV2;
                            }
                            if (splitSourceMesh.uv3 != null && splitSourceMesh.uv3.Count > 0) {
                                this.sourceMeshExistingChannels |= ChannelMask.UV3;
                            }
                        }
                    }
                    // Masking drops channels that were not asked for, so a collision request for
                    // Position alone keeps only positions.
                    this.sourceMeshExistingChannels &= requiredChannels;
            }

            private static IEnumerable<T> Make<T>(int length) {
                for (int i = 0; i < length; i++) {
                    yield return default(T);
                }//for
            }

            /// <summary>
            /// Runs in phases, each finished before the next one reads its results: measure, check
            /// size, reserve buffers, fill vertices and indices in parallel, trim, combine, then
            /// write to the target mesh on the calling thread. A given existingMesh is overwritten;
            /// otherwise a new mesh is wrapped.
            /// </summary>
            public RenderableMesh
            Update(IMesh existingMesh) {
                    var jobs = new JobNetwork(GlobalJobSystem.Instance);
                    var targetMesh = existingMesh ?? new Unity3dMesh(new Mesh());
                    // A new mesh is used when none is given; its vertex limit is read before any
                    // work is done.
                    var maxSupportedVertexCountInTargetMesh = targetMesh.maxSupportedVertexCount;

                    // The largest part's vertex total across its split meshes, times the instance
                    // count, is the starting capacity for each material buffer. Buffers grow
                    // beyond it when needed.
                    var maxVertexCountForInstance = 0;
                    jobs.AddJob(new DelegateJob("ComputeMaxVertexCount",
                                                () => {
                         for (int partIndex = 0; partIndex < preprocessedSourceMeshes.Length; partIndex++) {
                            var sourceMeshCombinedVertexCount = 0;
                            preprocessedSourceMeshes[partIndex].splitSourceMeshes.ForEach(x => { sourceMeshCombinedVertexCount += x.vertices.Count; });
                            if (sourceMeshCombinedVertexCount > maxVertexCountForInstance) {
                                maxVertexCountForInstance = sourceMeshCombinedVertexCount;
                            }//if
                         }//for
                                                    }));
                    WaitForJobsOn(jobs);

                    // Example: a largest part of 400 vertices and 10 instances give a capacity of
                    // 4000 per material buffer.
                    var maxVertexCount = maxVertexCountForInstance * instances.Count;
                    var targets = new MaterialSeparatedExpandableMeshes(sourceMeshExistingChannels, maxVertexCount);
                    // Sum over all parts and split meshes of instance count times vertex count; it
                    // is written inside the job and read only after the wait.
                    long totalVertexCount = 0;

                    jobs.AddJob(new DelegateJob("ComputeTotalVertexCount",
                                                () => {
                         for (int partIndex = 0; partIndex < preprocessedSourceMeshes.Length; partIndex++) {
                            int instanceCount = 0;
                            var onlyPartInstances = instances.FindAll(x => x.SourceMeshIndex == partIndex);
                            instanceCount = onlyPartInstances.Count;
                            if (instanceCount == 0) continue;

                            for (int i = 0; i < preprocessedSourceMeshes[partIndex].splitSourceMeshes.Count; i++) {
                                var sourceMesh = preprocessedSourceMeshes[partIndex].splitSourceMeshes[i];

                                var sourceVC = sourceMesh.vertices.Count;
                                var allVC = instanceCount * sourceVC;
                                totalVertexCount += allVC;

                            }//for
                        }//for

                                                    }));

                        WaitForJobsOn(jobs);

                        // If it's too large then throw exception early, allows it to be handled better
                        if (totalVertexCount >= maxSupportedVertexCountInTargetMesh) {
                            throw new MeshTooLargeException(totalVertexCount);
                        }//if

                        // Reservations must follow the same part and split-mesh order as the
                        // offset loop below, because each split mesh's offset in its material
                        // buffer is the running total of earlier reservations for that material.
                        jobs.AddJob(new DelegateJob("GrowMeshBuffers",
                                                    () => {
                         for (int partIndex = 0; partIndex < preprocessedSourceMeshes.Length; partIndex++) {
                            int instanceCount = 0;
                            foreach (var inst in instances) {
                                if (inst.SourceMeshIndex == partIndex) instanceCount++;
                            }

                            if (instanceCount == 0) continue;

                            for (int i = 0; i < preprocessedSourceMeshes[partIndex].splitSourceMeshes.Count; i++) {
                                var sourceMesh = preprocessedSourceMeshes[partIndex].splitSourceMeshes[i];
                                var extraMat = preprocessedSourceMeshes[partIndex].splitSourceMeshMaterialAssignment[i];

                                var sourceVC = sourceMesh.vertices.Count;
                                var allVC = instanceCount * sourceVC;
                                if (allVC >= maxSupportedVertexCountInTargetMesh) {
                                    throw new MeshTooLargeException(allVC);
                                }//if

                                var target = targets.GetMeshFor(extraMat);
                                target.Expand(allVC);
                            }//for
                        }//for
                                                    }));
                    WaitForJobsOn(jobs);
                    // Per-material running vertex offsets. The null material uses triOffset
                    // instead, because a Dictionary key cannot be null.
                    Dictionary<Material, int> additionalOffsets = new Dictionary<Material, int>();
                    var triOffset = 0;
                    for (int partIndex = 0; partIndex < preprocessedSourceMeshes.Length; partIndex++) {
                        var onlyPartInstances = instances.FindAll(x => x.SourceMeshIndex == partIndex);
                        var instanceCount = onlyPartInstances.Count;
                        if (instanceCount == 0) continue;

                        for (int i = 0; i < preprocessedSourceMeshes[partIndex].splitSourceMeshes.Count; i++) {
                            var sourceMesh = preprocessedSourceMeshes[partIndex].splitSourceMeshes[i];
                            var extraMat = preprocessedSourceMeshes[partIndex].splitSourceMeshMaterialAssignment[i];
                            var sourceVC = sourceMesh.vertices.Count;
                            var allVC = instanceCount * sourceVC;
                            if (allVC >= maxSupportedVertexCountInTargetMesh) {
                                throw new MeshTooLargeException(allVC);
                            }//if
                            var target = targets.GetMeshFor(extraMat);
                            var myTriOffset = triOffset;
                            if (extraMat == null) {
                                // If extraMat is null, all meshes will never be combined
                                // into another submesh during the CombineInto call
                                myTriOffset = triOffset;
                                triOffset += allVC;
                            } else {
                                // A material seen for the first time starts at offset 0, since
                                // TryGetValue then yields the default 0; later split meshes with
                                // that material start after all earlier ones.
                                if (additionalOffsets.TryGetValue(extraMat, out myTriOffset)) {
                                    additionalOffsets[extraMat] += allVC;
                                } else {
                                    additionalOffsets.Add(extraMat, allVC);
                                }//if
                            }//if

                            // One index array per split mesh, holding instanceCount copies of its
                            // index list; the jobs write disjoint blocks of it.
                            int[] currentTri = new int[instanceCount * sourceMesh.indices.Length];
                            target.Tris.Add(currentTri);

                            // Batches aim at about 5000 vertices per job. For example, 100 source
                            // vertices give 50 instances per vertex job and 1000 per index job.
                            var instancesPerJob = Mathf.Max(1, 5000 / sourceVC);
                            var instancesPerJobIndices = Mathf.Max(1, 5000 / sourceVC) * 20;

                            for (int k = 0; k < instanceCount; k += instancesPerJob) {
                                // Copy needed because k is variable outside of job
                                var firstInstance = k;
                                var lastInstance = Mathf.Min(k + instancesPerJob, instanceCount);
                                jobs.AddJob(new DelegateJob("BuildPart",
                                                            () => {
                                                                for (int j = firstInstance; j < lastInstance; j++) {
                                                                    // runIndex is the instance's vertex offset within
                                                                    // this split mesh's block; BuildPartMesh recovers
                                                                    // the instance as runIndex divided by the vertex
                                                                    // count.
                                                                    var runIndex = j * sourceVC;
                                                                    BuildPartMesh(sourceMesh,
                                                                        runIndex,
                                                                        onlyPartInstances,
                                                                        myTriOffset,
                                                                        target,
                                                                        currentTri);
                                                                }//for
                                                            }));
                            }//for

                            for (int k = 0; k < instanceCount; k += instancesPerJobIndices) {
                                // Copy needed because k is variable outside of job
                                var firstInstance = k;
                                var lastInstance = Mathf.Min(k + instancesPerJobIndices, instanceCount);

                                jobs.AddJob(new DelegateJob("BuildPartIndices",
                                                            () => {
                                                                for (int j = firstInstance; j < lastInstance; j++) {
                                                                    ComputePartMeshIndices(myTriOffset, currentTri, sourceMesh.indices, sourceVC, j);
                                                                }//for

                                                            }));
                            }//for
                        }//for
                    }//for

                    // Vertex and index jobs write disjoint ranges, so they run together; Tris.Add
                    // already happened on this thread before the jobs started.
                    WaitForJobsOn(jobs);

                    // Each buffer is trimmed in its own job, as the buffers are separate objects.
                    foreach (var partMesh in targets) {
                        jobs.AddJob(new DelegateJob("TrimPartMeshes",
                                                    () => {
                                                    partMesh.Trim();
                                                    }));
                    }

                    WaitForJobsOn(jobs);

                    DynamicExpandableMesh combined = null;
                    List<Material> subMeshMaterialAssignments = new List<Material>();

                    jobs.AddJob(new DelegateJob("CombineIntoTargetMesh",
                                () => {
                                    // combined is assigned inside the job and read only after the
                                    // wait.
                                    targets.CombineInto(out combined, subMeshMaterialAssignments);
                                    combined.Trim();
                                }));

                    WaitForJobsOn(jobs);

                    // Only required channels are assigned, and a required channel missing from
                    // every source has a null array in combined.
                    if ((requiredChannels & ChannelMask.Position) != 0) {
                        targetMesh.vertices = combined.Vertices;
                    }//if
                    if ((requiredChannels & ChannelMask.Normal) != 0) {
                        targetMesh.normals = combined.Normals;
                    }//if
                    if ((requiredChannels & ChannelMask.UV0) != 0) {
                        targetMesh.uv = combined.Uv0;
                    }//if
                    if ((requiredChannels & ChannelMask.UV1) != 0) {
                        targetMesh.uv2 = combined.Uv1;
                    }//if
                    if ((requiredChannels & ChannelMask.UV2) != 0) {
                        targetMesh.uv3 = combined.Uv2;
                    }//if
                    if ((requiredChannels & ChannelMask.UV3) != 0) {
                        targetMesh.uv4 = combined.Uv3;
                    }//if
                    if ((requiredChannels & ChannelMask.Tangent) != 0) {
                        targetMesh.tangents = combined.Tangents;
                    }//if

                    // The submesh count is set before the triangles, so each index passed to
                    // SetTriangles exists.
                    targetMesh.subMeshCount = combined.Tris.Count;
                    for (int k = 0; k < combined.Tris.Count; k++)
                        targetMesh.SetTriangles(combined.Tris[k], k);

                    return new RenderableMesh {
                        Mesh = targetMesh,
                        SplitSourceMeshMaterialAssignment = subMeshMaterialAssignments
                    };
            }

            private static void WaitForJobsOn(JobNetwork buildJobs) {
                buildJobs.WaitAllFinished();
            }

            /// <summary>
            /// Transforms one instance's copy of a split mesh into target slots starting at
            /// allMeshTriangleOffset + index. index is the instance number times the vertex count,
            /// so b recovers the instance: with 100 vertices, index 300 is instance 3. UVs are
            /// copied unchanged.
            /// </summary>
            private static void BuildPartMesh(MeshData sourceMesh,
                                              int index,
                                              List<MeshInstance> onlyPartInstances,
                                              int allMeshTriangleOffset,
                                              MeshGen.DynamicExpandableMesh target,
                                              int[] tris) {
                var sourceVertices = sourceMesh.vertices;
                var sourceNormals = sourceMesh.normals;
                var sourceTangents = sourceMesh.tangents;
                var sourceUv0 = sourceMesh.uv0;
                var sourceUv1 = sourceMesh.uv1;
                var sourceUv2 = sourceMesh.uv2;
                var sourceUv3 = sourceMesh.uv3;

                var c = sourceVertices.Count;
                var n = index;
                var b = n / c;
                ITransform currentMover = onlyPartInstances[b].Transformer;
                if (sourceNormals == null && sourceTangents == null) {
                    // We don't need to separate these branches but we're trying to avoid the loop conditionals
                    // which we would have when checking either of these are null
                    for (int i = 0; i < c; i++) {
                        var tvec = sourceVertices[i];
                        currentMover.Transform(ref tvec);
                        var index2 = allMeshTriangleOffset + n + i;
                        // We're not allowed to write directly to UnityEngine.Mesh property so copy to array and later back again
                        target.Vertices[index2] = tvec;

                    }//for
                } else {
                for (int i = 0; i < c; i++) {
                    var tvec  = sourceVertices[i];
                    // Placeholders stand in for a missing channel only so that the three-argument
                    // Transform can run; they are never written.
                    var tnorm = sourceNormals == null ? Vector3.up : sourceNormals[i];
                    var ttan = sourceTangents == null ? Vector4.one : sourceTangents[i];
                    currentMover.Transform(ref tvec, ref tnorm, ref ttan);

                    var index2 = allMeshTriangleOffset + n + i;
                    // We're not allowed to write directly to UnityEngine.Mesh property so copy to array and later back again
                    target.Vertices[index2] = tvec;
                    if (sourceNormals != null)
                        target.Normals[index2] = tnorm;
                    if (sourceTangents != null)
                        target.Tangents[index2] = ttan;
                }//for
                }//if

                if (sourceUv0 != null) {
                    for (int i = 0; i < c; i++) {
                        target.Uv0[allMeshTriangleOffset + n + i] = sourceUv0[i];
                    }//for
                }//if
                if (sourceUv1 != null) {
                    for (int i = 0; i < c; i++) {
                        target.Uv1[allMeshTriangleOffset + n + i] = sourceUv1[i];
                    }//for
                }//if
                if (sourceUv2 != null) {
                    for (int i = 0; i < c; i++) {
                        target.Uv2[allMeshTriangleOffset + n + i] = sourceUv2[i];
                    }//for
                }//if
                if (sourceUv3 != null) {
                    for (int i = 0; i < c; i++) {
                        target.Uv3[allMeshTriangleOffset + n + i] = sourceUv3[i];
                    }//for
                }//if
            }

            /// <summary>
            /// Writes one instance's block of indices, shifted to its vertices. Example: instanceID
            /// 2, 6 source indices, sourceVC 4 and offset 10 give triOffset 12 and vOffset 18, so
            /// source index 3 is written as 21.
            /// </summary>
            private static void ComputePartMeshIndices(int allMeshTriangleOffset,
                                                       int[] tris,
                                                       int[] sourceTriangles,
                                                       int sourceVC,
                                                       int instanceID) {
                int triOffset = instanceID * sourceTriangles.Length;
                int vOffset = instanceID * sourceVC + allMeshTriangleOffset;
                for (int j = 0; j < sourceTriangles.Length; j++) {
                    tris[triOffset + j] = sourceTriangles[j] + vOffset;
                }//for
            }
        }//class

    }//class
}//namespace
