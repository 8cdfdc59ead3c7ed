// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter and the
// UnityEngine.Rendering enum they use (the Unity engine cannot be had here): renderers keep their
// materials (instanced per renderer on first use of materials, as the engine does), property block
// and settings, and report world bounds from their mesh and transform; nothing is drawn and
// skinning is not simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine {
    internal static class BoundsUtility {
        /// <summary>The axis-aligned box around a local box after a matrix moves it.</summary>
        public static Bounds Transform(Matrix4x4 m, Bounds local) {
            Vector3 center = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 extents = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(center, extents * 2f);
        }
    }

    public class Renderer : Component {
        private Material[] m_Materials = new Material[0];
        // The materials this renderer cloned for itself through materials.
        private HashSet<Material> m_OwnInstances = new HashSet<Material>();
        private MaterialPropertyBlock m_PropertyBlock;
        private bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The box of what it draws in its own space.</summary>
        public virtual Bounds localBounds {
            get { return new Bounds(Vector3.zero, Vector3.zero); }
            set { }
        }

        /// <summary>The world-space axis-aligned box around what it draws.</summary>
        public virtual Bounds bounds {
            get { return BoundsUtility.Transform(transform.localToWorldMatrix, localBounds); }
        }

        public Material sharedMaterial {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set {
                if (m_Materials.Length == 0) {
                    m_Materials = new Material[] { value };
                } else {
                    Material[] copy = (Material[])m_Materials.Clone();
                    copy[0] = value;
                    m_Materials = copy;
                }
            }
        }

        public Material[] sharedMaterials {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>All materials, each cloned for this renderer on first use; the array is a copy.</summary>
        public Material[] materials {
            get {
                for (int i = 0; i < m_Materials.Length; i++) {
                    OwnInstance(i);
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        private Material OwnInstance(int slot) {
            Material shared = m_Materials[slot];
            if (shared == null || m_OwnInstances.Contains(shared)) {
                return shared;
            }
            Material instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            HashSet<Material> owned = new HashSet<Material>(m_OwnInstances);
            owned.Add(instance);
            m_OwnInstances = owned;
            Material[] copy = (Material[])m_Materials.Clone();
            copy[slot] = instance;
            m_Materials = copy;
            return instance;
        }

        /// <summary>Fills the given block with a copy of the renderer's (empty when none was set).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) {
            if (properties == null) {
                throw new ArgumentNullException("properties");
            }
            if (m_PropertyBlock == null) {
                properties.Clear();
            } else {
                properties.CopyFrom(m_PropertyBlock);
            }
        }

        /// <summary>Keeps a copy of the block's values; null removes them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) {
            if (properties == null) {
                m_PropertyBlock = null;
                return;
            }
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            m_PropertyBlock = copy;
        }
    }

    public class MeshRenderer : Renderer {
        /// <summary>The bounds of the mesh in the MeshFilter beside it.</summary>
        public override Bounds localBounds {
            get {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Mesh mesh = filter.sharedMesh;
                return mesh == null ? new Bounds(Vector3.zero, Vector3.zero) : mesh.bounds;
            }
            set { }
        }
    }

    public class SkinnedMeshRenderer : Renderer {
        private Mesh m_SharedMesh;
        private Transform[] m_Bones = new Transform[0];
        private List<float> m_BlendShapeWeights = new List<float>();
        private bool m_HasLocalBounds;
        private Bounds m_LocalBounds;

        /// <summary>
        /// A new mesh also gives the renderer its bounds (until they are set), as importing does.
        /// </summary>
        public Mesh sharedMesh {
            get { return m_SharedMesh; }
            set {
                m_SharedMesh = value;
                if (value != null) {
                    List<float> weights = new List<float>(m_BlendShapeWeights);
                    while (weights.Count < value.blendShapeCount) {
                        weights.Add(0f);
                    }
                    m_BlendShapeWeights = weights;
                }
            }
        }

        public Transform[] bones {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Transform rootBone { get; set; }

        public override Bounds localBounds {
            get {
                if (m_HasLocalBounds) {
                    return m_LocalBounds;
                }
                return m_SharedMesh == null ? new Bounds(Vector3.zero, Vector3.zero) : m_SharedMesh.bounds;
            }
            set {
                m_LocalBounds = value;
                m_HasLocalBounds = true;
            }
        }

        /// <summary>The local bounds placed by the root bone (or, without one, by the renderer's transform).</summary>
        public override Bounds bounds {
            get {
                Transform space = rootBone != null ? rootBone : transform;
                return BoundsUtility.Transform(space.localToWorldMatrix, localBounds);
            }
        }
    }

    public class MeshFilter : Component {
        private Mesh m_SharedMesh;
        // The mesh this filter cloned for itself through the mesh property.
        private Mesh m_OwnInstance;

        public Mesh sharedMesh {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; }
        }

        /// <summary>
        /// The filter's own mesh: on first use the shared mesh is cloned for it (or, if there is
        /// none, an empty mesh made).
        /// </summary>
        public Mesh mesh {
            get {
                if (m_SharedMesh == null) {
                    m_SharedMesh = new Mesh();
                    m_OwnInstance = m_SharedMesh;
                } else if (!ReferenceEquals(m_SharedMesh, m_OwnInstance)) {
                    Mesh instance = new Mesh();
                    instance.CopyDataFrom(m_SharedMesh);
                    instance.name = m_SharedMesh.name + " Instance";
                    m_SharedMesh = instance;
                    m_OwnInstance = instance;
                }
                return m_SharedMesh;
            }
            set {
                m_SharedMesh = value;
                m_OwnInstance = value;
            }
        }
    }
}
