/*
 * Builds and updates a Unity character from a body description. InitializeCharacter creates the
 * root object, the rig, the animator and one SkinnedMeshRenderer per part, and it reuses any of
 * these that already exist. UpdateCharacter then fills those renderers with morph-baked meshes,
 * textures and materials. The BodyPart flags in changedParts decide the heavy work: the head mesh,
 * the headgear meshes, the body mesh and the avatar are rebuilt only when their flag is set. Head
 * material properties, the garment builders, the eyebrows and the body material run on every call.
 * Every step is a coroutine chained by yielding nested IEnumerators, so the whole sequence must be
 * driven by a coroutine runner, and all results are written onto the shared BuiltCharacter.
 */
using UnityEngine;
using VALTERO.Geometry;
using System;
using System.Collections;
using System.Linq;
using VALTERO.CharacterCreator.Behaviours;
using VALTERO.CharacterCreator.Utilities;
using System.Collections.Generic;

namespace VALTERO.CharacterCreator
{
    using Utilities;

    public class Creator
    {
        /// <summary>
        /// Source of body, headgear and garment definitions and of the default animator controller.
        /// Both building and updating look parts up here.
        /// </summary>
        ICharacterPartDatabase db;

        /// <summary>
        /// Turns resource references into loaded textures, meshes and shape offsets. It is used
        /// through ResolveOp, which is yielded until the resource is available.
        /// </summary>
        readonly ICharacterCreatorResourceResolver resourceResolver;

        /// <summary>
        /// Neither argument is checked. A null database or resolver fails on the first lookup or
        /// resolve inside a coroutine, not here.
        /// </summary>
        public Creator(ICharacterPartDatabase db,ICharacterCreatorResourceResolver resourceResolver)
        {
            this.db = db;
            this.resourceResolver = resourceResolver;
        }
        /// <summary>
        /// Sets the age on the body's SkinMaterialController and then resolves the body skin
        /// texture chosen by SkinColorIndex from the body's BodySkinColors. The controller is the
        /// one BuildBody adds, so InitializeCharacter must have run first.
        /// </summary>
        protected virtual IEnumerator AdjustBodyMaterial(BuiltCharacter livingCharacter, BodyDescription description, IBody b)
        {
            livingCharacter.BodyRenderer.GetComponent<SkinMaterialController>().Age = description.Age;
            // SkinColorIndex indexes BodySkinColors directly, so it must be within that array's
            // range. UpdateCharacter applies the same index to HeadSkinColors.
            ResolveOp<Texture2D> resolve = new ResolveOp<Texture2D>(b.BodySkinColors[description.SkinColorIndex],resourceResolver.TextureResolver);
            yield return resolve;
            // The resolved resource is recorded on the character under a fixed key, and the next
            // update overwrites it.
            livingCharacter.ReferencedResources["SkinColor"] = resolve.Resource;
            livingCharacter.BodyRenderer.GetComponent<SkinMaterialController>().SkinColor = resolve.Resource.Content;

        }
      
        /// <summary>
        /// Computes which parts differ between the two descriptions and passes those flags on.
        /// Because AdjustCharacter reinitializes first, every call also re-runs the whole base
        /// build.
        /// </summary>
        [Obsolete("Please use InitializeCharacter once and then UpdateCharacter repeatedly")]
        public IEnumerator AdjustCharacterWithBodyDiff(BuiltCharacter livingCharacter, BodyDescription description, BodyDescription oldDescription)
        {
            var changedParts = BodyDescription.GetBodyDifference(description, oldDescription);
            yield return AdjustCharacter(livingCharacter,changedParts,description);
        }

        /// <summary>
        /// Runs only the structural build for the description's body type. Its only input from the
        /// description is Type, so calling it again with the same character reuses the existing
        /// objects and resyncs the rig.
        /// </summary>
        public IEnumerator InitializeCharacter(BuiltCharacter livingCharacter, BodyDescription description)
        {
            yield return BuildBaseCharacter(db, description.Type, livingCharacter);
        }
        
