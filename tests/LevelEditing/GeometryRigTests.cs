/*
 * Exercises the helpers that fit meshes onto a character rig: rebinding skinned bones, weighting
 * anchor deltas, masking triangles, summing rig offsets, and copying or retargeting blend shapes.
 * Each test builds its inputs in memory, mostly as a SoftwareMesh behind the IMesh interface, and
 * checks exact values or vectors within Near's 1e-4 tolerance. Only the bone-map test creates
 * GameObjects, and only it resets the engine first.
 */
using System;
using System.Linq;
using UnityEngine;
using VALTERO.Geometry;
using Xunit;

namespace Tests.LevelEditing
{
    public class GeometryRigTests
    {
        /// <summary>
        /// Compares by distance rather than exact equality, so float error in computed deltas does
        /// not fail a test; the message shows both vectors.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Passing false keeps the local transform at identity instead of preserving a world
        /// position; a null parent makes a root bone.
        /// </summary>
        private static Transform Bone(string name, Transform parent)
        {
            var bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            return bone;
        }

        [Fact]
        public void ABoneMapRebindsAMeshToTheLiveRigByBoneName()
        {
            EngineHost.Reset();
            var sourceRoot = Bone("Hips", null);
            var renderer = new GameObject("Hair").AddComponent<SkinnedMeshRenderer>();
            // The source rig chains Head under Neck under Hips, with HatTip beside Neck; the
            // renderer's bone order Head, Hips, HatTip is the order the map records.
            renderer.bones = new[] { Bone("Head", Bone("Neck", sourceRoot)), sourceRoot, Bone("HatTip", sourceRoot) };
            var map = new BoneMap.BoneMapData();
            map.Compute(renderer);

            // The live rig has Spine where the source had Neck, and no HatTip at all.
            var liveRoot = Bone("Hips", null);
            var liveHead = Bone("Head", Bone("Spine", liveRoot));

            // Head is found even though its parent chain differs, the result keeps the renderer's
            // order, and the missing HatTip comes back as null.
            Assert.Equal(new[] { liveHead, liveRoot, null }, map.GatherBones(liveRoot));
        }

        /// <summary>
        /// An array-backed weight source that lets a test feed exact channel weights.
        /// </summary>
        private sealed class Weights : IWeightProvider
        {
            public float[] Values;
            public int ChannelCount => Values.Length;
            public float GetWeight(int channelIndex) => Values[channelIndex];
        }

        [Fact]
        public void AnAnchorMovesByTheChannelsWithPositiveWeight()
        {
            var anchor = new BlendShapeMappedAnchor { ChannelDeltas = new[] { new Vector3(1, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 3) } };
            // Worked: 0.5·(1,0,0) + 0.5·(0,0,3) = (0.5,0,1.5); the channel weighted −1 is skipped
            // instead of subtracting (0,2,0).
            Near(new Vector3(0.5f, 0, 1.5f), anchor.ComputeAnchorDelta(new Weights { Values = new[] { 0.5f, -1f, 0.5f } }));
        }

        [Fact]
        public void LayeredMasksHideTheTrianglesTheyCoverCompletely()
        {
            IMesh mesh = new SoftwareMesh();
            // Five vertices in two submeshes: submesh 0 holds triangles (0,1,2) and (1,3,2),
            // submesh 1 holds (2,3,4).
            mesh.vertices = new Vector3[5];
            mesh.subMeshCount = 2;
            mesh.SetTriangles(new[] { 0, 1, 2, 1, 3, 2 }, 0);
            mesh.SetTriangles(new[] { 2, 3, 4 }, 1);
            // Garment A flags vertices 0 and 1 and garment B flags 2 and 3, so neither alone
            // covers a whole triangle.
            var garmentA = new MeshMaskSamplerBoolFlags(new[] { true, true, false, false, false });
            var garmentB = new MeshMaskSamplerBoolFlags(new[] { false, false, true, true, false });

            new MeshMaskApplicator(new MeshMaskLayered(new IMeshMaskSampler[] { garmentA, garmentB })).Apply(mesh);

            // The layers together cover vertices 0 to 3, removing both submesh-0 triangles;
            // (2,3,4) keeps the unflagged vertex 4 and stays.
            Assert.Empty(mesh.GetTriangles(0));
            Assert.Equal(new[] { 2, 3, 4 }, mesh.GetTriangles(1));
            // Only triangles are removed; the vertex array keeps all five.
            Assert.Equal(5, mesh.vertexCount);
            // With no layers, no vertex counts as masked.
            Assert.False(new MeshMaskLayered(new IMeshMaskSampler[0]).IsMasked(0));
        }

        /// <summary>
        /// Sets a fixed position and scale for one named bone, leaves the refs untouched for any
        /// other name, and never changes rotation.
        /// </summary>
        private sealed class FixedAdjust : IRigAdjust
        {
            public string Bone;
            public Vector3 Position;
            public Vector3 Scale = Vector3.one;

