/*
 * Describes one character as plain data: body type, height, age, names and variants of garments
 * and head parts, material indices, head and body morph weights, and makeup colors.
 * GetBodyDifference compares a new description with a previous one and returns BodyPart flags for
 * the parts that need rebuilding, so callers can redo only what changed.
 */
using UnityEngine;
using VALTERO.Geometry;

namespace VALTERO.CharacterCreator
{
    /// <summary>
    /// A value type, so assigning one description to another copies its fields.
    /// </summary>
    [System.Serializable]
    public struct BodyDescription
    {
        public BodyType Type;
        public float BodyHeight;
        public float Age;

        public string TopGarment;
        public string TopGarmentVariant;
        public string BottomGarment;
        public string BottomGarmentVariant;
        public string Shoes;
        public string ShoesVariant;
        public string Gloves;
        public string GlovesVariant;
        public string Headgear;
        public string Eyelashes;
        public string Beard;
        public string FaceMarks;
        public string FaceScar;
        public int TopHairMaterialIndex;
        public int TopHairAccessoriesMaterialIndex;
        public int BeardMaterialIndex;
        public int EyelashesMaterialIndex;

        public WeightKeeper HeadMorphWeights;
        public WeightKeeper BodyMorphWeights;

        public string EyeMaterial;
        public string Eyebrow;
        public int EyebrowMaterialIndex;
        public int SkinColorIndex;

        public Makeup FaceMakeup;

        public enum BodyType
        {
            Female,
            Male
        }

        [System.Serializable]
        public struct Makeup
        {
            public Color Eyeshadow;
            public Color Eyeliner;
            public Color Cheeks;
            public Color Lips;
        }

        /// <summary>
        /// Type or body-morph changes mark Body plus TopGarment, BottomGarment and Gloves, but not
        /// Shoes. Any head-related change marks Head. A garment, gloves or shoes change marks that
        /// part plus Body. BodyHeight, Age, SkinColorIndex and FaceMakeup are never compared, so
        /// changing only those returns BodyPart.None. Example: changing only ShoesVariant returns
        /// Shoes | Body.
        /// </summary>
        public static BodyPart GetBodyDifference(BodyDescription description, BodyDescription oldDescription)
        {
            BodyPart additionalChanges = BodyPart.None;
            // A default BodyDescription has null weight keepers, so a comparison against an empty
            // old description returns here with every bit set, which forces a full rebuild.
            if (oldDescription.HeadMorphWeights == null || oldDescription.BodyMorphWeights == null)
                return (BodyPart) (~0);
            if (description.Type != oldDescription.Type 
                || !description.BodyMorphWeights.WeightsEqual(oldDescription.BodyMorphWeights.Weights))
            {
                additionalChanges |= BodyPart.Body;
                additionalChanges |= BodyPart.TopGarment;
                additionalChanges |= BodyPart.Gloves;
                additionalChanges |= BodyPart.BottomGarment;
            }

            if (!description.HeadMorphWeights.WeightsEqual(oldDescription.HeadMorphWeights.Weights)
                || description.Headgear != oldDescription.Headgear
                || description.Beard != oldDescription.Beard
                || description.BeardMaterialIndex != oldDescription.BeardMaterialIndex
                || description.FaceMarks != oldDescription.FaceMarks
                || description.FaceScar != oldDescription.FaceScar
                || description.Eyebrow != oldDescription.Eyebrow
                || description.EyebrowMaterialIndex != oldDescription.EyebrowMaterialIndex
                || description.Eyelashes != oldDescription.Eyelashes
                || description.EyelashesMaterialIndex != oldDescription.EyelashesMaterialIndex
                || description.EyeMaterial != oldDescription.EyeMaterial
                || description.TopHairMaterialIndex != oldDescription.TopHairMaterialIndex
                || description.TopHairAccessoriesMaterialIndex != oldDescription.TopHairAccessoriesMaterialIndex)
            {
                // Head is marked once no matter how many head fields differ, because the result is
                // a set of flags.
                additionalChanges |= BodyPart.Head;
            }

            // Strings compare by value with !=, so equal names held in different string instances
            // count as unchanged.
            if (description.TopGarment != oldDescription.TopGarment
                || description.TopGarmentVariant != oldDescription.TopGarmentVariant)
            {
                additionalChanges |= BodyPart.TopGarment;
                additionalChanges |= BodyPart.Body;
            }

            if (description.BottomGarment != oldDescription.BottomGarment
                || description.BottomGarmentVariant != oldDescription.BottomGarmentVariant)
            {
                additionalChanges |= BodyPart.BottomGarment;
                additionalChanges |= BodyPart.Body;
            }

            if (description.Gloves != oldDescription.Gloves
                || description.GlovesVariant != oldDescription.GlovesVariant)
            {
                additionalChanges |= BodyPart.Gloves;
                additionalChanges |= BodyPart.Body;
            }
            
            if (description.Shoes != oldDescription.Shoes
                || description.ShoesVariant != oldDescription.ShoesVariant)
            {
                additionalChanges |= BodyPart.Shoes;
                additionalChanges |= BodyPart.Body;
            }
            
            // Flags accumulate with |=; for example, a body-type change together with new shoes
            // yields Body | TopGarment | Gloves | BottomGarment | Shoes.
            return additionalChanges;
        }
    }
}
