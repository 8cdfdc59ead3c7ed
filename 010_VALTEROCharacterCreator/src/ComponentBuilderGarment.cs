/*
 * Builds the operation that fits one garment type onto a built character. Adjust captures the
 * garment selection, the character and its body description into a GarmentBuildop, and the caller
 * then runs its AsyncPrepareRoutine as a coroutine. That routine looks the garment up in the part
 * database. If the garment has a baked occlusion mask, it resolves the mask and appends a sampler
 * to the shared body mask list. It rebakes the morphed mesh, bones and materials only when the
 * garment part or the body changed. A missing garment clears and disables that type's renderer.
 */
using System.Collections;
using System.Collections.Generic;
using VALTERO.Geometry;
using UnityEngine;

namespace VALTERO.CharacterCreator
{
    internal class ComponentBuilderGarment : IComponentBuilder
    {
        private readonly ICharacterCreatorResourceResolver resourceResolver;
        private readonly ICharacterPartDatabase db;
        private readonly GarmentType type;
        private readonly string name;
        private readonly string variant;
        private readonly BodyPart garmentPart;
        private readonly BodyPart changedParts;
        /// <summary>
        /// The same list instance is handed to every op this builder creates, and each prepare run
        /// appends to it, so samplers accumulate across builds.
        /// </summary>
        private readonly List<IMeshMaskSampler> bodyMasks;

        public ComponentBuilderGarment(ICharacterCreatorResourceResolver resourceResolver, ICharacterPartDatabase db,
            GarmentType type, string name, string variant, BodyPart garmentPart, BodyPart changedParts,
            List<IMeshMaskSampler> bodyMasks)
        {
            this.resourceResolver = resourceResolver;
            this.db = db;
            this.type = type;
            this.name = name;
            this.variant = variant;
            this.garmentPart = garmentPart;
            this.changedParts = changedParts;
            this.bodyMasks = bodyMasks;
        }

        /// <summary>
        /// Nothing is loaded here; the returned op does its work only when its coroutine runs.
        /// </summary>
        public IBuildOp Adjust(BuiltCharacter livingCharacter, IBody b, BodyDescription description)
        {
            return new GarmentBuildop(resourceResolver, db, type, name, variant, garmentPart, description, changedParts, livingCharacter, bodyMasks);
        }

        private class GarmentBuildop : IBuildOp
        {
            private readonly ICharacterCreatorResourceResolver resourceResolver;
            private readonly ICharacterPartDatabase db;
            private readonly GarmentType type;
            private readonly BuiltCharacter livingCharacter;
            private readonly BodyDescription description;
            private readonly IWeightProvider morphWeights;
            private readonly bool replaceMesh;
            private readonly SkinnedMeshRenderer garmentRenderer;
            private readonly string name;
            private readonly List<IMeshMaskSampler> bodyMasks;
            private readonly string variant;

            public GarmentBuildop(ICharacterCreatorResourceResolver resourceResolver, ICharacterPartDatabase db,
                GarmentType type, string name, string variant,
                BodyPart garmentPart, BodyDescription description, BodyPart changedParts,
                BuiltCharacter livingCharacter,
                List<IMeshMaskSampler> bodyMasks)
            {
                this.resourceResolver = resourceResolver;
                this.db = db;
                this.type = type;
                this.livingCharacter = livingCharacter;
                this.description = description;
                morphWeights = description.BodyMorphWeights;
                // Assuming flags: with changedParts = Hair and garmentPart = Top, the AND is 0, so
                // the existing mesh is kept; Body changes always force a rebake.
                replaceMesh = (changedParts & (garmentPart | BodyPart.Body)) != 0;
                // The renderer is fetched at construction, so it belongs to the character passed
                // to Adjust.
                garmentRenderer = livingCharacter.GetRendererFor(type);
                this.name = name;
                this.variant = variant;
                this.bodyMasks = bodyMasks;
            }

            public IEnumerator AsyncPrepareRoutine()
            {
                var foundGarment = db.FindGarment(type, name, description);
                if (foundGarment != null)
                {
                    // The renderer is re-enabled here because an earlier run for a missing garment
                    // may have disabled it.
                    garmentRenderer.enabled = true;
                    if(foundGarment.BakedBodyOcclusionMask != null)
                    {
                        var meshMaskResolve = new ResolveOp<BakedMeshMask>(foundGarment.BakedBodyOcclusionMask, resourceResolver.BakedMeshMaskResolver);
                        // The resolved resource is read only after yielding the resolve op to the
                        // coroutine runner.
                        yield return meshMaskResolve;
                        bodyMasks.Add(new MeshMaskSamplerBitmask(meshMaskResolve.Resource.Content.vertexFlagBitMask));
                    }
                    if (replaceMesh)
                    {
                        if(foundGarment.Mesh != null)
                        {
                            // An existing mesh is reused and overwritten; a new Mesh is created
                            // only when the renderer has none.
                            var garmentMesh = garmentRenderer.sharedMesh == null ? new Mesh() : garmentRenderer.sharedMesh;
                            garmentMesh.name = "Garment-" + name;
                            garmentMesh.MarkDynamic();
                            {
                                var meshResolve = new ResolveOp<IShapeOffsetProvider>(foundGarment.MorphMesh, resourceResolver.ShapeOffsetsResolver);
                                yield return meshResolve;
                                var meshOffsetProvider = meshResolve.Resource.Content;
                                var mmb = new MorphMeshBaker(foundGarment.Mesh.ExpressionBlendShapeMesh);
                                // Writes the garment shape, offset by the current body morph
                                // weights, into the renderer's mesh.
                                mmb.Bake(new Unity3dMesh(garmentMesh), meshOffsetProvider, morphWeights);
                                garmentRenderer.sharedMesh = garmentMesh;
                                // Bones are looked up under this character's rig root, so the
                                // skinning follows its skeleton.
                                garmentRenderer.bones = foundGarment.Mesh.BoneMap.GatherBones(livingCharacter.RigRootBone);
                                var variantIndex = foundGarment.FindVariant(variant);
                                // For example, FindVariant returning -1, or 3 with only 3
                                // variants, falls back to the mesh's default materials.
                                garmentRenderer.sharedMaterials = variantIndex >= 0 && variantIndex < foundGarment.Variants.Length ? foundGarment.Variants[variantIndex].PerSubmeshMaterials : foundGarment.Mesh.Materials;
                            }
                        }
                    }
                }
                else
                {
                    // Clearing and disabling the renderer removes any garment left over from an
                    // earlier build.
                    livingCharacter.GetRendererFor(type).sharedMesh = null;
                    livingCharacter.GetRendererFor(type).enabled = false;
                }
            }

            /// <summary>
            /// All garment work happens in the prepare phase, so the apply phase finishes
            /// immediately.
            /// </summary>
            public IEnumerator SyncApplyRoutine()
            {
                yield break;
            }
        }
    }
}
