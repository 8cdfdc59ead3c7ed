using UnityEngine;
using VALTERO.Geometry;
using VALTERO.CharacterCreator.Utilities;
using System.Collections;
using System.Collections.Generic;

/*
 * Interfaces named I[Something]
 * can be freely extended beyond these
 * specific definitions by adding fields, but
 * must not depend on these fields.
 */

namespace VALTERO.CharacterCreator
{
	/// <summary>
	/// Bit flags that combine with |, e.g. Body | Head = 3. The values do not line up with
	/// GarmentType: Top is 0, while TopGarment is 4.
	/// </summary>
	[System.Flags]
	public enum BodyPart
	{
		None = 0,
		Body = 1 << 0,
		Head = 1 << 1,
		TopGarment = 1 << 2,
		BottomGarment = 1 << 3,
		Shoes = 1 << 4,
		Gloves = 1 << 5,
	}

	public enum GarmentType
	{
		Top,
		Bottom,
		Shoes,
		Gloves,
	}

	public enum HeadgearType
	{
		TopHair,
		Beard,
		Eyelashes,
		Eyebrows,
	}

	/// <summary>
	/// Reference mesh of a character part.
	/// </summary>
	public interface IReferenceMesh
	{
		/// <summary>
		/// A bone map matching the mesh's vertex bone weights with human bone names.
		/// </summary>
		BoneMap.BoneMapData BoneMap { get; }

		/// <summary>
		/// The surface to be used for the part
		/// </summary>
		Material[] Materials { get; }

		/// <summary>
		/// A mesh that ONLY contains the bone weights and the vertices to be used for facial expressions.
		/// </summary>
		IMesh ExpressionBlendShapeMesh { get; }
	}

	/// <summary>
	/// Lookups compare IdName with ==, so the match is case-sensitive. Lookups that use Single()
	/// throw unless the name is unique per type and body.
	/// </summary>
	public interface IReferencableById
	{
		string IdName { get; }
	}

	public interface IBodyScar : IReferencableById
	{
		IResourceReference<Texture2D> Diffuse { get; }
		IResourceReference<Texture2D> Normal { get; }
		IResourceReference<Texture2D> Glossiness { get; }
	}

	public interface IBodyFacialMark : IReferencableById
	{
		IResourceReference<Texture2D> Diffuse { get; }
		IResourceReference<Texture2D> Normal { get; }
	}

	public interface IBodyMakeupPresets
	{
		Color[] EyeshadowColors { get; }
		Color[] EyelinerColors { get; }
		Color[] CheeksColors { get; }
		Color[] LipsColors { get; }
	}

	public interface IBody
	{
		GameObject Rig { get; }
		IReferenceMesh BodyMesh { get; }
		IReferenceMesh EyeMesh { get; }
		IReferenceMesh HeadMesh { get; }

		BodyDescription.BodyType Type { get; }
		HumanAvatarDescription BaseAvatarDescription { get; }

		float DefaultBodyHeight { get; }
		float GlobalHeadBlendShapeWeightFactor { get; }

		IResourceReference<IMesh>[] BodyMorphMeshes { get; }
		IResourceReference<IMesh>[] HeadMorphMeshes { get; }
		IResourceReference<Texture2D>[] HeadSkinColors { get; }
		/// <summary>
		/// The identifiers of these references are listed as the skin colour choices.
		/// </summary>
		IResourceReference<Texture2D>[] BodySkinColors { get; }
		IBodyScar[] Scars { get; }
		IBodyFacialMark[] FacialMarks { get; }
		/// <summary>
		/// Makeup colour lists are read only from the Female body's presets.
		/// </summary>
		IBodyMakeupPresets Makeup { get; }
		BlendShapeMappedAnchor LeftEyeAnchor { get; }
		BlendShapeMappedAnchor RightEyeAnchor { get; }
	}

	public interface IGarment : IReferencableById
	{
		GarmentType Type { get; }
		IReferenceMesh Mesh { get; }
		IResourceReference<Texture2D> BodyOcclusionMask { get; }
		IResourceReference<BakedMeshMask> BakedBodyOcclusionMask { get; }
		/// <summary>
		/// Garment lists filter on this value, so a garment is offered only for the one body type
		/// it names.
		/// </summary>
		BodyDescription.BodyType MatchesBody { get; }
		IResourceReference<IShapeOffsetProvider> MorphMesh { get; }
		MaterialVariant[] Variants { get; }

		int FindVariant(string idName);
	}

	public interface IHeadgear : IReferencableById
	{
		HeadgearType Type { get; }
		SkinnedMeshRenderer Mesh { get; }
		BodyDescription.BodyType MatchesBody { get; }
		bool RequiresEmotionBlendshapes { get; }
		IResourceReference<IShapeOffsetProvider> MorphMesh { get; }
		/// <summary>
		/// Beard and hair colour lists use the names of the first match's materials; eyebrow lists
		/// use their indices.
		/// </summary>
		Material[] Materials { get; }
		/// <summary>
		/// The names of these materials are listed as headgear variants.
		/// </summary>
		Material[] AccessoriesMaterials { get; }
		Material[] AdditionalMaterials { get; }
		Texture2D FaceOverlayDiffuse { get; }
		Texture2D FaceOverlayNormal { get; }
		bool UseAssetBundle { get; }
	}

	public interface ICharacterPartDatabase
	{
		IBody FindBody(BodyDescription.BodyType @for);
		IGarment FindGarment(GarmentType type, string idName, BodyDescription @for);
		IHeadgear FindHeadgear(HeadgearType type, string idName, BodyDescription @for);

		ICollection<IGarment> Garments { get; }
		ICollection<IHeadgear> Headgears { get; }
		ICollection<IBody> Bodies { get; }
		Material[] EyeMaterials { get; }
		RuntimeAnimatorController AnimatorController { get; }
		IMeshDatabase MeshDatabase { get; }
	}
}
