using System;
using UnityEngine;
using VALTERO.Geometry;
using Xunit;

namespace Tests.Libraries
{
    // 012 geometry: mesh transfer, welding, morph baking and the mask samplers.
    public class GeometryTests
    {
        /// <summary>
        /// Each vertex gets an offset on its own axis, so a result shows which vertex, and which of
        /// the position, normal or tangent arrays, received each offset.
        /// </summary>
        static readonly Vector3[] Deltas = { new Vector3(1f, 0f, 0f), new Vector3(0f, 2f, 0f), new Vector3(0f, 0f, 3f) };

        // A triangle with full vertex data, split into two submeshes.
        static IMesh MakeTriangleMesh()
        {
            // Both submeshes use the same three vertices, with opposite winding, and the third
            // tangent has w = -1.
            IMesh mesh = new SoftwareMesh();
            mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
            mesh.normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward };
            mesh.tangents = new[] { new Vector4(1f, 0f, 0f, 1f), new Vector4(1f, 0f, 0f, 1f), new Vector4(1f, 0f, 0f, -1f) };
            mesh.uv = new[] { Vector2.zero, new Vector2(1f, 0f), Vector2.up };
            mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            mesh.SetTriangles(new[] { 2, 1, 0 }, 1);
            return mesh;
        }

        [Fact]
        public void MeshTransferCopiesGeometrySubmeshesAndBlendShapesIntoAnEngineMesh()
        {
            EngineHost.Reset();
            IMesh source = MakeTriangleMesh();
            // Smile gets two frames, at weight 50 with position offsets and at weight 100 with
            // normal offsets. Blink gets one frame with tangent offsets.
            source.AddBlendShapeFrame("Smile", 50f, Deltas, new Vector3[3], new Vector3[3]);
            source.AddBlendShapeFrame("Smile", 100f, new Vector3[3], Deltas, new Vector3[3]);
            source.AddBlendShapeFrame("Blink", 100f, new Vector3[3], new Vector3[3], Deltas);
            var engineMesh = new Mesh();
            IMesh target = new Unity3dMesh(engineMesh);

            MeshTransfer.Transfer(source, target);

            Assert.Equal(source.vertices, engineMesh.vertices);
            Assert.Equal(source.tangents, engineMesh.tangents);
            Assert.Equal(source.uv, engineMesh.uv);
            Assert.Equal(2, engineMesh.subMeshCount);
            Assert.Equal(new[] { 2, 1, 0 }, engineMesh.GetTriangles(1));
            Assert.Equal(2, engineMesh.blendShapeCount);
            Assert.Equal(2, target.GetBlendShapeFrameCount(0));
            Assert.Equal(100f, target.GetBlendShapeFrameWeight(0, 1));
            Assert.Equal("Blink", target.GetBlendShapeName(1));
            Vector3[] v = new Vector3[3], n = new Vector3[3], t = new Vector3[3];
            // Frame 1 of Smile carries the offsets only in its normals.
            target.GetBlendShapeFrameVertices(0, 1, v, n, t);
            Assert.Equal(Deltas, n);
            Assert.Equal(new Vector3[3], v);
        }

        [Fact]
        public void VertexWelderMergesVerticesWithinTheDistanceAndRemapsTheTriangles()
        {
            IMesh mesh = new SoftwareMesh();
            // Vertex 3 repeats vertex 1, and vertex 5 lies 0.005 from vertex 2, within the 0.01
            // limit. Both are merged, which leaves four vertices.
            mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.right, new Vector3(1f, 1f, 0f), new Vector3(0f, 1.005f, 0f) };
            mesh.SetTriangles(new[] { 0, 1, 2, 3, 4, 5 }, 0);
            var options = VertexWelder.Options.Default;
            options.MaxDistance = 0.01f;

