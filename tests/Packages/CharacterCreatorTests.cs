/*
 * Builds a small character part database in memory, runs the character creator against it and
 * checks the meshes, materials, controllers and avatar bones that come out. Creator calls return
 * enumerators, which run here as engine coroutines stepped by EngineHost, so each build finishes
 * before the assertions. The facts also cover the diff of two body descriptions that selects which
 * parts to rebuild, the mesh resolver's fallback to the mesh database, and hairstyle filtering by
 * body type. Test meshes put vertex i at (i, 0, 0) with one blend shape that moves every vertex by
 * the same delta, so morphed positions can be worked out directly.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using VALTERO.CharacterCreator;
using VALTERO.CharacterCreator.Behaviours;
using VALTERO.CharacterCreator.ShapeOffsetStorage;
using VALTERO.CharacterCreator.Utilities;
using VALTERO.Geometry;
using Xunit;

namespace Tests.Packages
{
    public class CharacterCreatorTests
    {
        /// <summary>
        /// An empty component used only to host coroutines.
        /// </summary>
        public class CreatorHost : MonoBehaviour
        {
        }

        // Runs a creator routine as a coroutine of the engine, frame by frame, to its end.
        private static void Run(IEnumerator routine)
        {
            // done turns true only after the nested routine finishes; the 100-frame cap then fails
            // the assertion instead of hanging.
            bool done = false;
            IEnumerator Wrapped()
            {
                // Yielding an IEnumerator inside a coroutine runs it as a nested coroutine to its
                // end.
                yield return routine;
                done = true;
            }
            new GameObject("Host").AddComponent<CreatorHost>().StartCoroutine(Wrapped());
            for (int i = 0; i < 100 && !done; i++)
                EngineHost.Step();
            Assert.True(done);
        }

        private static Mesh MeshOf(int vertexCount, int[] triangles, string shape = null, Vector3 shapeDelta = default(Vector3))
        {
            var mesh = new Mesh();
            // Normals face −z and tangents +x; the optional blend shape has one frame at weight
            // 100 with no normal or tangent deltas.
            mesh.vertices = Enumerable.Range(0, vertexCount).Select(i => new Vector3(i, 0f, 0f)).ToArray();
            mesh.normals = Enumerable.Repeat(new Vector3(0f, 0f, -1f), vertexCount).ToArray();
            mesh.tangents = Enumerable.Repeat(new Vector4(1f, 0f, 0f, 1f), vertexCount).ToArray();
            mesh.triangles = triangles;
            if (shape != null)
                mesh.AddBlendShapeFrame(shape, 100f, Enumerable.Repeat(shapeDelta, vertexCount).ToArray(), null, null);
            return mesh;
        }

        private static SkinnedMeshRenderer Part(string name, Mesh mesh, Transform bone, params Material[] materials)
        {
            var renderer = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            // A single bone is enough, because the creator rebinds bones to the built rig, as the
            // RigRootBone assertion shows.
            renderer.bones = new[] { bone };
            renderer.sharedMaterials = materials;
            return renderer;
        }

        private static Material Named(string name, Color color)
        {
            return new Material(Shader.Find("Standard")) { name = name, color = color };
        }

        private static ShapeOffsetsAsset Offsets(int vertexCount, Vector3 delta)
        {
            var asset = ScriptableObject.CreateInstance<ShapeOffsetsAsset>();
            asset.ShapeOffsets = new ShapeOffsets();
            // One offset whose single range starts at vertex 0 and moves every vertex by delta;
            // the normal and tangent ranges are empty.
            asset.ShapeOffsets.shapeOffsets.Add(new ShapeOffsets.ShapeOffset
            {
                Vertices = new[] { new ShapeOffsets.ShapeOffsetRange { FirstIndex = 0, Offsets = Enumerable.Repeat(delta, vertexCount).ToArray() } },
                Normals = new ShapeOffsets.ShapeOffsetRange[0],
                Tangents = new ShapeOffsets.ShapeOffsetRange[0],
            });
            return asset;
        }

        private static HumanAvatarDescription.SkeletonBoneDescription Bone(string name, Vector3 position)
        {
            return new HumanAvatarDescription.SkeletonBoneDescription { name = name, position = position, rotation = Quaternion.identity, scale = Vector3.one };
        }

        private static WeightKeeper Weights(float weight)
        {
            // One weight channel, matching the one morph mesh given for the body and for the head.
            var weights = new WeightKeeper(1);
            weights.SetWeight(0, weight);
            return weights;
        }

        // A small part database: one female body (rig, body, head, eyes, one morph channel each),
        // a shirt that hides the body under it, a hair style, skin colours and an eye material.
        private static StoredCharacterPartDatabase MakeDatabase()
        {
            var rig = new GameObject("mixamorig:Hips");
            var head = new GameObject("mixamorig:Head").transform;
            head.SetParent(rig.transform, false);
            foreach (string eye in new[] { "mixamorig:LeftEye", "mixamorig:RightEye" })
                new GameObject(eye).transform.SetParent(head, false);

            var avatar = ScriptableObject.CreateInstance<HumanAvatarDescription>();
            // Root comes first, and the creator renames it to the character root. The eyes sit at
            // x = ±0.03 before the face shape moves them.
            avatar.skeleton = new[] { Bone("Root", Vector3.zero), Bone("mixamorig:Hips", Vector3.up), Bone("mixamorig:Head", Vector3.up), Bone("mixamorig:LeftEye", new Vector3(0.03f, 0f, 0.1f)), Bone("mixamorig:RightEye", new Vector3(-0.03f, 0f, 0.1f)) };
            avatar.human = new[] { new HumanAvatarDescription.HumanBoneDescription { boneName = "mixamorig:Hips", humanName = "Hips" }, new HumanAvatarDescription.HumanBoneDescription { boneName = "mixamorig:Head", humanName = "Head" } };

            var skin = new Texture2D(2, 2) { name = "Tan" };
            var body = new FlatCharacterPartDatabase.Body
            {
                Type = BodyDescription.BodyType.Female,
                Rig = rig,
                BodyMesh = Part("BodyRef", MeshOf(4, new[] { 0, 1, 2, 0, 2, 3 }), rig.transform, Named("Skin", Color.white)),
                HeadMesh = Part("HeadRef", MeshOf(3, new[] { 0, 1, 2 }, "Smile", Vector3.right), head, Named("Face", Color.white)),
                EyeMesh = Part("EyeRef", MeshOf(3, new[] { 0, 1, 2 }), head),
                BaseAvatarDescription = avatar,
                GlobalHeadBlendShapeWeightFactor = 0.5f,
                BodyMorphMeshes = new[] { MeshOf(4, new[] { 0, 1, 2, 0, 2, 3 }, "Tall", Vector3.up) },
                HeadMorphMeshes = new[] { MeshOf(3, new[] { 0, 1, 2 }, "Chin", Vector3.forward) },
                HeadSkinColors = new[] { skin },
                BodySkinColors = new[] { skin },
                Scars = new FlatCharacterPartDatabase.Body.Scar[0],
                FacialMarks = new FlatCharacterPartDatabase.Body.FacialMark[0],
                LeftEyeAnchor = new BlendShapeMappedAnchor { ChannelDeltas = new[] { new Vector3(0.02f, 0f, 0f) } },
                RightEyeAnchor = new BlendShapeMappedAnchor { ChannelDeltas = new[] { new Vector3(-0.02f, 0f, 0f) } },
            };
            var shirt = new FlatCharacterPartDatabase.Garment
            {
                IdName = "Shirt", Type = GarmentType.Top, MatchesBody = BodyDescription.BodyType.Female,
                Mesh = Part("ShirtRef", MeshOf(3, new[] { 0, 1, 2 }), rig.transform, Named("Plain", Color.white)),
                BakedBodyOcclusionMask = new BakedMeshMask { vertexFlagBitMask = new long[] { 0b0111 } },
                MorphMeshName = "ShirtMorph",
                Variants = new[] { new MaterialVariant { IdName = "Red", PerSubmeshMaterials = new[] { Named("Red", Color.red) } } },
            };
            var hair = new FlatCharacterPartDatabase.Headgear
            {
                IdName = "Bob", Type = HeadgearType.TopHair, MatchesBody = BodyDescription.BodyType.Female,
                Mesh = Part("BobRef", MeshOf(3, new[] { 0, 1, 2 }), head),
                MorphMeshName = "BobMorph",
                Materials = new[] { Named("Brown", new Color(0.4f, 0.2f, 0f, 1f)) },
                AccessoriesMaterials = new Material[0],
            };

            var offsets = ScriptableObject.CreateInstance<ShapeOffsetsDatabase>();
            offsets.AddOrReplaceAsset("ShirtMorph", Offsets(3, Vector3.up));
            offsets.AddOrReplaceAsset("BobMorph", Offsets(3, Vector3.forward * 2f));
            var db = ScriptableObject.CreateInstance<StoredCharacterPartDatabase>();
            db.Database = new FlatCharacterPartDatabase
            {
                Bodies = new[] { body }.ToList(),
                Garments = new[] { shirt }.ToList(),
                Headgears = new[] { hair }.ToList(),
                EyeMaterials = new[] { Named("Blue", Color.blue) },
            };
            // An empty mesh database that the resolver can fall back to, filled in the resolver
            // fact.
            db.Meshes = ScriptableObject.CreateInstance<MeshDatabase>();
            db.ShapeOffsetsDatabase = offsets;
            return db;
        }

        private static BodyDescription Describe(string topGarment, float bodyWeight)
        {
            return new BodyDescription
            {
                Type = BodyDescription.BodyType.Female, Age = 30f,
                TopGarment = topGarment, TopGarmentVariant = "Red", Headgear = "Bob", TopHairAccessoriesMaterialIndex = -1,
                EyeMaterial = "Blue", FaceScar = "", FaceMarks = "",
                HeadMorphWeights = Weights(1f), BodyMorphWeights = Weights(bodyWeight),
            };
        }

        [Fact]
        public void CreatorBuildsACharacterFromThePartDatabaseThenUpdatesIt()
        {
            EngineHost.Reset();
            var db = MakeDatabase();
            var creator = new Creator(db, db.UsedResourceResolver);
            var built = new BuiltCharacter();
            var first = Describe("Shirt", 0.5f);
            Run(creator.InitializeCharacter(built, first));
            // All flags set (~0) rebuilds every part right after initialization.
            Run(creator.UpdateCharacter(built, (BodyPart)~0, first));

            Mesh headMesh = built.HeadRenderer.sharedMesh;
            Assert.Equal(new Vector3(0f, 0f, 0.5f), headMesh.vertices[0]);                  // chin morph at 1 x 0.5
            Assert.Equal("Smile", headMesh.GetBlendShapeName(0));                           // expressions carried over
            Mesh bodyMesh = built.BodyRenderer.sharedMesh;
            // The body's "Tall" delta scales by the body weight of 0.5 alone, without the head
            // factor.
            Assert.Equal(new Vector3(0f, 0.5f, 0f), bodyMesh.vertices[0]);
            Assert.Equal(new[] { 0, 2, 3 }, bodyMesh.triangles);                             // under the shirt: hidden
            Assert.Same(built.RigRootBone, built.BodyRenderer.bones[0]);
            Assert.True(built.TopGarmentRenderer.enabled);
            Assert.Equal("Red", built.TopGarmentRenderer.sharedMaterial.name);
            // The garment takes the "Red" variant's material, and its morph follows the body
            // weight.
            Assert.Equal(new Vector3(2f, 0.5f, 0f), built.TopGarmentRenderer.sharedMesh.vertices[2]);
            Assert.Equal(new Vector3(0f, 0f, 1f), built.TopHairRenderer.sharedMesh.vertices[0]);
            Assert.Equal("Brown", built.TopHairRenderer.sharedMaterial.name);
            Assert.Equal("Blue", built.EyeRenderer.sharedMaterial.name);
            var headLook = built.HeadRenderer.GetComponent<HeadMaterialController>();
            Assert.Equal("Tan", headLook.SkinColor.name);
            Assert.Equal(new Color(0.4f, 0.2f, 0f, 1f), headLook.HairColor);
            // The same skin texture reaches both the head and body material controllers; the hair
            // colour comes from the headgear material.
            Assert.Equal("Tan", built.BodyRenderer.GetComponent<SkinMaterialController>().SkinColor.name);
            var leftEye = built.Animator.avatar.humanDescription.skeleton.Single(b => b.name == "mixamorig:LeftEye");
            Assert.Equal(0.04f, leftEye.position.x, 4);                                       // eye moved with the face
            Assert.Equal(built.CharacterRoot.name, built.Animator.avatar.humanDescription.skeleton[0].name);

            var second = Describe(null, 1f);
            // Only the parts the diff flags are rebuilt: here the body weight change and the
            // removed top garment.
            Run(creator.UpdateCharacter(built, BodyDescription.GetBodyDifference(second, first), second));

            // The existing mesh object is reshaped: weight 1 moves vertex 0 to (0, 1, 0), and with
            // no garment mask both triangles return.
            Assert.Same(bodyMesh, built.BodyRenderer.sharedMesh);                            // reshaped in place
            Assert.Equal(new Vector3(0f, 1f, 0f), bodyMesh.vertices[0]);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, bodyMesh.triangles);                    // no shirt, nothing hidden
            Assert.False(built.TopGarmentRenderer.enabled);
            Assert.Null(built.TopGarmentRenderer.sharedMesh);
            // The head was not flagged, so its mesh object is left as it was.
            Assert.Same(headMesh, built.HeadRenderer.sharedMesh);
        }

        [Fact]
        public void BodyDifferenceFlagsWhatMustBeRebuilt()
        {
            var old = Describe("Shirt", 0.5f);
            // Against a default description every flag is set, so a character never built is
            // rebuilt entirely.
            Assert.Equal((BodyPart)~0, BodyDescription.GetBodyDifference(old, new BodyDescription()));   // never built
            Assert.Equal(BodyPart.None, BodyDescription.GetBodyDifference(Describe("Shirt", 0.5f), old));

            var taller = Describe("Shirt", 0.7f);
            // A body weight change flags the body and the garments fitted to it (top, bottom and
            // gloves). Shoes add the body, and a beard touches only the head.
            Assert.Equal(BodyPart.Body | BodyPart.TopGarment | BodyPart.BottomGarment | BodyPart.Gloves, BodyDescription.GetBodyDifference(taller, old));
            var shod = Describe("Shirt", 0.5f);
            shod.Shoes = "Boots";
            Assert.Equal(BodyPart.Shoes | BodyPart.Body, BodyDescription.GetBodyDifference(shod, old));
            var bearded = Describe("Shirt", 0.5f);
            bearded.Beard = "Full";
            Assert.Equal(BodyPart.Head, BodyDescription.GetBodyDifference(bearded, old));
        }

        private class NamedMesh : IResourceReference<IMesh>
        {
            /// <summary>
            /// Only the identifier is set, so resolution can go by name alone.
            /// </summary>
            public string Identifier { get; set; }
        }

        [Fact]
        public void MeshResolverFallsBackToTheMeshDatabaseByIdentifierAndFailsToNull()
        {
            EngineHost.Reset();
            var db = MakeDatabase();
            db.Meshes.AddOrReplaceAsset("Morph", MeshOf(5, new[] { 0, 1, 2 }));
            var resolver = db.UsedResourceResolver.MeshResolver;

            // "Morph" is found in the mesh database by identifier and yields its 5 vertices; an
            // unknown identifier makes SyncLoad return null.
            Assert.Equal(5, ResolveOp<IMesh>.SyncLoad(new NamedMesh { Identifier = "Morph" }, resolver).Content.vertexCount);
            Assert.Null(ResolveOp<IMesh>.SyncLoad(new NamedMesh { Identifier = "Missing" }, resolver));
        }

        [Fact]
        public void HairstylesAreFilteredToTheBodysTopHairAndKeptPerBodyType()
        {
            EngineHost.Reset();
            var flat = MakeDatabase().Database;
            flat.Headgears.Add(new FlatCharacterPartDatabase.Headgear { IdName = "Full", Type = HeadgearType.Beard, MatchesBody = BodyDescription.BodyType.Female });
            flat.Headgears.Add(new FlatCharacterPartDatabase.Headgear { IdName = "Crop", Type = HeadgearType.TopHair, MatchesBody = BodyDescription.BodyType.Male });
            // "Full" is a beard and "Crop" matches the male body, so for the female type only
            // "Bob" survives, with "none" kept.
            var filtered = new BodyTypeFilteredCharacterPartDatabase(flat, BodyDescription.BodyType.Female);
            var asked = new[] { "Bob", "Full", "Crop", "none" }.ToList();

            Assert.Equal(new[] { "Bob", "none" }, filtered.GetFilteredHairstyle(asked));
            // The list from the first call is kept for this body type, so a different request
            // returns the same result.
            Assert.Equal(new[] { "Bob", "none" }, filtered.GetFilteredHairstyle(new[] { "Crop" }.ToList()));   // kept from the first call
            filtered.SetBodyType(BodyDescription.BodyType.Male);
            // Changing the body type rebuilds the list, now keeping the male "Crop".
            Assert.Equal(new[] { "Crop", "none" }, filtered.GetFilteredHairstyle(asked));
        }
    }
}
