/*
 * Serializable character part data and views over it. FlatCharacterPartDatabase holds bodies,
 * garments and headgear as Unity-serialized fields. Its explicit interface members build new
 * wrapper objects on every read, attaching the Unity asset as Content or, for morph meshes, only a
 * name. BodyTypeFilteredCharacterPartDatabase wraps any ICharacterPartDatabase and narrows
 * garments, headgear and lookups to one body type, which SetBodyType can change. It also filters
 * and caches hairstyle name lists per body type. IdentifiedResource is the name-only reference
 * used for morph meshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALTERO.Geometry;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;
using System.Linq;


namespace VALTERO.CharacterCreator
{
	/// <summary>
	/// Being a struct, copies of this database hold the same List instances, so a change to
	/// Garments through one copy shows through every other copy.
	/// </summary>
	[Serializable]
    public struct FlatCharacterPartDatabase : ICharacterPartDatabase
    {
#region Serializable classes/structs

        /// <summary>
        /// Per-body-type data; each IBody member converts these fields on every access, so repeated
        /// reads return new wrapper arrays rather than cached ones.
        /// </summary>
        [Serializable]
        public struct Body : IBody
        {
            #region IBody implementation

            BodyDescription.BodyType IBody.Type =>
                Type;
            GameObject IBody.Rig =>
                Rig;
            /// <summary>
            /// Each read creates a new wrapper around the same renderer, so reading BoneMap on it
            /// computes the bone map again.
            /// </summary>
            IReferenceMesh IBody.BodyMesh =>
                new SkinnedMeshReferenceMeshWrapper { Renderer = BodyMesh };
            IReferenceMesh IBody.EyeMesh =>
                new SkinnedMeshReferenceMeshWrapper { Renderer = EyeMesh };
            IReferenceMesh IBody.HeadMesh =>
                new SkinnedMeshReferenceMeshWrapper { Renderer = HeadMesh };
            Utilities.HumanAvatarDescription IBody.BaseAvatarDescription =>
                BaseAvatarDescription;
            float IBody.DefaultBodyHeight =>
                DefaultBodyHeight;
            float IBody.GlobalHeadBlendShapeWeightFactor =>
                GlobalHeadBlendShapeWeightFactor;
            /// <summary>
            /// Each mesh becomes a resource named after the mesh, with the mesh as Content;
            /// Array.ConvertAll throws ArgumentNullException if the serialized array is null.
            /// </summary>
            IResourceReference<IMesh>[] IBody.BodyMorphMeshes =>
                Array.ConvertAll(
                    BodyMorphMeshes,
                    m => new WrappedResource<IMesh>(m.name) { Content = new Unity3dMesh(m) });
            IResourceReference<IMesh>[] IBody.HeadMorphMeshes =>
                Array.ConvertAll(
                    HeadMorphMeshes,
                    m => new WrappedResource<IMesh>(m.name) { Content = new Unity3dMesh(m) });
            IResourceReference<Texture2D>[] IBody.HeadSkinColors =>
                Array.ConvertAll(
                    HeadSkinColors,
                    x => new WrappedResource<Texture2D>(x.name) { Content = x });
            IResourceReference<Texture2D>[] IBody.BodySkinColors =>
                Array.ConvertAll(
                    BodySkinColors,
                    x => new WrappedResource<Texture2D>(x.name) { Content = x });
            /// <summary>
            /// Casting boxes each Scar, so the returned array holds copies and does not alias the
            /// serialized array.
            /// </summary>
            IBodyScar[] IBody.Scars =>
                Array.ConvertAll(Scars, x => (IBodyScar) x);
            IBodyFacialMark[] IBody.FacialMarks =>
                Array.ConvertAll(FacialMarks, x => (IBodyFacialMark) x);
            IBodyMakeupPresets IBody.Makeup =>
                (IBodyMakeupPresets) Makeup;
            BlendShapeMappedAnchor IBody.LeftEyeAnchor =>
                LeftEyeAnchor;
            BlendShapeMappedAnchor IBody.RightEyeAnchor =>
                RightEyeAnchor;


            #endregion


            #region Serializable data

            public BodyDescription.BodyType Type;

            public GameObject Rig;

            //renderers
            public SkinnedMeshRenderer BodyMesh;
            public SkinnedMeshRenderer EyeMesh;
            public SkinnedMeshRenderer HeadMesh;

            public Utilities.HumanAvatarDescription BaseAvatarDescription;

            public float DefaultBodyHeight;

            //chunks
            public float GlobalHeadBlendShapeWeightFactor;
            public Mesh[] BodyMorphMeshes;
            public Mesh[] HeadMorphMeshes;
            public Texture2D[] HeadSkinColors;
            public Texture2D[] BodySkinColors;
            public Scar[] Scars;
            public FacialMark[] FacialMarks;
            public MakeupPresets Makeup;

            public BlendShapeMappedAnchor LeftEyeAnchor;
            public BlendShapeMappedAnchor RightEyeAnchor;


            [Serializable]
            public struct Scar : IBodyScar, IReferencableById
            {
                public string IdName;
                public Texture2D Diffuse;
                public Texture2D Normal;
                public Texture2D Glossiness;


                #region IBodyScar implementation

                string IReferencableById.IdName =>
                    IdName;
                /// <summary>
                /// Unity's object-to-bool test is false for an unassigned or destroyed texture, so
                /// a missing map yields null instead of a wrapper.
                /// </summary>
                IResourceReference<Texture2D> IBodyScar.Diffuse =>
                    Diffuse ? new WrappedResource<Texture2D>(Diffuse.name) { Content = Diffuse } : null;
                IResourceReference<Texture2D> IBodyScar.Normal =>
                    Normal ? new WrappedResource<Texture2D>(Normal.name) { Content = Normal } : null;
                IResourceReference<Texture2D> IBodyScar.Glossiness =>
                    Glossiness ? new WrappedResource<Texture2D>(Glossiness.name) { Content = Glossiness } : null;
                #endregion
            }



            /// <summary>
            /// Uses the same null handling as Scar, with only diffuse and normal maps.
            /// </summary>
            [Serializable]
            public struct FacialMark : IBodyFacialMark, IReferencableById
            {

                public string IdName;
                public Texture2D Diffuse;
                public Texture2D Normal;


                #region IBodyFacialMark implementation

                string IReferencableById.IdName =>
                    IdName;
                IResourceReference<Texture2D> IBodyFacialMark.Diffuse =>
                    Diffuse ? new WrappedResource<Texture2D>(Diffuse.name) { Content = Diffuse } : null;
                IResourceReference<Texture2D> IBodyFacialMark.Normal =>
                    Normal ? new WrappedResource<Texture2D>(Normal.name) { Content = Normal } : null;
                #endregion
            }



            [Serializable]
            public struct MakeupPresets : IBodyMakeupPresets
            {
                public Color[] EyeshadowColors;
                public Color[] EyelinerColors;
                public Color[] CheeksColors;
                public Color[] LipsColors;


                #region IBodyMakeupPresets implementation

                Color[] IBodyMakeupPresets.EyeshadowColors =>
                    EyeshadowColors;
                Color[] IBodyMakeupPresets.EyelinerColors =>
                    EyelinerColors;
                Color[] IBodyMakeupPresets.CheeksColors =>
                    CheeksColors;
                Color[] IBodyMakeupPresets.LipsColors =>
                    LipsColors;
                #endregion
            }
            #endregion
        }



        /// <summary>
        /// A class, unlike Body, so List.Find on Garments returns null when nothing matches.
        /// </summary>
        [Serializable]
        public class Garment : IGarment, IReferencableById
        {

			public String IdName;
			public GarmentType Type;

			public SkinnedMeshRenderer Mesh;

			public Texture2D BodyOcclusionMask;
			public BakedMeshMask BakedBodyOcclusionMask;



			public BodyDescription.BodyType MatchesBody;

			public String MorphMeshName;

			public MaterialVariant[] Variants;


            #region IGarment implementation

            string IReferencableById.IdName =>
                IdName;
            GarmentType IGarment.Type =>
                Type;
            IReferenceMesh IGarment.Mesh =>
                new SkinnedMeshReferenceMeshWrapper { Renderer = Mesh };
            IResourceReference<Texture2D> IGarment.BodyOcclusionMask =>
                BodyOcclusionMask ? new WrappedResource<Texture2D>(BodyOcclusionMask.name) { Content = BodyOcclusionMask } : null;
            /// <summary>
            /// Always returns a wrapper, even when the field is unset, with an empty identifier
            /// instead of the asset name, unlike BodyOcclusionMask above.
            /// </summary>
            IResourceReference<BakedMeshMask> IGarment.BakedBodyOcclusionMask =>
                new WrappedResource<BakedMeshMask>(String.Empty) {Content = BakedBodyOcclusionMask};
            BodyDescription.BodyType IGarment.MatchesBody =>
                MatchesBody;
            /// <summary>
            /// Carries only MorphMeshName and attaches no content, unlike the WrappedResource
            /// members, so a reader gets just the name.
            /// </summary>
            IResourceReference<IShapeOffsetProvider> IGarment.MorphMesh =>
                new IdentifiedResource<IShapeOffsetProvider>(MorphMeshName);
            MaterialVariant[] IGarment.Variants =>
                Variants;
            /// <summary>
            /// Returns the index of the first variant whose IdName matches, or -1 if none does. For
            /// example, with [red, blue, blue], "blue" gives 1 and "green" gives -1. A null
            /// Variants array makes Array.FindIndex throw.
            /// </summary>
            public int FindVariant(string idName)
            {
                return Array.FindIndex(Variants, x => x.IdName == idName);
            }
            #endregion
        }



        /// <summary>
        /// Exposes its renderer and material arrays directly, without the wrapper objects Garment
        /// builds.
        /// </summary>
        [Serializable]
        public class Headgear : IHeadgear, IReferencableById
        {
			public String IdName;
			public HeadgearType Type;

			public SkinnedMeshRenderer Mesh;



			public BodyDescription.BodyType MatchesBody;

			public bool RequiresEmotionBlendshapes;


			public String MorphMeshName;

			public Material[] Materials;
			public Material[] AccessoriesMaterials;
			public Material[] AdditionalMaterials;

			public Texture2D FaceOverlayDiffuse;
			public Texture2D FaceOverlayNormal;


            public bool UseAssetBundle;

            #region IHeadgear implementation

            HeadgearType IHeadgear.Type =>
                Type;
            SkinnedMeshRenderer IHeadgear.Mesh =>
                Mesh;
            BodyDescription.BodyType IHeadgear.MatchesBody =>
                MatchesBody;
            bool IHeadgear.RequiresEmotionBlendshapes =>
                RequiresEmotionBlendshapes;
            IResourceReference<IShapeOffsetProvider> IHeadgear.MorphMesh =>
                new IdentifiedResource<IShapeOffsetProvider>(MorphMeshName);
            Material[] IHeadgear.Materials =>
                Materials;
            Material[] IHeadgear.AccessoriesMaterials =>
                AccessoriesMaterials;
            Material[] IHeadgear.AdditionalMaterials =>
                AdditionalMaterials;
            Texture2D IHeadgear.FaceOverlayDiffuse =>
                FaceOverlayDiffuse;
            Texture2D IHeadgear.FaceOverlayNormal =>
                FaceOverlayNormal;
            bool IHeadgear.UseAssetBundle =>
                UseAssetBundle;
            string IReferencableById.IdName =>
                IdName;

            #endregion
        }



        [Serializable]
        public struct GarmentId
        {
            public string GarmentName;
            public BodyDescription.BodyType BodyType;
        }



        #endregion


        #region Serializable data

        public List<Garment> Garments;

        public List<Headgear> Headgears;

        public List<Body> Bodies;

        public RuntimeAnimatorController AnimatorController;

        public Material[] EyeMaterials;

        #endregion


        #region ICharacterPartDatabase implementation

        Material[] ICharacterPartDatabase.EyeMaterials =>
            EyeMaterials;
        RuntimeAnimatorController ICharacterPartDatabase.AnimatorController =>
            AnimatorController;
        /// <summary>
        /// Passes the Garments list to ReadOnlyCastCollection to present it as IGarment items,
        /// whereas Bodies below builds a new list.
        /// </summary>
        ICollection<IGarment> ICharacterPartDatabase.Garments =>
            new ReadOnlyCastCollection<IGarment, Garment>(Garments);
        ICollection<IHeadgear> ICharacterPartDatabase.Headgears =>
            new ReadOnlyCastCollection<IHeadgear, Headgear>(Headgears);
        /// <summary>
        /// ConvertAll builds a new List of boxed Body copies on each access.
        /// </summary>
        ICollection<IBody> ICharacterPartDatabase.Bodies =>
            Bodies.ConvertAll(x => (IBody) x);
        public IMeshDatabase MeshDatabase => throw new NotImplementedException();

        /// <summary>
        /// List.Find yields default(Body) when no body has that type. Boxing it gives a non-null
        /// IBody with unset fields, so a miss cannot be detected by a null check.
        /// </summary>
        public IBody FindBody(BodyDescription.BodyType @for)
        {
            return (IBody) Bodies.Find(x => x.Type == @for);
        }

        public IGarment FindGarment(GarmentType type, string idName, BodyDescription @for)
        {
            return Garments.Find(x => x.MatchesBody == @for.Type && x.Type == type && x.IdName == idName);
        }

        /// <summary>
        /// Uses the same matching rule and first-match order as FindGarment, applied to Headgears.
        /// </summary>
        public IHeadgear FindHeadgear(HeadgearType type, string idName, BodyDescription @for)
        {
            return Headgears.Find(x => x.MatchesBody == @for.Type && x.Type == type && x.IdName == idName);
        }


        #endregion


    }


	/// <summary>
	/// Narrows another database to one body type. The type is held in a mutable field, so one
	/// instance can be switched with SetBodyType. Lists are recomputed on every read and so follow
	/// the current type.
	/// </summary>
	public class BodyTypeFilteredCharacterPartDatabase : ICharacterPartDatabase
	{
		private BodyDescription.BodyType bodyType;
		private ICharacterPartDatabase dataBase;

		public BodyTypeFilteredCharacterPartDatabase(ICharacterPartDatabase dataBase, BodyDescription.BodyType type)
		{
			this.bodyType = type;
			this.dataBase = dataBase;
		}


		public BodyDescription.BodyType GetBodyType()
		{
			return bodyType;
		}

		/// <summary>
		/// Leaves the cached hairstyle lists in place; they are split only into Female and
		/// everything else, so switching back reuses the earlier result.
		/// </summary>
		public void SetBodyType(BodyDescription.BodyType type)
		{
			bodyType = type;
		}

        #region ICharacterPartDatabase implementation

        public Material[] EyeMaterials => dataBase.EyeMaterials;
        public RuntimeAnimatorController AnimatorController => dataBase.AnimatorController;
        /// <summary>
        /// Builds a new list from the wrapped database on every access, so adding to or removing
        /// from it does not change the wrapped database.
        /// </summary>
        public ICollection<IGarment> Garments => dataBase.Garments.Where(x => x.MatchesBody == bodyType).ToList();
        public ICollection<IHeadgear> Headgears => dataBase.Headgears.Where(x => x.MatchesBody == bodyType).ToList();
        /// <summary>
        /// Bodies are not filtered by type; FindBody() picks the one for the current type.
        /// </summary>
        public ICollection<IBody> Bodies => dataBase.Bodies;
        public IMeshDatabase MeshDatabase => throw new NotImplementedException();

        public IBody FindBody()
        {
            // Enumerable.Single throws InvalidOperationException unless exactly one body has the
            // current type.
            return Bodies.Single(x => x.Type == bodyType);
        }

        public IBody FindBody(BodyDescription.BodyType @for)
        {
            return default(FlatCharacterPartDatabase.Body);
        }

        public IGarment FindGarment(GarmentType type, string idName)
        {
            // Single throws when no garment or more than one garment matches, unlike
            // FlatCharacterPartDatabase.FindGarment, which returns null or the first match.
            return Garments.Single(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName);
        }

        public IGarment FindGarment(GarmentType type, string idName, BodyDescription @for)
        {
            return null;
        }

        public IHeadgear FindHeadgear(HeadgearType type, string idName)
        {
            // Follows the same exactly-one rule as FindGarment, over the filtered headgear.
            return Headgears.Single(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName);
        }

        public IHeadgear FindHeadgear(HeadgearType type, string idName, BodyDescription @for)
        {
            return null;
        }


        #endregion



        /// <summary>
        /// selects hairstyles which are append to female or male character
        /// </summary>
        /// <param name="hairStyles"></param>
        /// <returns></returns>
        private List<string> FilterHairstyles(List<string> hairStyles)
		{
			// Keeps, in input order, each name that has a TopHair headgear for the current body
			// type, plus "none". For example, for Female with [none, bob, braid] where only bob is
			// a female TopHair, the result is [none, bob].
			List<string> result = new List<string>();

			foreach (var hairStyle in hairStyles)
			{
				// Headgears rebuilds its filtered list from the wrapped database for each name
				// checked.
				if (Headgears.Count(x => x.Type == HeadgearType.TopHair && x.IdName == hairStyle && x.MatchesBody == bodyType) > 0 ||
				    hairStyle == "none")
				{
					result.Add(hairStyle);
				}
			}
			// Caches the result per body type; any body type other than Female is stored as male.
			if (bodyType == BodyDescription.BodyType.Female)
			{
				FemaleHairstyles = result;
			}
			else
			{
				MaleHairstyles = result;
			}
			return result;
		}


		/// <summary>
		/// Returns the cached list for Female, or for all other types, when one exists, and then
		/// ignores hairStyles. Only the first call per group filters the given names, and callers
		/// share the cached instance.
		/// </summary>
		public List<string> GetFilteredHairstyle (List<string> hairStyles)
		{

			if (bodyType == BodyDescription.BodyType.Female)
			{
				if (FemaleHairstyles != null)
					return FemaleHairstyles;

				return FilterHairstyles(hairStyles);
			}
			else
			{
				if (MaleHairstyles != null)
					return MaleHairstyles;

				return FilterHairstyles(hairStyles);
			}
		}

		/// <summary>
		/// Null until FilterHairstyles first runs for that group, and never reset afterwards.
		/// </summary>
		private List<string> MaleHairstyles;
		private List<string> FemaleHairstyles;

	}

    /// <summary>
    /// A reference that holds only an identifier and no loaded content; used for garment and
    /// headgear morph meshes.
    /// </summary>
    internal class IdentifiedResource<T> : IResourceReference<T>
    {
        #region IResourceReference<T>

        public IdentifiedResource(string identifier)
        {
            Identifier = identifier;
        }


        public string Identifier { get; private set; }

        #endregion
    }
}
