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
        /// Draws one mesh many times from the Instances array, with one draw call per submesh.
        /// </summary>
        [Tooltip("Will recalculate instance matrices from instance array before each draw. If False, you need to manually call UpdateMatrics() but it will save processing time for static instances")]
        public bool ContinousMatrixUpdate;

        MeshFilter meshFilter;
        Matrix4x4[] instanceMatrices;

        void Awake()
        {
            meshFilter = GetComponent<MeshFilter>();
            instanceMatrices = new Matrix4x4[0];
            // The matrices are built once here, so later edits to Instances only show after
            // UpdateAllMatrices or while ContinousMatrixUpdate is on.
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
                Graphics.DrawMeshInstanced(
                    meshFilter.sharedMesh,
                    i,
                    Materials.Length <= i ? null : Materials[i],
                    instanceMatrices);
            }
        }

        public void UpdateAllMatrices()
        {
            // Resizing keeps the existing buffer when the length is unchanged, which avoids an
            // allocation on each frame when updates are continuous.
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