        /// <summary>
        /// Runs a full initialize followed by an update with the given change flags. This is the
        /// same two-step sequence that callers are directed to perform themselves.
        /// </summary>
        [Obsolete("Please use InitializeCharacter once and then UpdateCharacter repeatedly")]
        public IEnumerator AdjustCharacter(BuiltCharacter livingCharacter,BodyPart changedParts, BodyDescription description)
        {
            yield return InitializeCharacter(livingCharacter, description);
            yield return UpdateCharacter(livingCharacter, changedParts, description);
        }
        /// <summary>
        /// Precondition: InitializeCharacter has run for this character, because the code reads
        /// HeadRenderer, BodyRenderer, the part renderers, RigRootBone, CharacterRoot and Animator
        /// without creating them. Each yield of a nested IEnumerator runs that step to completion
        /// before the next one starts, so the order below is the build order.
        /// </summary>
        public IEnumerator UpdateCharacter(BuiltCharacter livingCharacter, BodyPart changedParts, BodyDescription description)
        {
            // find body
            IBody b = db.FindBody(description.Type);

            // assign material properties
            var headMatController = livingCharacter.HeadRenderer.GetComponent<HeadMaterialController>();

            // This material block is not gated by changedParts. Age, skin, makeup, scar and marks
            // settings are reapplied on every update whenever the head has a
            // HeadMaterialController.
            if (headMatController)
            {
                headMatController.Age = description.Age;

                // The head skin texture uses the same SkinColorIndex as the body skin, so each
                // body must keep its HeadSkinColors and BodySkinColors arrays parallel.
                ResolveOp<Texture2D> headSkinColorResolve = new ResolveOp<Texture2D>(b.HeadSkinColors[description.SkinColorIndex],resourceResolver.TextureResolver);
                yield return headSkinColorResolve;
                livingCharacter.ReferencedResources["HeadSkinColor"] = headSkinColorResolve.Resource;
                headMatController.SkinColor = headSkinColorResolve.Resource.Content;
                headMatController.MakeupColorEyeliner = description.FaceMakeup.Eyeliner;
                headMatController.MakeupColorEyeshadow = description.FaceMakeup.Eyeshadow;
                headMatController.MakeupColorLips = description.FaceMakeup.Lips;
                headMatController.MakeupColorCheeks = description.FaceMakeup.Cheeks;

                // The scar is matched by IdName against FaceScar. FindIndex returns -1 when
                // nothing matches, and that -1 takes the clearing branch below, so an unknown or
                // empty scar name removes any overlay applied earlier.
                var index = Array.FindIndex(b.Scars, x => x.IdName == description.FaceScar);
                if (index >= 0)
                {
                    // All three scar resolves are created before any is awaited and are then
                    // awaited one after another. Each overlay is set only from its own resolve,
                    // and a null Resource leaves that overlay empty.
                    ResolveOp<Texture2D> scarDiffuseResolve = new ResolveOp<Texture2D>(b.Scars[index].Diffuse,resourceResolver.TextureResolver);
                    ResolveOp<Texture2D> scarNormalResolve = new ResolveOp<Texture2D>(b.Scars[index].Normal, resourceResolver.TextureResolver);
                    ResolveOp<Texture2D> scarGlossinessResolve = new ResolveOp<Texture2D>(b.Scars[index].Glossiness, resourceResolver.TextureResolver);
                    
                    yield return scarDiffuseResolve;
                    yield return scarNormalResolve;
                    yield return scarGlossinessResolve;
                        
                    livingCharacter.ReferencedResources["HeadScarDiffuse"] = scarDiffuseResolve.Resource;
                    livingCharacter.ReferencedResources["HeadScarNormal"] = scarNormalResolve.Resource;
                    livingCharacter.ReferencedResources["HeadScarGlossiness"] = scarGlossinessResolve.Resource;

                    headMatController.ScarDiffuseOverlay = scarDiffuseResolve.Resource == null ? null : scarDiffuseResolve.Resource.Content;
                    headMatController.ScarNormalOverlay = scarNormalResolve.Resource == null ? null : scarNormalResolve.Resource.Content;
                    headMatController.ScarGlossinessOverlay = scarGlossinessResolve.Resource == null ? null : scarGlossinessResolve.Resource.Content;
                }
                else
                {
                    // The stored scar resources are cleared along with the overlays, so a
                    // character that loses its scar no longer records the previous textures.
                    livingCharacter.ReferencedResources["HeadScarDiffuse"] = null;
                    livingCharacter.ReferencedResources["HeadScarNormal"] = null;
                    livingCharacter.ReferencedResources["HeadScarGlossiness"] = null;

                    headMatController.ScarDiffuseOverlay = null;
                    headMatController.ScarNormalOverlay = null;
                    headMatController.ScarGlossinessOverlay = null;
                }

                // Facial marks use the same lookup pattern as scars, matched on FaceMarks, with a
                // diffuse and a normal texture.
                index = Array.FindIndex(b.FacialMarks, x => x.IdName == description.FaceMarks);
                if (index >= 0)
                {
                    ResolveOp<Texture2D> marksDiffuseResolve = new ResolveOp<Texture2D>(b.FacialMarks[index].Diffuse,resourceResolver.TextureResolver);
                    ResolveOp<Texture2D> marksNormalResolve = new ResolveOp<Texture2D>(b.FacialMarks[index].Normal,resourceResolver.TextureResolver);

                    yield return marksDiffuseResolve;
                    yield return marksNormalResolve;


                    livingCharacter.ReferencedResources["HeadMarksDiffuse"] = marksDiffuseResolve.Resource;
                    livingCharacter.ReferencedResources["HeadMarksNormal"] = marksNormalResolve.Resource;

                    headMatController.MarksDiffuseOverlay = marksDiffuseResolve.Resource == null ? null : marksDiffuseResolve.Resource.Content;
                    headMatController.MarksNormalOverlay = marksNormalResolve.Resource == null ? null : marksNormalResolve.Resource.Content;
                }
                else
                {
                    // When no mark matches, only the material overlays are cleared; the HeadMarks
                    // entries in ReferencedResources are left untouched.
                    headMatController.MarksDiffuseOverlay = null;
                    headMatController.MarksNormalOverlay = null;
                }
            }

            // build head if necessary
            if ((changedParts & BodyPart.Head) == BodyPart.Head)
            {
                
                // The head mesh is rebuilt before the eyes, and both are rebuilt only when the
                // Head flag is set. Each builder prepares its data first and then applies it,
                // which RunComponentBuilderInSequence enforces.
                yield return RunComponentBuilderInSequence(AdjustHead(),description,livingCharacter,b);
                yield return RunComponentBuilderInSequence(AdjustEyes(), description, livingCharacter, b);
            }

            // build garments
            List<IMeshMaskSampler> bodyMasks = new List<IMeshMaskSampler>();
            // The same bodyMasks list goes to all four garment builders and is later layered onto
            // the body mesh. For that reason the garments must run before the body block, and on a
            // Body update the masks in use are whatever these calls leave in the list.
            yield return AdjustAnyGarment(GarmentType.Top, description.TopGarment, description.TopGarmentVariant, BodyPart.TopGarment,description,changedParts,livingCharacter,bodyMasks);
            yield return AdjustAnyGarment(GarmentType.Bottom, description.BottomGarment, description.BottomGarmentVariant, BodyPart.BottomGarment, description, changedParts, livingCharacter, bodyMasks);
            yield return AdjustAnyGarment(GarmentType.Shoes, description.Shoes, description.ShoesVariant, BodyPart.Shoes, description, changedParts, livingCharacter, bodyMasks);
            yield return AdjustAnyGarment(GarmentType.Gloves, description.Gloves, description.GlovesVariant, BodyPart.Gloves, description, changedParts, livingCharacter, bodyMasks);
            // build headgear
            yield return AdjustTopHair(description, livingCharacter, b, changedParts);
            // The hair, beard and eyelash steps rebuild their meshes only when Head is set,
            // because they receive changedParts. The eyebrows step only sets face overlays, so it
            // takes no change flags.
            yield return AdjustBeardHair(description,livingCharacter,b,changedParts);
            yield return AdjustEyebrows(description, livingCharacter);
            yield return AdjustEyelashes(description, b, changedParts, livingCharacter);
            // build body if necessary
            if ((changedParts & BodyPart.Body) == BodyPart.Body)
            {
                
                // The existing body mesh is reused when there is one, so repeated updates
                // overwrite one Mesh object in place instead of allocating a new one each time.
                // MarkDynamic hints Unity that its data will be rewritten.
                Mesh bodyMesh = livingCharacter.BodyRenderer.sharedMesh == null ? new Mesh() { name = "Body" } : livingCharacter.BodyRenderer.sharedMesh;
                bodyMesh.MarkDynamic();

            
                {
                    List<IMesh> resolvedMeshes = new List<IMesh>();
                    
                    // The body morph meshes are resolved one at a time, in the order of
                    // BodyMorphMeshes. That order becomes the channel order the offset provider
                    // combines, so it must line up with the channels of BodyMorphWeights.
                    foreach (var r in b.BodyMorphMeshes)
                    {
                        ResolveOp<IMesh> meshResolve = new ResolveOp<IMesh>(r, resourceResolver.MeshResolver);
                        yield return meshResolve;

                        resolvedMeshes.Add(meshResolve.Resource.Content);
                            
                    }
                        
                    var meshOffsetProvider = new MultiMeshOffsetProvider(resolvedMeshes.ToArray());

                    // The baker starts from the body's expression blend-shape mesh and writes the
                    // morphed result straight into bodyMesh.
                    MorphMeshBaker mmb = new MorphMeshBaker(b.BodyMesh.ExpressionBlendShapeMesh);

                    // 1. compute morph delta values of the buddy
                    mmb.Bake(
                        new Unity3dMesh(bodyMesh),
                        meshOffsetProvider,
                        description.BodyMorphWeights
                        );

                }

                // The garment masks are applied after baking so that they act on the morphed
                // vertices. An empty list still produces an applicator over zero layers.
                MeshMaskApplicator applicator = new MeshMaskApplicator(new MeshMaskLayered(bodyMasks.ToArray()));
                
                applicator.Apply(new Unity3dMesh(bodyMesh));

                SkinnedMeshRenderer bodyRenderer = livingCharacter.BodyRenderer;
               
           
                bodyRenderer.sharedMesh = bodyMesh;
                // Bones are gathered from the body's bone map against this character's rig root,
                // so they reference the rig that BuildCharacterRoot created.
                bodyRenderer.bones = b.BodyMesh.BoneMap.GatherBones(livingCharacter.RigRootBone);
                bodyRenderer.sharedMaterials = b.BodyMesh.Materials;
            }

            // animator settings
            if ((changedParts & (BodyPart.Body | BodyPart.Head)) != 0)
            {
                // The avatar is rebuilt on Body or Head changes. The eye bone offsets come from
                // the head morph weights, so a head-only change also affects the rig.
                yield return AdjustRig(livingCharacter, b, description);
            }
            yield return AdjustBodyMaterial(livingCharacter, description, b);
            // Forces a full, blocking managed collection at the end of every update, so each call
            // pays that cost after the resolves and bakes.
            GC.Collect();
        }

