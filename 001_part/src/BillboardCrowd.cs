using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges one randomly chosen preset mesh per child transform into a single mesh on this object's
/// MeshFilter, and runs in edit mode as well as play mode.
/// </summary>
[ExecuteInEditMode]
public class BillboardCrowd : MonoBehaviour {

    public Mesh[] Presets;
    public Transform OptimizeSortByDistanceToThis;

    /// <summary>
    /// Created in OnEnable and destroyed in OnDisable, so RebuildMesh needs OnEnable to have run
    /// first.
    /// </summary>
    private Mesh mesh;
    public int Seed = 32837;

    private void OnEnable() {
        mesh = new Mesh();
        mesh.name = "CombinedCrowd";
        GetComponent<MeshFilter>().sharedMesh = mesh;
        RebuildMesh();
    }

    private void OnDisable() {
        // DestroyImmediate is used because Destroy is not allowed in edit mode.
        DestroyImmediate(mesh);
    }

    [ContextMenu("Randomize")]
    public void Randomize() {
        Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        RebuildMesh();
    }

    [ContextMenu("Rebuild")]
    public void RebuildMesh() {
        mesh.Clear(true);

        int childCount = transform.childCount;
        // All random draws come from this one generator in a fixed order: every preset index
        // first, then three values per child. Reordering the draws changes the layout a given Seed
        // produces.
        VALTERO.Tools.IRandomNumberGenerator rng = new VALTERO.Tools.PseudoRandomNumberGenerator(Seed);

        // Sort children by distance to the origin
        List<Transform> randomSortedChildren = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) {
            randomSortedChildren.Add(transform.GetChild(i));
        }

        Vector3 origin = Vector3.zero;
        if (OptimizeSortByDistanceToThis != null) {
            origin = OptimizeSortByDistanceToThis.position;
        }

        // Sorts ascending by squared distance, which keeps the same order as true distance without
        // a square root. Nearer children's triangles therefore come first in the index buffer.
        randomSortedChildren.Sort((a, b) => (a.position - origin).sqrMagnitude.CompareTo((b.position - origin).sqrMagnitude));

        // Get preset indices
        List<int> presetIndices = new List<int>();

        uint vertexCount = 0;
        uint indexCount = 0;
        for (int i = 0; i < childCount; i++) {
            // Presets must hold at least one mesh, or the indexing below throws.
            int presetIndex = rng.Range(0, Presets.Length);
            presetIndices.Add(presetIndex);

            vertexCount += (uint)Presets[presetIndex].vertexCount;
            // Only submesh 0 of each preset is counted and copied.
            indexCount += Presets[presetIndex].GetIndexCount(0);
        }

        // Setup meshdata
        List<Vector3> vertices = new List<Vector3>((int)vertexCount);
        List<Vector2> uv0 = new List<Vector2>((int)vertexCount);
        List<Vector3> normals = new List<Vector3>((int)vertexCount);
        List<Vector4> uv1 = new List<Vector4>((int)vertexCount);
        List<Vector4> uv2 = new List<Vector4>((int)vertexCount);
        List<int> triangles = new List<int>((int)indexCount);

        for (int i = 0; i < childCount; i++) {
            // Get transform
            Matrix4x4 matrix = transform.worldToLocalMatrix * randomSortedChildren[i].localToWorldMatrix;
            Mesh presetMesh = Presets[presetIndices[i]];
            // Shifts preset indices past earlier instances: if the first preset has 4 vertices,
            // the second instance's index 0 becomes 4.
            int vIndexOffset = vertices.Count;

            // Random rendering params
            float tintGreyness = rng.Range(0f, 1f);
            float sizeVariation = rng.Range(0.8f, 1.2f);
            float swaySpeed = rng.Range(0f, 0.1f);

            // Get instance data
            Vector3 instancePosition = randomSortedChildren[i].localPosition;
            Vector4 random1 = new Vector4(tintGreyness, sizeVariation, swaySpeed, 0.0f);
            Vector4 random2 = new Vector4(instancePosition.x, instancePosition.y, instancePosition.z, 0.0f);

            // Vertices which need transformation
            foreach (Vector3 vertex in presetMesh.vertices) {
                vertices.Add(matrix.MultiplyPoint(vertex));
                // Every vertex of one instance gets the same per-instance values.
                uv1.Add(random1);
                uv2.Add(random2);
            }

            // Vertex data with only straight copy
            uv0.AddRange(presetMesh.uv);
            // UVs and normals are copied untransformed, so normals ignore child rotation.
            normals.AddRange(presetMesh.normals);

            // Indices need extra calculations
            var indices = presetMesh.GetIndices(0);
            for (int j = 0; j < indices.Length; j++) {
                triangles.Add(indices[j] + vIndexOffset);
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uv0);
        mesh.SetUVs(1, uv1);
        mesh.SetUVs(2, uv2);
        mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
        mesh.RecalculateBounds();
        // Tangents are computed after normals and uv0 are set.
        mesh.RecalculateTangents();
        mesh.UploadMeshData(false);
    }
}
