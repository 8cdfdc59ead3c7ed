// Stand-in for UnityEngine's Mesh, MeshTopology and UnityEngine.Rendering.IndexFormat (the Unity
// engine cannot be had here): a mesh keeps its vertex channels, submesh indices and blend shapes,
// checks them as the engine does (sizes, index ranges, 16-bit limit) and computes bounds, normals
// and tangents; nothing is uploaded or rendered.
// Every change replaces whole arrays and never writes into one that is already held, so a
// member-wise copy of a mesh (Object.Instantiate) never shares data that changes later.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public enum IndexFormat {
        UInt16 = 0,
        UInt32 = 1
    }
}

namespace UnityEngine {
    public enum MeshTopology {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object {
        private sealed class SubMesh {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
            public int baseVertex;
        }

        private sealed class BlendShapeFrame {
            public float weight;
            public Vector3[] deltaVertices;
            public Vector3[] deltaNormals;
            public Vector3[] deltaTangents;
        }

        private sealed class BlendShape {
            public string name;
            public BlendShapeFrame[] frames;
        }

        private const int UvChannelCount = 8;

        private Vector3[] m_Vertices = new Vector3[0];
        // A null channel is absent from the vertex layout.
        private Vector3[] m_Normals;
        private Vector4[] m_Tangents;
        private Color[] m_Colors;
        private Vector4[][] m_Uvs = new Vector4[UvChannelCount][];
        private int[] m_UvDimensions = new int[UvChannelCount];
        private BoneWeight[] m_BoneWeights;
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private SubMesh[] m_SubMeshes = new SubMesh[] { new SubMesh() };
        private BlendShape[] m_BlendShapes = new BlendShape[0];
        private Bounds m_Bounds;
        private Rendering.IndexFormat m_IndexFormat = Rendering.IndexFormat.UInt16;
        private bool m_IsReadable = true;
        private bool m_IsDynamic;

        public Mesh() {
        }

        // ---------------------------------------------------------------- general

        public bool isReadable { get { return m_IsReadable; } }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Bounds bounds {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public Rendering.IndexFormat indexFormat {
            get { return m_IndexFormat; }
            set {
                if (value == Rendering.IndexFormat.UInt16 && m_Vertices.Length > 65535) {
                    Debug.LogError("Mesh '" + name + "' has " + m_Vertices.Length + " vertices; a 16-bit index format can not address them.");
                    return;
                }
                m_IndexFormat = value;
            }
        }

        /// <summary>
        /// Only records the flag, which this stub reads nowhere but in CopyDataFrom, so calling it
        /// changes no other behaviour here; Unity uses it as a hint that the mesh's GPU buffers
        /// will be updated often.
        /// </summary>
        public void MarkDynamic() {
            m_IsDynamic = true;
        }

        /// <summary>
        /// Nothing is uploaded here, and the vertex and index data stay in memory even when
        /// markNoLongerReadable is true; only isReadable drops, which makes the getters log an
        /// error and return empty arrays. Unity instead sends the data to the GPU and, with
        /// markNoLongerReadable, frees the system-memory copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) {
            if (markNoLongerReadable) {
                m_IsReadable = false;
            }
        }

        /// <summary>
        /// Removes all vertex data, indices and blend shapes. With keepVertexLayout the channels
        /// the mesh had stay in its layout (and are sized with the next vertex array); without,
        /// only positions remain.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            m_Vertices = new Vector3[0];
            if (keepVertexLayout) {
                if (m_Normals != null) { m_Normals = new Vector3[0]; }
                if (m_Tangents != null) { m_Tangents = new Vector4[0]; }
                if (m_Colors != null) { m_Colors = new Color[0]; }
                if (m_BoneWeights != null) { m_BoneWeights = new BoneWeight[0]; }
                Vector4[][] uvs = new Vector4[UvChannelCount][];
                for (int i = 0; i < UvChannelCount; i++) {
                    uvs[i] = m_Uvs[i] == null ? null : new Vector4[0];
                }
                m_Uvs = uvs;
            } else {
                m_Normals = null;
                m_Tangents = null;
                m_Colors = null;
                m_BoneWeights = null;
                m_Uvs = new Vector4[UvChannelCount][];
                m_UvDimensions = new int[UvChannelCount];
            }
            m_SubMeshes = new SubMesh[] { new SubMesh() };
            m_BlendShapes = new BlendShape[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
            m_IsReadable = true;
        }