        /// <summary>
        /// A null builder ends the coroutine at once, which lets overrides of AdjustHead or
        /// AdjustEyes return null to skip that part. Otherwise the prepare routine finishes
        /// completely before the apply routine starts.
        /// </summary>
        IEnumerator RunComponentBuilderInSequence(IComponentBuilder builder,BodyDescription description,BuiltCharacter livingCharacter,IBody body)
        {
            if (builder == null) { yield break; }
            IBuildOp op = builder.Adjust(livingCharacter, body, description);
            yield return op.AsyncPrepareRoutine();
            yield return op.SyncApplyRoutine();
        }


        /// <summary>
        /// Looks up the top-hair headgear using the whole description. When it is found, the face
        /// overlay and hair colour are applied and the mesh is handed to SetHeadgear. When it is
        /// not found, the renderer is emptied and disabled.
        /// </summary>
        protected virtual IEnumerator AdjustTopHair(BodyDescription description, BuiltCharacter livingCharacter, IBody b, BodyPart changedParts)
        {
            var foundHeadgear = db.FindHeadgear(HeadgearType.TopHair, description.Headgear, description);
            var headMatController = livingCharacter.HeadRenderer.GetComponent<HeadMaterialController>();
            if (foundHeadgear != null)
            {
                if (headMatController != null)
                {
                    headMatController.TopHairOverlay = foundHeadgear.FaceOverlayDiffuse;
                    // The hair colour is the colour of the chosen material when
                    // TopHairMaterialIndex is below the material count. For example, an index of 2
                    // with only 2 materials falls back to black.
                    headMatController.HairColor = description.TopHairMaterialIndex < foundHeadgear.Materials.Length ? foundHeadgear.Materials[description.TopHairMaterialIndex].color : Color.black;
                }
                // Head morph weights are scaled by the body's global head factor, so the hair is
                // morphed the same way as the head mesh. The mesh is rebuilt only when Head is in
                // changedParts; otherwise only the renderer is re-enabled.
                yield return SetHeadgear(b, new WeightFactorWeightDecorator(description.HeadMorphWeights,b.GlobalHeadBlendShapeWeightFactor), (changedParts & BodyPart.Head) == BodyPart.Head, livingCharacter.TopHairRenderer, foundHeadgear, description.TopHairMaterialIndex, description.TopHairAccessoriesMaterialIndex, livingCharacter.RigRootBone);
            }
            else
            {
                livingCharacter.TopHairRenderer.sharedMesh = null;
                livingCharacter.TopHairRenderer.enabled = false;
                headMatController.TopHairOverlay = null;
            }
        }

