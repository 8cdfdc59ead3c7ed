/*
 * Draws the MeshFilter's shared mesh at every entry of Instances, using GPU instancing on each
 * Update. Awake caches the filter and builds the matrices. Update can rebuild them, then copies
 * them in chunks into a reusable buffer for each submesh that has a material.
 */
using UnityEngine;

namespace VALTERO.MassPlacement
{
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class InstancedMeshRenderer : MonoBehaviour
    {
        [System.Serializable]
        public struct Instance
        {
            public Vector3 Position;
            public Vector3 Scale;
            public Quaternion Rotation;
        }

        public Instance[] Instances;
        public Material[] Materials;
        /// <summary>
        /// Draws one mesh many times from the Instances array, with one draw call per submesh and
        /// batch of instances.
        /// </summary>
        [Tooltip("Will recalculate instance matrices from instance array before each draw. If False, you need to manually call UpdateMatrics() but it will save processing time for static instances")]
        public bool ContinousMatrixUpdate;

        MeshFilter meshFilter;
        Matrix4x4[] instanceMatrices;
        // Graphics.DrawMeshInstanced draws at most this many instances per call.
        const int MaxInstancesPerBatch = 1023;
        /// <summary>
        /// This buffer is reused every frame to avoid allocation. Only its first count entries are
        /// drawn, so leftovers from a larger earlier chunk are ignored.
        /// </summary>
        Matrix4x4[] batchMatrices = new Matrix4x4[MaxInstancesPerBatch];

        void Awake()
        {
            meshFilter = GetComponent<MeshFilter>();
            instanceMatrices = new Matrix4x4[0];
            UpdateAllMatrices();
        }

        void Update()
        {
            if (ContinousMatrixUpdate)
            {
                UpdateAllMatrices();
            }

            for (int i = 0; i < meshFilter.sharedMesh.subMeshCount; i++)
            {
                // A submesh with no material at the same index is skipped.
                if (Materials.Length <= i)
                {
                    continue;
                }
                // 2500 instances give chunks starting at 0, 1023 and 2046, with counts 1023, 1023
                // and 454.
                for (int start = 0; start < instanceMatrices.Length; start += MaxInstancesPerBatch)
                {
                    int count = Mathf.Min(MaxInstancesPerBatch, instanceMatrices.Length - start);
                    System.Array.Copy(instanceMatrices, start, batchMatrices, 0, count);
                    Graphics.DrawMeshInstanced(
                        meshFilter.sharedMesh,
                        i,
                        Materials[i],
                        batchMatrices,
                        count);
                }
            }
        }

        /// <summary>
        /// Resizes the matrix array to match Instances. If Instances is edited without calling this
        /// (or enabling ContinousMatrixUpdate), stale matrices keep being drawn.
        /// </summary>
        public void UpdateAllMatrices()
        {
            System.Array.Resize(ref instanceMatrices, Instances.Length);
            for (int j = 0; j < Instances.Length; j++)
            {
                Instance i = Instances[j];
                ref Matrix4x4 matrix = ref instanceMatrices[j];
                matrix = Matrix4x4.TRS(i.Position, i.Rotation, i.Scale);
            }
        }
    }
}