            new VertexWelder(options).Apply(mesh);

            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(1f, 1f, 0f) }, mesh.vertices);
            // The second triangle, 3,4,5, is remapped to 1,3,2.
            Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, mesh.GetTriangles(0));

            // A chain of near vertices (0.008 apart) is welded onto the one that survives.
            mesh = new SoftwareMesh();
            // Vertex 4 lies 0.016 from the origin, more than the limit, but it is 0.008 from
            // vertex 3, which is 0.008 from vertex 0. It ends up welded onto vertex 0.
            mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(0.008f, 0f, 0f), new Vector3(0.016f, 0f, 0f) };
            mesh.SetTriangles(new[] { 4, 1, 2 }, 0);
            new VertexWelder(options).Apply(mesh);
            Assert.Equal(new[] { 0, 1, 2 }, mesh.GetTriangles(0));
        }

        [Fact]
        public void VertexWelderKeepsVerticesWhoseAttributesDifferAndRefusesSkinnedOrMorphedMeshes()
        {
            IMesh mesh = MakeTriangleMesh();
            // Vertices 0 and 2 now share a position but differ in UV and tangent sign, so they are
            // not merged.
            mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.zero };
            new VertexWelder(VertexWelder.Options.Default).Apply(mesh);
            Assert.Equal(3, mesh.vertexCount);

            var welder = new VertexWelder(VertexWelder.Options.Default);
            IMesh skinned = MakeTriangleMesh();
            // Bone weights make the mesh count as skinned, and Apply throws.
            skinned.boneWeights = new BoneWeight[3];
            Assert.Throws<InvalidOperationException>(() => welder.Apply(skinned));
            IMesh morphed = MakeTriangleMesh();
            morphed.AddBlendShapeFrame("Smile", 100f, Deltas, Deltas, Deltas);
            Assert.Throws<InvalidOperationException>(() => welder.Apply(morphed));
        }

        [Fact]
        public void MorphMeshBakerAddsPositivelyWeightedShapesOfSeveralMeshesOntoTheSource()
        {
            EngineHost.Reset();
            IMesh source = MakeTriangleMesh();
            IMesh first = MakeTriangleMesh(), second = MakeTriangleMesh();
            first.AddBlendShapeFrame("Ignored", 100f, Deltas, Deltas, Deltas);
            first.AddBlendShapeFrame("Negative", 100f, Deltas, Deltas, Deltas);
            second.AddBlendShapeFrame("Used", 100f, Deltas, new Vector3[3], Deltas);
            // Shape weights are indexed across both meshes in order: Ignored 0, Negative 1, Used
            // 2. Ignored stays at weight 0 and Negative gets -1, so only Used is applied.
            var weights = new WeightKeeper(3);
            weights.SetWeight(1, -1f);
            weights.SetWeight(2, 0.5f);
            var engineMesh = new Mesh();

            new MorphMeshBaker(source).Bake(new Unity3dMesh(engineMesh), new MultiMeshOffsetProvider(new[] { first, second }), weights);

            // At weight 0.5 of its frame, Used adds half of each offset to the positions. For
            // example, (0,1,0) plus (0,0,1.5) gives (0,1,1.5).
            Assert.Equal(new[] { new Vector3(0.5f, 0f, 0f), new Vector3(1f, 1f, 0f), new Vector3(0f, 1f, 1.5f) }, engineMesh.vertices);
            Assert.Equal(source.normals, engineMesh.normals);
            // The tangents get the same half offsets in x, y and z, and keep their w. Normals are
            // unchanged because Used has no normal offsets.
            Assert.Equal(new[] { new Vector4(1.5f, 0f, 0f, 1f), new Vector4(1f, 1f, 0f, 1f), new Vector4(1f, 0f, 1.5f, -1f) }, engineMesh.tangents);
            Assert.Equal(new[] { 2, 1, 0 }, engineMesh.GetTriangles(1));
            // The source mesh itself is left as it was.
            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.up }, source.vertices);
        }

        [Fact]
        public void MaskSamplersAgreeAfterCompressionIntoABitmask()
        {
            EngineHost.Reset();
            var flags = new bool[130];
            foreach (int i in new[] { 0, 63, 64, 70, 127, 129 })
                flags[i] = true;
            // The flags set include bits on either side of the 64-bit word boundary (63 and 64)
            // and the last bit (129).
            long[] bits = MeshMaskSamplerBitmask.Compress(flags.Length, new MeshMaskSamplerBoolFlags(flags));
            // 130 flags need 3 words of 64 bits.
            Assert.Equal(3, bits.Length);
            var bitmask = new MeshMaskSamplerBitmask(bits);
            for (int i = 0; i < flags.Length; i++)
                Assert.Equal(flags[i], bitmask.IsMasked(i));

            // Dark texels mask the vertices whose UV falls on them.
            var texture = new Texture2D(2, 1);
            texture.SetPixel(0, 0, Color.black);
            texture.SetPixel(1, 0, Color.white);
            texture.Apply();
            // U values 0.25 and 0.3 fall on the black left texel, and 0.75 falls on the white
            // right one.
            var uv = new[] { new Vector2(0.25f, 0.5f), new Vector2(0.75f, 0.5f), new Vector2(0.3f, 0.5f) };
            var fromTexture = new MeshMaskSamplerBitmask(MeshMaskSamplerBitmask.Compress(3, new MeshMaskSamplerTexture2D(uv, texture)));
            Assert.True(fromTexture.IsMasked(0));
            Assert.False(fromTexture.IsMasked(1));
            Assert.True(fromTexture.IsMasked(2));
        }
    }
}