            public void GetLocalBoneOffset(string boneName, ref Vector3 position, ref Quaternion rotation, ref Vector3 scale)
            {
                if (boneName != Bone)
                    return;
                position = Position;
                scale = Scale;
            }
        }

        [Fact]
        public void AccumulatedRigAdjustsAddUpAndLeaveOtherBonesAlone()
        {
            var accumulated = new AccumulatedRigAdjust(new IRigAdjust[]
            {
                new FixedAdjust { Bone = "Hips", Position = new Vector3(0, 1, 0) },
                new FixedAdjust { Bone = "Hips", Position = new Vector3(0, 0.5f, 0), Scale = new Vector3(2, 1, 1) },
            });
            Vector3 position = Vector3.zero, scale = Vector3.one;
            Quaternion rotation = Quaternion.identity;
            accumulated.GetLocalBoneOffset("Hips", ref position, ref rotation, ref scale);
            // The Hips positions of 1 and 0.5 on y sum to 1.5, and the second adjust's x scale of
            // 2 comes through.
            Near(new Vector3(0, 1.5f, 0), position);
            Near(new Vector3(2, 1, 1), scale);

            position = Vector3.zero;
            scale = Vector3.one;
            // A bone that no adjust names gets back exactly the values passed in.
            accumulated.GetLocalBoneOffset("LeftEye", ref position, ref rotation, ref scale);
            Near(Vector3.zero, position);
            Near(Vector3.one, scale);
        }

        /// <summary>
        /// A null shape leaves the mesh without blend shapes; otherwise it gets one frame at weight
        /// 100 with zero normal and tangent deltas.
        /// </summary>
        private static IMesh WithShape(Vector3[] vertices, string shape, params Vector3[] deltas)
        {
            IMesh mesh = new SoftwareMesh();
            mesh.vertices = vertices;
            if (shape != null)
                mesh.AddBlendShapeFrame(shape, 100, deltas, new Vector3[vertices.Length], new Vector3[vertices.Length]);
            return mesh;
        }

        /// <summary>
        /// Reads frame 0 of the shape, with all three buffers sized to the vertex count.
        /// </summary>
        private static Vector3[] Deltas(IMesh mesh, int shape)
        {
            var deltas = new Vector3[mesh.vertexCount];
            mesh.GetBlendShapeFrameVertices(shape, 0, deltas, new Vector3[mesh.vertexCount], new Vector3[mesh.vertexCount]);
            return deltas;
        }

        [Fact]
        public void BlendShapeTransferReplacesTheTargetsShapes()
        {
            var positions = new[] { Vector3.zero, Vector3.right };
            var expressions = WithShape(positions, "smile", new Vector3(0, 1, 0), new Vector3(0, 2, 0));
            var bakedHead = WithShape(positions, "old", Vector3.one, Vector3.one);

            new BlendShapeTransfer(expressions).ReplaceBlendShapes(bakedHead);

            // The target's own shape "old" is gone, replaced by the source's name, frame weight
            // and deltas.
            Assert.Equal(1, bakedHead.blendShapeCount);
            Assert.Equal("smile", bakedHead.GetBlendShapeName(0));
            Assert.Equal(100, bakedHead.GetBlendShapeFrameWeight(0, 0));
            Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(0, 2, 0) }, Deltas(bakedHead, 0));
            // A three-vertex target against the two-vertex source is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new BlendShapeTransfer(expressions).ReplaceBlendShapes(WithShape(new Vector3[3], null)));
        }

        [Fact]
        public void RetargetedShapesFollowTheNearestSourceVerticesInTheTargetsPlacement()
        {
            var head = WithShape(new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 5, 0) }, "smile",
                new Vector3(0, 0, 1), new Vector3(0, 0, 2), new Vector3(0, 0, 4));
            // The hair sits one unit along x in the head's space: its vertex at -1 lies on the head's
            // first vertex, its vertex at -0.5 halfway between the first two.
            var hair = WithShape(new[] { new Vector3(-1, 0, 0), new Vector3(-0.5f, 0, 0) }, "old", Vector3.one, Vector3.one);

            // The wrapper adds one unit on x, so the hair's vertices read as 0 and 0.5 in head
            // space, while the shapes are written into the wrapped hair mesh.
            var placedHair = new TransformedMesh(hair, Matrix4x4.TRS(Vector3.right, Quaternion.identity, Vector3.one));
            new BlendShapeRetargeting(head, 2).ReplaceBlendShapes(placedHair);

            Assert.Equal(new[] { "smile" }, Enumerable.Range(0, hair.blendShapeCount).Select(hair.GetBlendShapeName));
            var deltas = Deltas(hair, 0);
            // Vertex 0 sits on head vertex 0 and takes its delta of 1; vertex 1 lies midway
            // between deltas 1 and 2, giving 1.5, so the far vertex at y 5 adds nothing.
            Near(new Vector3(0, 0, 1), deltas[0]);
            Near(new Vector3(0, 0, 1.5f), deltas[1]);

            // Cleared, the placed hair reads as empty as the mesh it wraps.
            placedHair.Clear();
            Assert.Empty(placedHair.vertices);
        }
    }
}