        /// <summary>
        /// Eyebrows have no mesh of their own. They only set diffuse and normal overlays and a
        /// colour on the head material, and when no eyebrow is found nothing is changed, so earlier
        /// overlays stay in place.
        /// </summary>
        protected virtual IEnumerator AdjustEyebrows(BodyDescription description, BuiltCharacter livingCharacter)
        {
            var foundHeadgear = db.FindHeadgear(HeadgearType.Eyebrows, description.Eyebrow, description);
            if (foundHeadgear != null)
            {
               
                var headMatController = livingCharacter.HeadRenderer.GetComponent<HeadMaterialController>();
                if (headMatController != null)
                {
                    headMatController.EyebrowDiffuseOverlay = foundHeadgear.FaceOverlayDiffuse;
                    headMatController.EyebrowNormalOverlay = foundHeadgear.FaceOverlayNormal;
                    headMatController.EyebrowColor = description.EyebrowMaterialIndex < foundHeadgear.Materials.Length ? foundHeadgear.Materials[description.EyebrowMaterialIndex].color : Color.black;
                }
                
            }
            yield break;
        }

        /// <summary>
        /// Works like AdjustTopHair for the beard renderer. It passes -1 as the accessory index, so
        /// a beard never gets an accessory material.
        /// </summary>
        protected virtual IEnumerator AdjustBeardHair(BodyDescription description, BuiltCharacter livingCharacter, IBody b, BodyPart changedParts)
        {
            var foundHeadgear = db.FindHeadgear(HeadgearType.Beard, description.Beard, description);
            var headMatController = livingCharacter.HeadRenderer.GetComponent<HeadMaterialController>();

            if (foundHeadgear != null)
            {
                if (headMatController != null)
                {
                    headMatController.BeardDiffuseOverlay = foundHeadgear.FaceOverlayDiffuse;
                    headMatController.BeardNormalOverlay = foundHeadgear.FaceOverlayNormal;
                    headMatController.BeardColor = description.BeardMaterialIndex < foundHeadgear.Materials.Length ? foundHeadgear.Materials[description.BeardMaterialIndex].color : Color.black;
                }

                yield return SetHeadgear(b, new WeightFactorWeightDecorator(description.HeadMorphWeights, b.GlobalHeadBlendShapeWeightFactor), (changedParts & BodyPart.Head) == BodyPart.Head, livingCharacter.BeardHairRenderer, foundHeadgear, description.BeardMaterialIndex, -1, livingCharacter.RigRootBone);
            }
            else
            {
                // With no beard found, the overlays are cleared and the renderer is disabled, but
                // only when the head has a material controller. The beard mesh itself is kept.
                if (headMatController != null)
                {
                    headMatController.BeardDiffuseOverlay = null;
                    headMatController.BeardNormalOverlay = null;
                    livingCharacter.BeardHairRenderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// A fresh garment builder is created on every call and given the type, name, variant,
        /// change flags and the shared mask list. It gets a null body, so the garment builder works
        /// without the body definition.
        /// </summary>
        protected virtual IEnumerator AdjustAnyGarment(GarmentType type, string name, string variant,BodyPart garmentPart, BodyDescription description, BodyPart changedParts,BuiltCharacter livingCharacter,List<IMeshMaskSampler> bodyMasks)
        {
            var builder = new ComponentBuilderGarment(resourceResolver,db, type, name,variant,garmentPart,changedParts,bodyMasks);
            var op = builder.Adjust(livingCharacter, null, description);
            yield return op.AsyncPrepareRoutine();
            yield return op.SyncApplyRoutine();
        }

        /// <summary>
        /// Eyelashes use SetHeadgear with the scaled head weights and no accessory material. When
        /// none is found, the renderer's mesh is removed and the renderer is disabled.
        /// </summary>
        protected virtual IEnumerator AdjustEyelashes(BodyDescription description, IBody b, BodyPart changedParts, BuiltCharacter livingCharacter)
        {
            var foundHeadgear = db.FindHeadgear(HeadgearType.Eyelashes, description.Eyelashes, description);
            if (foundHeadgear != null)
            {
                yield return SetHeadgear(b, new WeightFactorWeightDecorator(description.HeadMorphWeights,b.GlobalHeadBlendShapeWeightFactor), (changedParts & BodyPart.Head) == BodyPart.Head, livingCharacter.EyelashesRenderer, foundHeadgear, description.EyelashesMaterialIndex,-1,livingCharacter.RigRootBone);
            }
            else
            {
                livingCharacter.EyelashesRenderer.sharedMesh = null;
                livingCharacter.EyelashesRenderer.enabled = false;
            }
        }
        /// <summary>
        /// An overridable factory for the eye builder. Returning null skips the eyes because
        /// RunComponentBuilderInSequence ignores null builders.
        /// </summary>
        protected virtual IComponentBuilder AdjustEyes()
        {
            return new ComponentBuilderEyes(db);
        }
        /// <summary>
        /// Builds a new humanoid avatar from the body's base description. The character root is
        /// detached from its parent and set to the origin with identity rotation while the avatar
        /// is built, and the saved parent and local pose are put back afterwards.
        /// </summary>
        IEnumerator AdjustRig(BuiltCharacter livingCharacter, IBody b, BodyDescription description)
        {
            var prevParent = livingCharacter.CharacterRoot.transform.parent;
            Vector3 cPos = livingCharacter.CharacterRoot.transform.localPosition;
            Quaternion cRot = livingCharacter.CharacterRoot.transform.localRotation;
            livingCharacter.CharacterRoot.transform.SetParent(null, false);
            livingCharacter.CharacterRoot.transform.localPosition = Vector3.zero;
            livingCharacter.CharacterRoot.transform.localRotation = Quaternion.identity;
            var avDescr = b.BaseAvatarDescription.ToUnityHumanDescription();
            // The first skeleton entry is renamed to the actual root object's name so that this
            // entry refers to this character's root.
            avDescr.skeleton[0].name = livingCharacter.CharacterRoot.name;

            // Only the eye adjustment is currently accumulated. Further IRigAdjust entries added
            // here would be combined by AccumulatedRigAdjust before AdjustInPlace edits the
            // description.
            IRigAdjust[] rigAdjusts = new IRigAdjust[]
            {
                ComputeEyeRigAdjust(b, ref description)
            };
            AdjustHumanDescription ahd = new AdjustHumanDescription(new AccumulatedRigAdjust(rigAdjusts));
            ahd.AdjustInPlace(ref avDescr);

            // Replaces the animator's avatar on every rig update. Nothing here destroys the
            // previous avatar.
            livingCharacter.Animator.avatar = AvatarBuilder.BuildHumanAvatar(livingCharacter.CharacterRoot, avDescr);
            livingCharacter.CharacterRoot.transform.SetParent(prevParent, false);
            livingCharacter.CharacterRoot.transform.localPosition = cPos;
            livingCharacter.CharacterRoot.transform.localRotation = cRot;

            yield break;
        }

        /// <summary>
        /// Each eye anchor's delta is computed from the same scaled head weights used for the head
        /// mesh, which keeps the eye bones in line with the morphed eye sockets.
        /// </summary>
        protected virtual IRigAdjust ComputeEyeRigAdjust(IBody b, ref BodyDescription description)
        {
            var leftEye = b.LeftEyeAnchor.ComputeAnchorDelta(new WeightFactorWeightDecorator(description.HeadMorphWeights, b.GlobalHeadBlendShapeWeightFactor));
            var rightEye = b.RightEyeAnchor.ComputeAnchorDelta(new WeightFactorWeightDecorator(description.HeadMorphWeights, b.GlobalHeadBlendShapeWeightFactor));
            return new EyeDistanceRigAdjust(leftEye, rightEye);
        }

        /// <summary>
        /// Lazily enumerates the direct children by index. Callers copy it into a list before
        /// changing the hierarchy.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Transform> ChildsOf(Transform t)
        {
            for(int i = 0;i < t.childCount; i++)
            {
                yield return t.GetChild(i);
            }
        }

        /// <summary>
        /// Makes the existing transform tree match the reference tree by name. Every node copies
        /// the local position, rotation and scale, children whose names the reference lacks are
        /// destroyed, and missing ones are created. Example: a reference with children A, B, C and
        /// an existing node with B, X ends up with X destroyed, A inserted at index 0 and C at
        /// index 2, giving A, B, C.
        /// </summary>
        private static void RecursiveAdjustRig(Transform existing,Transform reference)
        {
            existing.localPosition = reference.localPosition;
            existing.localRotation = reference.localRotation;
            existing.localScale = reference.localScale;

            var referenceChilds = new List<Transform>(ChildsOf(reference));
            var existingChilds = new List<Transform>(ChildsOf(existing));

            for(int i = 0; i < existingChilds.Count; i++)
            {
                var ex = existingChilds[i];
                if (!referenceChilds.Exists(x => x.name == ex.name))
                {
                    // DestroyImmediate removes the child right away, so the childCount used by the
                    // recursion below already excludes it.
                    UnityEngine.Object.DestroyImmediate(ex.gameObject);
                }
            }

            for(int j = 0;j < referenceChilds.Count; j++)
            {
                var r = referenceChilds[j];
                if(!existingChilds.Exists(x => x.name == r.name))
                {
                    var go = new GameObject(r.name);
                    // New bones are inserted at their reference index. Their transforms are set
                    // when the recursion visits them.
                    go.transform.SetParent(existing);
                    go.transform.SetSiblingIndex(j);
                }
            }
            // Children are paired by sibling index, not by name. The result is correct only when
            // the kept children are already in the reference's relative order and names are unique
            // among siblings.
            for(int i = 0; i < existing.childCount; i++)
            {
                RecursiveAdjustRig(existing.GetChild(i), reference.GetChild(i));
            }
        }

        /// <summary>
        /// Creates the character root and the rig root only when they are missing, then resyncs the
        /// whole rig with the body's reference rig. The animator is added on first use, and its
        /// controller is taken from the database only if none is set, so a controller assigned by
        /// the caller is kept.
        /// </summary>
        protected virtual IEnumerator BuildCharacterRoot(BuiltCharacter livingCharacter,IBody b,ICharacterPartDatabase db)
        {
           
            if (livingCharacter.CharacterRoot == null)
            {
                livingCharacter.CharacterRoot = new GameObject("Character");
                livingCharacter.CharacterRoot.transform.localPosition = Vector3.zero;
                livingCharacter.CharacterRoot.transform.localRotation = Quaternion.identity;                
            }

            if (livingCharacter.RigRootBone == null)
            {
                // A new rig root takes the reference rig's name and local pose. The recursive
                // adjust then fills in its children.
                var rigGo = new GameObject(b.Rig.name);
                rigGo.transform.parent = livingCharacter.CharacterRoot.transform;
                rigGo.transform.localPosition = b.Rig.transform.localPosition;
                rigGo.transform.localRotation = b.Rig.transform.localRotation;
                livingCharacter.RigRootBone = rigGo.transform;
            }

            // adjust existing rig
            RecursiveAdjustRig(livingCharacter.RigRootBone, b.Rig.transform);


            Animator animator = livingCharacter.CharacterRoot.GetComponent<Animator>();
            if (animator == null)
            {
                animator = livingCharacter.CharacterRoot.AddComponent<Animator>();
            }

            if (animator.runtimeAnimatorController == null)
            {
                animator.runtimeAnimatorController = db.AnimatorController;
            }

            livingCharacter.Animator = animator;
            yield break;
        }
        /// <summary>
        /// Creates the body renderer once, under the character root, with the rig root as its root
        /// bone. It adds the SkinMaterialController that AdjustBodyMaterial relies on. The mesh,
        /// bones and materials are left for UpdateCharacter.
        /// </summary>
        protected virtual IEnumerator BuildBody(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.BodyRenderer == null)
            {
                

                GameObject bodyGo = new GameObject("Body");
                bodyGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.BodyRenderer = bodyGo.AddComponent<SkinnedMeshRenderer>();
               
                livingCharacter.BodyRenderer.rootBone = livingCharacter.RigRootBone;
                bodyGo.AddComponent<SkinMaterialController>();
                
            }
            yield break;
        }

        /// <summary>
        /// Creates the head renderer once and adds the HeadMaterialController that the update reads
        /// for skin, makeup, scars and hair overlays.
        /// </summary>
        protected virtual IEnumerator BuildHead(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.HeadRenderer == null)
            {
               
                GameObject headGo = new GameObject("Head");
                headGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.HeadRenderer = headGo.AddComponent<SkinnedMeshRenderer>();
                
                livingCharacter.HeadRenderer.rootBone = livingCharacter.RigRootBone;
                headGo.AddComponent<HeadMaterialController>();
                
            }
            yield break;
        }
       
        /// <summary>
        /// Creates the top-garment renderer disabled. It stays hidden until a garment is applied to
        /// it.
        /// </summary>
        protected virtual IEnumerator BuildTopGarment(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.TopGarmentRenderer == null)
            {
                GameObject garmentGo = new GameObject("TopGarment");
                garmentGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.TopGarmentRenderer = garmentGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.TopGarmentRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.TopGarmentRenderer.enabled = false;
            }
            yield break;
        }

