/*
 * Keeps generated spline meshes in a process-wide list, looked up by mesh identity, pre-transform
 * and collision flag. Find scans the list for a matching key, and Update stores an entry and
 * evicts the least recently stamped entries while the total size would exceed a fixed budget. Only
 * Update writes LRUTime; Find leaves it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace VALTERO.NodeBasedLevelEditing
{
    public static class SplineMeshCache
    {
        /// <summary>
        /// 1 &lt;&lt; 17 &lt;&lt; 10 is 2^27, which is 134,217,728.
        /// </summary>
        public const int MeshCacheSizeInBytes = 1 << 17 << 10; /*128MB*/

        public class CachedSplitMesh
        {
            /// <summary>
            /// Two keys are equal only when all three fields match; the hash combines the same
            /// three fields by XOR.
            /// </summary>
            public struct Key
            {
                public string UniqueMeshIdentification;
                public Matrix4x4 PreTransform;
                public bool IsCollision;

                public override int GetHashCode()
                {
                    return UniqueMeshIdentification.GetHashCode() ^ PreTransform.GetHashCode() ^ IsCollision.GetHashCode();
                }

                public override bool Equals(object obj)
                {
                    if (obj is Key)
                    {
                        var key = (Key)obj;
                        return (key.UniqueMeshIdentification.Equals(UniqueMeshIdentification)
                                && key.PreTransform.Equals(PreTransform)
                                && key.IsCollision.Equals(IsCollision));
                    }
                    return false;
                }
            }

            #region Fields

            public Key HashKey;

            public List<SplineMeshGenerator.MeshData> OutputMeshes
                = new List<SplineMeshGenerator.MeshData>();
            /// <summary>
            /// Set from DateTime.UtcNow.ToBinary() by Update; eviction removes the entry with the
            /// smallest value first.
            /// </summary>
            public long LRUTime;

            #endregion

            #region Constructor

            public CachedSplitMesh(bool isCollision, string uniqueMeshIdentification, Matrix4x4 preTransform)
            {
                HashKey = new Key()
                {
                    IsCollision = isCollision,
                    UniqueMeshIdentification = uniqueMeshIdentification,
                    PreTransform = preTransform
                };
            }

            #endregion

            #region Properties

            /// <summary>
            /// Recomputed on every read from the MeshData sizes, so it reflects later changes to
            /// OutputMeshes.
            /// </summary>
            public int Size
            {
                get
                {
                    return OutputMeshes.Sum((x) => x.Size);
                }
            }

            #endregion

            #region Public Methods

            public override int GetHashCode()
            {
                return HashKey.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is CachedSplitMesh)
                {
                    CachedSplitMesh other = (CachedSplitMesh)obj;
                    return other.HashKey.Equals(HashKey);
                }
                return false;
            }

            #endregion
        }

        public static void Clear()
        {
            Cache.Clear();
        }

        private static List<CachedSplitMesh> Cache = new List<CachedSplitMesh>();

        public static int FillSize
        {
            get
            {
                return Cache.Sum((x) => x.Size);
            }
        }

        /// <summary>
        /// Linear search; returns null when no entry matches.
        /// </summary>
        public static CachedSplitMesh Find(bool collision, string uniqueMeshIdentification, Matrix4x4 preTransform)
        {
            var key = new CachedSplitMesh.Key()
            {
                IsCollision = collision,
                UniqueMeshIdentification = uniqueMeshIdentification,
                PreTransform = preTransform
            };

            return Cache.Find(x => x.HashKey.Equals(key));
        }
        
        /// <summary>
        /// An entry whose size alone reaches the budget is never stored. A mesh whose key is
        /// already present only gets a new timestamp; otherwise older entries are dropped until it
        /// fits, and then it is added.
        /// </summary>
        public static void Update(CachedSplitMesh mesh)
        {
            var additionalSize = mesh.Size;
            if (additionalSize >= MeshCacheSizeInBytes)
                return;
            mesh.LRUTime = DateTime.UtcNow.ToBinary();
            if (!Cache.Contains(mesh))
            {
                // Sorts newest first so the oldest entry is last and removed; the total is
                // recomputed after each removal.
                while (Cache.Sum((x) => x.Size) + additionalSize > MeshCacheSizeInBytes)
                {
                    Cache.Sort((x, y) => y.LRUTime.CompareTo(x.LRUTime));
                    Cache.RemoveAt(Cache.Count - 1);
                }
                Cache.Add(mesh);
            }
        }
    }
}
