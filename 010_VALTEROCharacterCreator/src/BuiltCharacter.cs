/*
 * Holds the pieces of one assembled character: its root object, rig root bone, Animator, one
 * SkinnedMeshRenderer per body, head, eye, garment and hair part, and a dictionary of resources
 * kept referenced by string key. GetRendererFor and SetRendererFor map a GarmentType to one of
 * four garment renderer fields, so callers can handle garments through one code path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.CharacterCreator
{
    public class BuiltCharacter
    {
        public GameObject CharacterRoot;
        public Transform RigRootBone;
        public Animator Animator;
        public SkinnedMeshRenderer BodyRenderer;
        public SkinnedMeshRenderer HeadRenderer;
        public SkinnedMeshRenderer EyeRenderer;
        public SkinnedMeshRenderer TopGarmentRenderer;
        public SkinnedMeshRenderer BottomGarmentRenderer;
        public SkinnedMeshRenderer ShoesRenderer;
        public SkinnedMeshRenderer GlovesRenderer;

        public SkinnedMeshRenderer TopHairRenderer;
        public SkinnedMeshRenderer BeardHairRenderer;
        public SkinnedMeshRenderer EyelashesRenderer;
        
        /// <summary>
        /// Created empty with each instance.
        /// </summary>
        public Dictionary<string, IStrongResourceReference> ReferencedResources = new Dictionary<string, IStrongResourceReference>();

        public SkinnedMeshRenderer GetRendererFor(GarmentType garmentType)
        {
            switch (garmentType)
            {
                case GarmentType.Top: return TopGarmentRenderer;
                case GarmentType.Bottom: return BottomGarmentRenderer;
                case GarmentType.Shoes: return ShoesRenderer;
                case GarmentType.Gloves: return GlovesRenderer;
                // Any GarmentType other than Top, Bottom, Shoes or Gloves throws rather than
                // returning null, and SetRendererFor rejects the same values.
                default:
                    throw new ArgumentOutOfRangeException (nameof(garmentType));
            }
        }

        public void SetRendererFor(GarmentType garmentType, SkinnedMeshRenderer renderer)
        {
            switch (garmentType)
            {
                case GarmentType.Top: TopGarmentRenderer = renderer; break;
                case GarmentType.Bottom: BottomGarmentRenderer = renderer; break;
                case GarmentType.Shoes: ShoesRenderer = renderer; break;
                case GarmentType.Gloves: GlovesRenderer = renderer; break;
                default:
                    throw new ArgumentOutOfRangeException (nameof(garmentType));
            }
        }
    }
}