        /// <summary>
        /// The top-hair renderer's object is named "Headgear". It starts disabled, and SetHeadgear
        /// enables it.
        /// </summary>
        protected virtual IEnumerator BuildTopHair(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.TopHairRenderer == null)
            {
                GameObject headgearGo = new GameObject("Headgear");
                headgearGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.TopHairRenderer = headgearGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.TopHairRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.TopHairRenderer.enabled = false;
            }
            yield break;
        }

        /// <summary>
        /// Creates the beard renderer disabled, in an object named "FacialHair".
        /// </summary>
        protected virtual IEnumerator BuildBeardHair(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.BeardHairRenderer == null)
            {
                GameObject facialHairGo = new GameObject("FacialHair");
                facialHairGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.BeardHairRenderer = facialHairGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.BeardHairRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.BeardHairRenderer.enabled = false;
            }
            yield break;
        }

        /// <summary>
        /// Creates the eyelash renderer disabled. SetHeadgear enables it when eyelashes are found.
        /// </summary>
        protected virtual IEnumerator BuildEyelashes(BuiltCharacter livingCharacter)
        {          
            if (livingCharacter.EyelashesRenderer == null)
            {
                GameObject eyelashGo = new GameObject("Eyelashes");
                eyelashGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.EyelashesRenderer = eyelashGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.EyelashesRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.EyelashesRenderer.enabled = false;
            }
            yield break;
        }

        /// <summary>
        /// Creates the bottom-garment renderer disabled, following the same pattern as the top
        /// garment.
        /// </summary>
        protected virtual IEnumerator BuildBottomGarment(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.BottomGarmentRenderer == null)
            {
                GameObject garmentGo = new GameObject("BottomGarment");
                garmentGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.BottomGarmentRenderer = garmentGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.BottomGarmentRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.BottomGarmentRenderer.enabled = false;
            }
            yield break;
        }

        /// <summary>
        /// Creates the shoes renderer disabled, until a garment is applied.
        /// </summary>
        protected virtual IEnumerator BuildShoes(BuiltCharacter livingCharacter)
        {
           
            if (livingCharacter.ShoesRenderer == null)
            {
                GameObject garmentGo = new GameObject("Shoes");
                garmentGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.ShoesRenderer = garmentGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.ShoesRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.ShoesRenderer.enabled = false;
            }
            yield break;
        }
        /// <summary>
        /// Creates the gloves renderer disabled, until a garment is applied.
        /// </summary>
        protected virtual IEnumerator BuildGloves(BuiltCharacter livingCharacter)
        {
            if (livingCharacter.GlovesRenderer == null)
            {
                GameObject garmentGo = new GameObject("Gloves");
                garmentGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.GlovesRenderer = garmentGo.AddComponent<SkinnedMeshRenderer>();
                livingCharacter.GlovesRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.GlovesRenderer.enabled = false;
            }
            yield break;
        }
        /// <summary>
        /// Unlike the other parts, the eyes get their mesh and bones here, copied from the body's
        /// eye mesh. This happens only when the renderer is first created, so later calls keep the
        /// mesh from the first body.
        /// </summary>
        protected virtual IEnumerator BuildEyes(BuiltCharacter livingCharacter,IBody b)
        {          
            if (livingCharacter.EyeRenderer == null)
            {
                GameObject eyesGo = new GameObject("Eyes");
                eyesGo.transform.SetParent(livingCharacter.CharacterRoot.transform, false);
                livingCharacter.EyeRenderer = eyesGo.AddComponent<SkinnedMeshRenderer>();

                Mesh eyeMesh = new Mesh() { name="Eyes"};
                MeshTransfer.Transfer(b.EyeMesh.ExpressionBlendShapeMesh,new Unity3dMesh(eyeMesh));
                livingCharacter.EyeRenderer.sharedMesh = eyeMesh;
                livingCharacter.EyeRenderer.rootBone = livingCharacter.RigRootBone;
                livingCharacter.EyeRenderer.bones = b.EyeMesh.BoneMap.GatherBones(livingCharacter.RigRootBone);
            }
            yield break;
        }

        /// <summary>
        /// The order matters. The root, rig and animator come first because every renderer is
        /// parented under CharacterRoot and uses RigRootBone as its root bone, and the eyes come
        /// last because they gather bones from the finished rig.
        /// </summary>
        IEnumerator BuildBaseCharacter(ICharacterPartDatabase db, BodyDescription.BodyType bodyType, BuiltCharacter livingCharacter)
        {
            // find body
            IBody b = db.FindBody(bodyType);

            yield return BuildCharacterRoot(livingCharacter, b, db);
            yield return BuildBody(livingCharacter);
            yield return BuildHead(livingCharacter);
            yield return BuildTopGarment(livingCharacter);
            yield return BuildTopHair(livingCharacter);
            yield return BuildBeardHair(livingCharacter);
            yield return BuildEyelashes(livingCharacter);
            yield return BuildBottomGarment(livingCharacter);
            yield return BuildShoes(livingCharacter);
            yield return BuildGloves(livingCharacter);
            yield return BuildEyes(livingCharacter, b);
        }



        /// <summary>
        /// Enables the renderer first. With no headgear mesh, any current mesh is destroyed and the
        /// renderer is disabled again. With a mesh but replaceMesh false, the existing mesh and
        /// materials are left as they are.
        /// </summary>
        IEnumerator SetHeadgear(IBody b, IWeightProvider morphWeights, bool replaceMesh,SkinnedMeshRenderer headgearRenderer, IHeadgear foundHeadgear, int variant, int accessoireVariant, Transform rootBone)
        {
            headgearRenderer.enabled = true;
            if (foundHeadgear.Mesh != null)
            {
                
                if (replaceMesh)
                {

                    BoneMap.BoneMapData boneMapForGarment = new BoneMap.BoneMapData();
                    
                    // The bone map is computed from the source headgear, so its bones can be
                    // looked up on this character's rig by GatherBones below.
                    boneMapForGarment.Compute(foundHeadgear.Mesh);

                    ResolveOp<IShapeOffsetProvider> meshResolve = new ResolveOp<IShapeOffsetProvider>(foundHeadgear.MorphMesh, resourceResolver.ShapeOffsetsResolver);
                    yield return meshResolve;

                    IShapeOffsetProvider meshOffsetProvider = meshResolve.Resource.Content;
                    IMesh targetMesh = new SoftwareMesh();

                    // 1. compute morph delta values of the buddy
                    MorphMeshBaker mmb = new MorphMeshBaker(new Unity3dMesh(foundHeadgear.Mesh.sharedMesh));                        
                    // The source headgear mesh is morphed into a temporary SoftwareMesh with the
                    // given weights, and blend shapes are then attached before the result is
                    // copied into a Unity mesh.
                    mmb.Bake(
                        targetMesh,
                        meshOffsetProvider,
                        morphWeights
                        );

                    // Headgear that must follow facial expressions gets the head's expression
                    // blend shapes retargeted onto it. The headgear's local transform is applied
                    // so the shapes line up with where the headgear sits. Otherwise any blend
                    // shapes the source mesh already has are copied over.
                    if (foundHeadgear.RequiresEmotionBlendshapes)
                    {
                        var retargetShapes = new BlendShapeRetargeting(b.HeadMesh.ExpressionBlendShapeMesh, 4);
                        Matrix4x4 trs = Matrix4x4.TRS(foundHeadgear.Mesh.transform.localPosition, foundHeadgear.Mesh.transform.localRotation, foundHeadgear.Mesh.transform.localScale);
                        retargetShapes.ReplaceBlendShapes(new TransformedMesh(targetMesh,trs));
                    }
                    else if (foundHeadgear.Mesh.sharedMesh.blendShapeCount > 0)
                    {
                        var originalBlendShapes = new BlendShapeTransfer(new Unity3dMesh(foundHeadgear.Mesh.sharedMesh));
                        originalBlendShapes.ReplaceBlendShapes(targetMesh);
                    }

                    // The renderer's existing mesh is reused when present and renamed, so repeated
                    // updates overwrite one Mesh object in place.
                    Mesh garmentMesh = headgearRenderer.sharedMesh == null ? new Mesh() : headgearRenderer.sharedMesh;
                    garmentMesh.name = "Headgear";
                    garmentMesh.MarkDynamic();
                    MeshTransfer.Transfer(targetMesh, new Unity3dMesh(garmentMesh));

                    headgearRenderer.sharedMesh = garmentMesh;

                    headgearRenderer.bones = boneMapForGarment.GatherBones(rootBone);
                    // Out-of-range indices, including -1, resolve to null instead of throwing. For
                    // example, variant 1 with three materials selects Materials[1], and an
                    // accessory index of -1 gives no accessory material.
                    Material baseMaterial = variant < 0 || variant >= foundHeadgear.Materials.Length ? null : foundHeadgear.Materials[variant];
                    Material accessoireMaterial = accessoireVariant < 0 || accessoireVariant >= foundHeadgear.AccessoriesMaterials.Length ? null : foundHeadgear.AccessoriesMaterials[accessoireVariant];
                    Material[] additionalMaterials = foundHeadgear.AdditionalMaterials;

                    // The base material goes first and the accessory second. When both are null
                    // these branches leave the renderer's previous materials in place.
                    if (accessoireMaterial != null && baseMaterial != null)
                    {
                        headgearRenderer.sharedMaterials = new Material[] { baseMaterial, accessoireMaterial };
                    }
                    else if (baseMaterial != null && accessoireMaterial == null)
                    {
                        headgearRenderer.sharedMaterials = new Material[] { baseMaterial };
                    }
                    else if (accessoireMaterial != null && baseMaterial == null)
                    {
                        headgearRenderer.sharedMaterials = new Material[] { accessoireMaterial };
                    }

                    // Additional materials replace the list when neither variant material was
                    // chosen. Otherwise they are appended after the materials set above; for
                    // example, one base material plus two additional ones gives three slots.
                    if (accessoireMaterial == null && baseMaterial == null && additionalMaterials != null)
                    {
                        headgearRenderer.sharedMaterials = additionalMaterials;
                    }
                    else if (additionalMaterials != null)
                    {
                        Material[] mats = new Material[headgearRenderer.sharedMaterials.Length + additionalMaterials.Length];
                        headgearRenderer.sharedMaterials.CopyTo(mats, 0);
                        additionalMaterials.CopyTo(mats, headgearRenderer.sharedMaterials.Length);
                        headgearRenderer.sharedMaterials = mats;
                    }
                }
            }
            else
            {
                if (headgearRenderer.sharedMesh != null)
                {
                    UnityEngine.Object.DestroyImmediate(headgearRenderer.sharedMesh);
                    headgearRenderer.sharedMesh = null;
                }
                headgearRenderer.enabled = false;
            }
        }

        /// <summary>
        /// An overridable factory for the head builder. It shares this creator's resource resolver,
        /// and returning null skips the head rebuild.
        /// </summary>
        protected virtual IComponentBuilder AdjustHead()
        {
            return new ComponentBuilderHead(resourceResolver);
        }

        /// <summary>
        /// A rig adjustment that would raise a fixed set of spine, neck and shoulder bones. The
        /// value given to the constructor is scaled by 0.01, so 5 becomes an upward offset of 0.05.
        /// </summary>
        class RigHeightAdjust : IRigAdjust
        {
            float relativeHeight;
            public RigHeightAdjust(float relativeHeight, HumanDescription source)
            {
                this.relativeHeight = relativeHeight * 0.01f;
                
            }
            static Dictionary<string, int> bt;

            public void GetLocalBoneOffset(string boneName, ref Vector3 position, ref Quaternion rotation,ref Vector3 scale)
            {
                // Each listed bone gets the same vertical offset. The offset replaces the position
                // instead of adding to it, and bones not listed keep their values.
                switch(boneName)
                {
                    case "mixamorig:Hips":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:Spine":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:Spine1":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:Spine2":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:Neck":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:LeftShoulder":
                        position = Vector3.up * relativeHeight;
                        break;
                    case "mixamorig:RightShoulder":
                        position = Vector3.up * relativeHeight;
                        break;
                }
            }
        }

        /// <summary>
        /// Moves the two eye bones to the anchor deltas computed from the head morph. The given
        /// positions replace the passed-in values, and every other bone is left unchanged.
        /// </summary>
        protected class EyeDistanceRigAdjust : IRigAdjust
        {
            private Vector3 leftEye;
            private Vector3 rightEye;

            public EyeDistanceRigAdjust(Vector3 leftEye,Vector3 rightEye)
            {
                this.leftEye = leftEye;
                this.rightEye = rightEye;
            }
            public void GetLocalBoneOffset(string boneName, ref Vector3 position, ref Quaternion rotation, ref Vector3 scale)
            {
                switch(boneName)
                {
                    case "mixamorig:LeftEye":
                        position = leftEye;
                        break;
                    case "mixamorig:RightEye":
                        position = rightEye;
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps a weight provider and multiplies every channel's weight by a constant factor,
        /// without changing the channel count. For example, a weight of 0.8 with a factor of 0.5 is
        /// read as 0.4.
        /// </summary>
        class WeightFactorWeightDecorator : IWeightProvider
        {
            IWeightProvider wrapped;
            float factor;
            public WeightFactorWeightDecorator(IWeightProvider wrapped,float factor)
            {
                this.wrapped = wrapped;
                this.factor = factor;

            }
            public int ChannelCount
            {
                get
                {
                    return wrapped.ChannelCount;
                }
            }

            public float GetWeight(int channelIndex)
            {
                return wrapped.GetWeight(channelIndex) * factor;
            }
        }


        /// <summary>
        /// Builds the head mesh from the head morph weights. Each Adjust call returns a new op that
        /// holds its own working mesh.
        /// </summary>
        class ComponentBuilderHead : IComponentBuilder
        {
            readonly ICharacterCreatorResourceResolver resourceResolver;
            public ComponentBuilderHead(ICharacterCreatorResourceResolver resourceResolver)
            {
                this.resourceResolver = resourceResolver;
            }
            public IBuildOp Adjust(BuiltCharacter livingCharacter, IBody b, BodyDescription description)
            {
                return new HeadBuildOp(resourceResolver, livingCharacter, b, description);
            }
            /// <summary>
            /// Splits the head rebuild into two routines. The prepare routine works only on a
            /// SoftwareMesh and resources, and the apply routine writes the result into the
            /// renderer. SyncApplyRoutine therefore expects AsyncPrepareRoutine to have finished on
            /// the same op.
            /// </summary>
            class HeadBuildOp : IBuildOp
            {
                readonly ICharacterCreatorResourceResolver resourceResolver;
                readonly BuiltCharacter livingCharacter;
                readonly IBody b;
                readonly BodyDescription description;
                /// <summary>
                /// Working mesh filled during preparation and copied into the Unity mesh during
                /// apply.
                /// </summary>
                readonly SoftwareMesh headMesh = new SoftwareMesh();

                public HeadBuildOp(ICharacterCreatorResourceResolver resourceResolver,BuiltCharacter livingCharacter,IBody b,BodyDescription description) 
                {
                    this.resourceResolver = resourceResolver;
                    this.livingCharacter = livingCharacter;
                    this.b = b;
                    this.description = description;
                }
                public IEnumerator AsyncPrepareRoutine()
                {
                    List<IMesh> resolvedMeshes = new List<IMesh>();

                    // The head morph meshes are resolved one by one, in HeadMorphMeshes order,
                    // which sets the channel order matched against HeadMorphWeights.
                    foreach (var r in b.HeadMorphMeshes)
                    {
                        ResolveOp<IMesh> meshResolve = new ResolveOp<IMesh>(r, resourceResolver.MeshResolver);
                        yield return meshResolve;

                        resolvedMeshes.Add(meshResolve.Resource.Content);

                    }

                    var meshOffsetProvider = new MultiMeshOffsetProvider(resolvedMeshes.ToArray());

                    // 1. compute morph delta values of the buddy
                    MorphMeshBaker mmb = new MorphMeshBaker(b.HeadMesh.ExpressionBlendShapeMesh);
                    mmb.Bake(
                       headMesh,
                        meshOffsetProvider,
                        new WeightFactorWeightDecorator(description.HeadMorphWeights, b.GlobalHeadBlendShapeWeightFactor)
                        );
                    // After baking, the base head's expression blend shapes are transferred onto
                    // the morphed mesh, so facial animation still works on the new shape.
                    BlendShapeTransfer transfer = new BlendShapeTransfer(b.HeadMesh.ExpressionBlendShapeMesh);
                    transfer.ReplaceBlendShapes(headMesh);
                }

                public IEnumerator SyncApplyRoutine()
                {
                    // The current head mesh is reused when present, so the head is rebuilt in
                    // place. The bones and materials are reassigned from the body definition each
                    // time.
                    Mesh headmesh = livingCharacter.HeadRenderer.sharedMesh == null ? new Mesh() { name="Head"} : livingCharacter.HeadRenderer.sharedMesh;

                    MeshTransfer.Transfer(headMesh, new Unity3dMesh(headmesh));

                    SkinnedMeshRenderer headRenderer = livingCharacter.HeadRenderer;
                    headRenderer.sharedMesh = headmesh;
                   
                    headRenderer.bones = b.HeadMesh.BoneMap.GatherBones(livingCharacter.RigRootBone);
                    headRenderer.sharedMaterials = b.HeadMesh.Materials;

                    yield break;
                }
            }
        }
    }
}