        private bool CheckReadable(string channel) {
            if (m_IsReadable) {
                return true;
            }
            Debug.LogError("Not allowed to access " + channel + " on mesh '" + name + "' (isReadable is false; Read/Write must be enabled in import settings)");
            return false;
        }

        // ---------------------------------------------------------------- positions

        public Vector3[] vertices {
            get { return CheckReadable("vertices") ? (Vector3[])m_Vertices.Clone() : new Vector3[0]; }
            set { SetVerticesInternal(value == null ? new Vector3[0] : (Vector3[])value.Clone()); }
        }

        public void SetVertices(List<Vector3> inVertices) {
            SetVerticesInternal(inVertices == null ? new Vector3[0] : inVertices.ToArray());
        }

        private void SetVerticesInternal(Vector3[] newVertices) {
            int count = newVertices.Length;
            if (m_IndexFormat == Rendering.IndexFormat.UInt16 && count > 65535) {
                Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices with a 16-bit index format (mesh '" + name + "', " + count + " vertices).");
                return;
            }
            if (count < m_Vertices.Length) {
                int referenced = MaxReferencedVertex() + 1;
                if (count < referenced) {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
            }
            if (count != m_Vertices.Length) {
                // Every other channel of the layout follows the new vertex count.
                m_Normals = Resized(m_Normals, count);
                m_Tangents = Resized(m_Tangents, count);
                m_Colors = Resized(m_Colors, count);
                m_BoneWeights = Resized(m_BoneWeights, count);
                Vector4[][] uvs = new Vector4[UvChannelCount][];
                for (int i = 0; i < UvChannelCount; i++) {
                    uvs[i] = Resized(m_Uvs[i], count);
                }
                m_Uvs = uvs;
            }
            m_Vertices = newVertices;
        }

        private int MaxReferencedVertex() {
            int max = -1;
            foreach (SubMesh sub in m_SubMeshes) {
                foreach (int index in sub.indices) {
                    if (index + sub.baseVertex > max) {
                        max = index + sub.baseVertex;
                    }
                }
            }
            return max;
        }

        private static T[] Resized<T>(T[] array, int count) {
            if (array == null) {
                return null;
            }
            T[] result = new T[count];
            Array.Copy(array, result, Math.Min(count, array.Length));
            return result;
        }

        /// <summary>
        /// Checks a vertex channel against the vertex count: null or empty removes the channel, a
        /// different size is refused with the engine's error and leaves the channel unchanged.
        /// </summary>
        private bool AcceptChannel(int length, string channel) {
            if (length == 0 || length == m_Vertices.Length) {
                return true;
            }
            Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        // ---------------------------------------------------------------- normals, tangents, colors

        public Vector3[] normals {
            get {
                if (!CheckReadable("normals") || m_Normals == null || m_Vertices.Length == 0) {
                    return new Vector3[0];
                }
                return (Vector3[])m_Normals.Clone();
            }
            set {
                int length = value == null ? 0 : value.Length;
                if (AcceptChannel(length, "normals")) {
                    m_Normals = length == 0 ? null : (Vector3[])value.Clone();
                }
            }
        }

        public void SetNormals(List<Vector3> inNormals) {
            normals = inNormals == null ? null : inNormals.ToArray();
        }

        public Vector4[] tangents {
            get {
                if (!CheckReadable("tangents") || m_Tangents == null || m_Vertices.Length == 0) {
                    return new Vector4[0];
                }
                return (Vector4[])m_Tangents.Clone();
            }
            set {
                int length = value == null ? 0 : value.Length;
                if (AcceptChannel(length, "tangents")) {
                    m_Tangents = length == 0 ? null : (Vector4[])value.Clone();
                }
            }
        }

        public Color[] colors {
            get {
                if (!CheckReadable("colors") || m_Colors == null || m_Vertices.Length == 0) {
                    return new Color[0];
                }
                return (Color[])m_Colors.Clone();
            }
            set {
                int length = value == null ? 0 : value.Length;
                if (AcceptChannel(length, "colors")) {
                    m_Colors = length == 0 ? null : (Color[])value.Clone();
                }
            }
        }

        /// <summary>The same channel as colors, seen as bytes.</summary>
        public Color32[] colors32 {
            get {
                Color[] source = colors;
                Color32[] result = new Color32[source.Length];
                for (int i = 0; i < source.Length; i++) {
                    result[i] = source[i];
                }
                return result;
            }
            set {
                int length = value == null ? 0 : value.Length;
                if (AcceptChannel(length, "colors32")) {
                    if (length == 0) {
                        m_Colors = null;
                        return;
                    }
                    Color[] converted = new Color[length];
                    for (int i = 0; i < length; i++) {
                        converted[i] = value[i];
                    }
                    m_Colors = converted;
                }
            }
        }

        // ---------------------------------------------------------------- texture coordinates

        public Vector2[] uv { get { return GetUv2D(0); } set { SetUv2D(0, value); } }
        public Vector2[] uv2 { get { return GetUv2D(1); } set { SetUv2D(1, value); } }
        public Vector2[] uv3 { get { return GetUv2D(2); } set { SetUv2D(2, value); } }
        public Vector2[] uv4 { get { return GetUv2D(3); } set { SetUv2D(3, value); } }

        private static void CheckUvChannel(int channel) {
            if (channel < 0 || channel >= UvChannelCount) {
                throw new ArgumentOutOfRangeException("channel", channel, "The uv channel must be in 0..7.");
            }
        }

        private Vector4[] GetUvRaw(int channel) {
            CheckUvChannel(channel);
            if (!CheckReadable("uv" + (channel == 0 ? "" : (channel + 1).ToString())) || m_Uvs[channel] == null || m_Vertices.Length == 0) {
                return new Vector4[0];
            }
            return m_Uvs[channel];
        }

        private Vector2[] GetUv2D(int channel) {
            Vector4[] raw = GetUvRaw(channel);
            Vector2[] result = new Vector2[raw.Length];
            for (int i = 0; i < raw.Length; i++) {
                result[i] = new Vector2(raw[i].x, raw[i].y);
            }
            return result;
        }

        private void SetUvRaw(int channel, Vector4[] values, int dimension) {
            CheckUvChannel(channel);
            int length = values == null ? 0 : values.Length;
            string channelName = channel == 0 ? "uv" : "uv" + (channel + 1);
            if (!AcceptChannel(length, channelName)) {
                return;
            }
            Vector4[][] uvs = (Vector4[][])m_Uvs.Clone();
            int[] dimensions = (int[])m_UvDimensions.Clone();
            uvs[channel] = length == 0 ? null : values;
            dimensions[channel] = length == 0 ? 0 : dimension;
            m_Uvs = uvs;
            m_UvDimensions = dimensions;
        }

        private void SetUv2D(int channel, Vector2[] values) {
            Vector4[] raw = null;
            if (values != null) {
                raw = new Vector4[values.Length];
                for (int i = 0; i < values.Length; i++) {
                    raw[i] = new Vector4(values[i].x, values[i].y, 0f, 0f);
                }
            }
            SetUvRaw(channel, raw, 2);
        }

        public void SetUVs(int channel, List<Vector2> uvs) {
            SetUv2D(channel, uvs == null ? null : uvs.ToArray());
        }

        public void SetUVs(int channel, List<Vector4> uvs) {
            SetUvRaw(channel, uvs == null ? null : uvs.ToArray(), 4);
        }

        // ---------------------------------------------------------------- skinning

        public BoneWeight[] boneWeights {
            get {
                if (!CheckReadable("boneWeights") || m_BoneWeights == null || m_Vertices.Length == 0) {
                    return new BoneWeight[0];
                }
                return (BoneWeight[])m_BoneWeights.Clone();
            }
            set {
                int length = value == null ? 0 : value.Length;
                if (AcceptChannel(length, "boneWeights")) {
                    m_BoneWeights = length == 0 ? null : (BoneWeight[])value.Clone();
                }
            }
        }

        public Matrix4x4[] bindposes {
            get { return CheckReadable("bindposes") ? (Matrix4x4[])m_Bindposes.Clone() : new Matrix4x4[0]; }
            set { m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }
        }

        // ---------------------------------------------------------------- indices and submeshes

        public int subMeshCount {
            get { return m_SubMeshes.Length; }
            set {
                if (value < 0) {
                    Debug.LogError("Mesh.subMeshCount can not be negative.");
                    return;
                }
                SubMesh[] result = new SubMesh[value];
                for (int i = 0; i < value; i++) {
                    result[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new SubMesh();
                }
                m_SubMeshes = result;
            }
        }

        /// <summary>All triangles of the triangle (and quad, split in two) submeshes, in order.</summary>
        public int[] triangles {
            get {
                if (!CheckReadable("triangles")) {
                    return new int[0];
                }
                List<int> all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Length; i++) {
                    all.AddRange(TrianglesOf(m_SubMeshes[i], true));
                }
                return all.ToArray();
            }
            set {
                int[] indices = value == null ? new int[0] : (int[])value.Clone();
                if (!CheckIndices(indices, MeshTopology.Triangles, 0)) {
                    return;
                }
                SubMesh sub = new SubMesh();
                sub.indices = indices;
                m_SubMeshes = new SubMesh[] { sub };
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh) {
            SetTriangles(triangles, submesh, true, 0);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
            SetIndices(indices, topology, submesh, true, 0);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex) {
            if (submesh < 0 || submesh >= m_SubMeshes.Length) {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] copy = indices == null ? new int[0] : (int[])indices.Clone();
            if (!CheckIndices(copy, topology, baseVertex)) {
                return;
            }
            SubMesh sub = new SubMesh();
            sub.indices = copy;
            sub.topology = topology;
            sub.baseVertex = baseVertex;
            SubMesh[] result = (SubMesh[])m_SubMeshes.Clone();
            result[submesh] = sub;
            m_SubMeshes = result;
            if (calculateBounds) {
                RecalculateBounds();
            }
        }

        private bool CheckIndices(int[] indices, MeshTopology topology, int baseVertex) {
            int perPrimitive = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % perPrimitive != 0) {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of " + perPrimitive + ".");
                return false;
            }
            int count = m_Vertices.Length;
            foreach (int index in indices) {
                int vertex = index + baseVertex;
                if (index < 0 || vertex < 0 || vertex >= count) {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + count);
                    return false;
                }
            }
            return true;
        }

        private static int[] TrianglesOf(SubMesh sub, bool applyBaseVertex) {
            int offset = applyBaseVertex ? sub.baseVertex : 0;
            int[] source = sub.indices;
            if (sub.topology == MeshTopology.Triangles) {
                int[] result = new int[source.Length];
                for (int i = 0; i < source.Length; i++) {
                    result[i] = source[i] + offset;
                }
                return result;
            }
            if (sub.topology == MeshTopology.Quads) {
                int quadCount = source.Length / 4;
                int[] result = new int[quadCount * 6];
                for (int q = 0; q < quadCount; q++) {
                    int a = source[q * 4] + offset;
                    int b = source[q * 4 + 1] + offset;
                    int c = source[q * 4 + 2] + offset;
                    int d = source[q * 4 + 3] + offset;
                    result[q * 6] = a;
                    result[q * 6 + 1] = b;
                    result[q * 6 + 2] = c;
                    result[q * 6 + 3] = a;
                    result[q * 6 + 4] = c;
                    result[q * 6 + 5] = d;
                }
                return result;
            }
            return new int[0];
        }

        private SubMesh GetSubMesh(int submesh) {
            if (submesh < 0 || submesh >= m_SubMeshes.Length) {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            }
            return m_SubMeshes[submesh];
        }

        public int[] GetTriangles(int submesh) {
            return GetTriangles(submesh, true);
        }

        public int[] GetTriangles(int submesh, bool applyBaseVertex) {
            SubMesh sub = GetSubMesh(submesh);
            return CheckReadable("triangles") ? TrianglesOf(sub, applyBaseVertex) : new int[0];
        }

        public int[] GetIndices(int submesh) {
            return GetIndices(submesh, true);
        }

        public int[] GetIndices(int submesh, bool applyBaseVertex) {
            SubMesh sub = GetSubMesh(submesh);
            if (!CheckReadable("indices")) {
                return new int[0];
            }
            int offset = applyBaseVertex ? sub.baseVertex : 0;
            int[] result = new int[sub.indices.Length];
            for (int i = 0; i < result.Length; i++) {
                result[i] = sub.indices[i] + offset;
            }
            return result;
        }

        public uint GetIndexCount(int submesh) {
            return (uint)GetSubMesh(submesh).indices.Length;
        }

        // ---------------------------------------------------------------- blend shapes

        public int blendShapeCount { get { return m_BlendShapes.Length; } }

        private BlendShape GetShape(int shapeIndex) {
            if (shapeIndex < 0 || shapeIndex >= m_BlendShapes.Length) {
                throw new ArgumentOutOfRangeException("shapeIndex", shapeIndex, "Blend shape index out of range (mesh '" + name + "' has " + m_BlendShapes.Length + " blend shapes).");
            }
            return m_BlendShapes[shapeIndex];
        }

        private BlendShapeFrame GetFrame(int shapeIndex, int frameIndex) {
            BlendShape shape = GetShape(shapeIndex);
            if (frameIndex < 0 || frameIndex >= shape.frames.Length) {
                throw new ArgumentOutOfRangeException("frameIndex", frameIndex, "Blend shape frame index out of range.");
            }
            return shape.frames[frameIndex];
        }

        public string GetBlendShapeName(int shapeIndex) {
            return GetShape(shapeIndex).name;
        }

        /// <summary>Index of the shape with that name, or -1.</summary>
        public int GetBlendShapeIndex(string blendShapeName) {
            for (int i = 0; i < m_BlendShapes.Length; i++) {
                if (m_BlendShapes[i].name == blendShapeName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetBlendShapeFrameCount(int shapeIndex) {
            return GetShape(shapeIndex).frames.Length;
        }

        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) {
            return GetFrame(shapeIndex, frameIndex).weight;
        }

        /// <summary>
        /// Copies the frame's deltas into the given arrays, each null or of vertexCount length;
        /// deltas a frame was added without read as zero.
        /// </summary>
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) {
            BlendShapeFrame frame = GetFrame(shapeIndex, frameIndex);
            int count = frame.deltaVertices.Length;
            if ((deltaVertices != null && deltaVertices.Length != count)
                || (deltaNormals != null && deltaNormals.Length != count)
                || (deltaTangents != null && deltaTangents.Length != count)) {
                throw new ArgumentException("Bad array size: the delta arrays must be null or have the size of the blend shape (" + count + " vertices).");
            }
            CopyDeltas(frame.deltaVertices, deltaVertices);
            CopyDeltas(frame.deltaNormals, deltaNormals);
            CopyDeltas(frame.deltaTangents, deltaTangents);
        }

        private static void CopyDeltas(Vector3[] source, Vector3[] target) {
            if (target == null) {
                return;
            }
            if (source == null) {
                Array.Clear(target, 0, target.Length);
            } else {
                Array.Copy(source, target, target.Length);
            }
        }

        /// <summary>
        /// Adds a frame to the shape of that name, or a new shape at the end. A shape's frames
        /// must come in increasing weight.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) {
            int count = m_Vertices.Length;
            if (deltaVertices == null || deltaVertices.Length != count) {
                throw new ArgumentException("Mesh.AddBlendShapeFrame: deltaVertices must not be null and must have the size of the mesh's vertices (" + count + ").");
            }
            if ((deltaNormals != null && deltaNormals.Length != count) || (deltaTangents != null && deltaTangents.Length != count)) {
                throw new ArgumentException("Mesh.AddBlendShapeFrame: deltaNormals and deltaTangents must be null or have the size of the mesh's vertices (" + count + ").");
            }
            BlendShapeFrame frame = new BlendShapeFrame();
            frame.weight = frameWeight;
            frame.deltaVertices = (Vector3[])deltaVertices.Clone();
            frame.deltaNormals = deltaNormals == null ? null : (Vector3[])deltaNormals.Clone();
            frame.deltaTangents = deltaTangents == null ? null : (Vector3[])deltaTangents.Clone();

            int index = GetBlendShapeIndex(shapeName);
            BlendShape[] shapes;
            if (index < 0) {
                shapes = new BlendShape[m_BlendShapes.Length + 1];
                Array.Copy(m_BlendShapes, shapes, m_BlendShapes.Length);
                BlendShape shape = new BlendShape();
                shape.name = shapeName;
                shape.frames = new BlendShapeFrame[] { frame };
                shapes[shapes.Length - 1] = shape;
            } else {
                BlendShape old = m_BlendShapes[index];
                if (old.frames.Length > 0 && frameWeight <= old.frames[old.frames.Length - 1].weight) {
                    Debug.LogError("Mesh.AddBlendShapeFrame: frame weight " + frameWeight + " of blend shape '" + shapeName + "' must be greater than the weight of its previous frame.");
                    return;
                }
                BlendShape shape = new BlendShape();
                shape.name = shapeName;
                shape.frames = new BlendShapeFrame[old.frames.Length + 1];
                Array.Copy(old.frames, shape.frames, old.frames.Length);
                shape.frames[old.frames.Length] = frame;
                shapes = (BlendShape[])m_BlendShapes.Clone();
                shapes[index] = shape;
            }
            m_BlendShapes = shapes;
        }

        public void ClearBlendShapes() {
            m_BlendShapes = new BlendShape[0];
        }

        // ---------------------------------------------------------------- computed data

        /// <summary>The axis-aligned box around all vertices (empty at the origin when there are none).</summary>
        public void RecalculateBounds() {
            if (m_Vertices.Length == 0) {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++) {
                Vector3 v = m_Vertices[i];
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            Bounds result = new Bounds();
            result.SetMinMax(min, max);
            m_Bounds = result;
        }

        /// <summary>
        /// Per vertex, the normalised sum of the normals of the triangles using it, each weighted by
        /// its area. Vertices at one position but with separate indices keep separate normals.
        /// </summary>
        public void RecalculateNormals() {
            int count = m_Vertices.Length;
            Vector3[] result = new Vector3[count];
            foreach (SubMesh sub in m_SubMeshes) {
                int[] tris = TrianglesOf(sub, true);
                for (int i = 0; i + 2 < tris.Length; i += 3) {
                    int a = tris[i];
                    int b = tris[i + 1];
                    int c = tris[i + 2];
                    // The cross product's length is twice the triangle's area.
                    Vector3 faceNormal = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    result[a] += faceNormal;
                    result[b] += faceNormal;
                    result[c] += faceNormal;
                }
            }
            for (int i = 0; i < count; i++) {
                result[i] = Vector3.Normalize(result[i]);
            }
            m_Normals = result;
        }

        /// <summary>
        /// Tangents from the first uv channel and the normals: per triangle the direction in which
        /// u grows, summed per vertex, made perpendicular to the normal; w holds the handedness
        /// (-1 where v runs against the bitangent).
        /// </summary>
        public void RecalculateTangents() {
            int count = m_Vertices.Length;
            Vector3[] sdir = new Vector3[count];
            Vector3[] tdir = new Vector3[count];
            Vector4[] uvs = m_Uvs[0];
            foreach (SubMesh sub in m_SubMeshes) {
                int[] tris = TrianglesOf(sub, true);
                for (int i = 0; i + 2 < tris.Length; i += 3) {
                    int i1 = tris[i];
                    int i2 = tris[i + 1];
                    int i3 = tris[i + 2];
                    Vector3 e1 = m_Vertices[i2] - m_Vertices[i1];
                    Vector3 e2 = m_Vertices[i3] - m_Vertices[i1];
                    Vector2 w1 = uvs == null ? Vector2.zero : new Vector2(uvs[i1].x, uvs[i1].y);
                    Vector2 w2 = uvs == null ? Vector2.zero : new Vector2(uvs[i2].x, uvs[i2].y);
                    Vector2 w3 = uvs == null ? Vector2.zero : new Vector2(uvs[i3].x, uvs[i3].y);
                    float s1 = w2.x - w1.x;
                    float s2 = w3.x - w1.x;
                    float t1 = w2.y - w1.y;
                    float t2 = w3.y - w1.y;
                    float det = s1 * t2 - s2 * t1;
                    if (Math.Abs(det) < 1e-12f) {
                        continue;
                    }
                    float r = 1f / det;
                    Vector3 sd = (e1 * t2 - e2 * t1) * r;
                    Vector3 td = (e2 * s1 - e1 * s2) * r;
                    sdir[i1] += sd; sdir[i2] += sd; sdir[i3] += sd;
                    tdir[i1] += td; tdir[i2] += td; tdir[i3] += td;
                }
            }
            Vector4[] result = new Vector4[count];
            for (int i = 0; i < count; i++) {
                Vector3 n = m_Normals == null ? Vector3.zero : m_Normals[i];
                Vector3 t = sdir[i];
                Vector3 orthogonal = t - n * Vector3.Dot(n, t);
                if (orthogonal.sqrMagnitude < 1e-20f) {
                    // No usable uv direction: any direction perpendicular to the normal.
                    orthogonal = Vector3.Cross(n, Math.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up);
                    if (orthogonal.sqrMagnitude < 1e-20f) {
                        orthogonal = Vector3.right;
                    }
                }
                orthogonal = Vector3.Normalize(orthogonal);
                float w = Vector3.Dot(Vector3.Cross(n, orthogonal), tdir[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(orthogonal.x, orthogonal.y, orthogonal.z, w);
            }
            m_Tangents = result;
        }

        /// <summary>A full copy of another mesh's data into this one (name and readability kept).</summary>
        internal void CopyDataFrom(Mesh source) {
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m_Normals = source.m_Normals == null ? null : (Vector3[])source.m_Normals.Clone();
            m_Tangents = source.m_Tangents == null ? null : (Vector4[])source.m_Tangents.Clone();
            m_Colors = source.m_Colors == null ? null : (Color[])source.m_Colors.Clone();
            m_Uvs = (Vector4[][])source.m_Uvs.Clone();
            m_UvDimensions = (int[])source.m_UvDimensions.Clone();
            m_BoneWeights = source.m_BoneWeights == null ? null : (BoneWeight[])source.m_BoneWeights.Clone();
            m_Bindposes = (Matrix4x4[])source.m_Bindposes.Clone();
            m_SubMeshes = (SubMesh[])source.m_SubMeshes.Clone();
            m_BlendShapes = (BlendShape[])source.m_BlendShapes.Clone();
            m_Bounds = source.m_Bounds;
            m_IndexFormat = source.m_IndexFormat;
            m_IsDynamic = source.m_IsDynamic;
        }
    }
}
