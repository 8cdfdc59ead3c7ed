/*
 * Garments and Headgears re-filter the wrapped database on every read and return a new list, using
 * the current bodyType, which SetBodyType can change at any time. Most lookups and ID lists build
 * on those filtered lists or on FindBody, so they follow the same body type. Body and single-part
 * lookups use Single, so zero or duplicate matches throw InvalidOperationException. The ID lists
 * return plain strings (identifiers, material names, color text or indices) for use as selectable
 * options.
 */
using UnityEngine;
using UnityEngine.Animations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALTERO.Geometry;

namespace VALTERO.CharacterCreator
{

	/// <summary>
	/// Wraps a character parts database, restricting garments and headgear to one body type and
	/// listing the available variants, colors and marks by their identifiers.
	/// </summary>
	public class VariantGetterCharacterPartDatabase : ICharacterPartDatabase
	{
		ICharacterPartDatabase dataBase;
		/// <summary>
		/// Read on every access by the filters below, not captured when a list is built.
		/// </summary>
		BodyDescription.BodyType bodyType;

		public VariantGetterCharacterPartDatabase(ICharacterPartDatabase dataBase, BodyDescription.BodyType bodyType)
		{
			this.dataBase = dataBase;
			this.bodyType = bodyType;
		}

		public void SetBodyType(BodyDescription.BodyType bodyType)
		{
			this.bodyType = bodyType;
		}

		public Material[] EyeMaterials
		{
			get
			{
				return dataBase.EyeMaterials;
			}
		}

		public RuntimeAnimatorController AnimatorController
		{
			get
			{
				return dataBase.AnimatorController;
			}
		}

		public ICollection<IGarment> Garments
		{
			get
			{
				// Returns a snapshot, so a list kept by a caller does not change after
				// SetBodyType.
				return
					dataBase.Garments
						.Where(x => x.MatchesBody == this.bodyType)
						.ToList();
			}
		}

		public ICollection<IHeadgear> Headgears
		{
			get
			{
				return
					dataBase.Headgears
						.Where(x => x.MatchesBody == this.bodyType)
						.ToList();
			}
		}

		public ICollection<IBody> Bodies
		{
			get
			{
				// Not filtered: all body types are returned.
				return dataBase.Bodies;
			}
		}

		public IMeshDatabase MeshDatabase
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public IBody FindBody()
		{
			// Throws if the wrapped database holds no body, or more than one body, of the current
			// type.
			return Bodies.Where(x => x.Type == bodyType).Single();
		}

		public IBody FindBody(BodyDescription.BodyType @for)
		{
			return Bodies.Where(x => x.Type == @for).Single();
		}

		public IGarment FindGarment(GarmentType type, string idName)
		{
			// Throws if no garment matches, or if two garments of this type share the idName.
			return Garments.Where(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName).Single();
		}

		public IGarment FindGarment(GarmentType type, string idName, BodyDescription @for)
		{
			return null;
		}

		public IHeadgear FindHeadgear(HeadgearType type, string idName)
		{
			return Headgears.Where(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName).Single();
		}

		public IHeadgear FindHeadgear(HeadgearType type, string idName, BodyDescription @for)
		{
			return null;
		}

		public List<string> GetGarmentVariants(GarmentType type, string idName)
		{
			// Returns null when nothing matches, but an empty list when a match has no variants.
			// Only the first match's variants are listed.
			List<IGarment> garments = Garments.Where(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName).ToList();
			if (garments.Count == 0)
				return null;

			MaterialVariant[] variants = garments[0].Variants;
			List<string> list = new List<string>();

			foreach (MaterialVariant variant in variants)
			{
				list.Add(variant.IdName);
			}

			return list;
		}

		public List<string> GetHeadgearVariants(HeadgearType type, string idName)
		{
			List<IHeadgear> headgear = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == type && x.IdName == idName).ToList();
			if (headgear.Count == 0)
				return null;

			// Headgear variants are the names of its accessory materials, not of its main
			// Materials.
			Material[] mats = headgear[0].AccessoriesMaterials;
			List<string> list = new List<string>();

			foreach (Material mat in mats)
			{
				list.Add(mat.name);
			}

			return list;
		}

		public List<string> GetEyeVariants()
		{
			List<string> list = new List<string>();
			foreach (Material mat in dataBase.EyeMaterials)
			{
				list.Add(mat.name);
			}

			return list;
		}

		public List<string> GetSkincolorIndices()
		{
			List<string> list = new List<string>();
			// Uses body skin colors of the current body type. Head skin colors are not included.
			IResourceReference<Texture2D>[] colors = FindBody().BodySkinColors;
			foreach (IResourceReference<Texture2D> col in colors)
			{
				list.Add(col.Identifier);
			}

			return list;
		}

		public List<string> GetEyeShadowColorIDs()
		{
			// Reads the Female body's makeup whatever bodyType is set. The IDs are Unity's
			// Color.ToString text of each channel, not names.
			Color[] colors = FindBody(BodyDescription.BodyType.Female).Makeup.EyeshadowColors;
			List<string> names = new List<string>();
			for (int i = 0; i < colors.Length; i++)
			{
				names.Add(colors[i].ToString());
			}
			return names;
		}
		public List<string> GetEyeLinerColorIDs()
		{
			Color[] colors = FindBody(BodyDescription.BodyType.Female).Makeup.EyelinerColors;
			List<string> names = new List<string>();
			for (int i = 0; i < colors.Length; i++)
			{
				names.Add(colors[i].ToString());
			}
			return names;
		}
		public List<string> GetRougeColorIDs()
		{
			Color[] colors = FindBody(BodyDescription.BodyType.Female).Makeup.CheeksColors;
			List<string> names = new List<string>();
			for (int i = 0; i < colors.Length; i++)
			{
				names.Add(colors[i].ToString());
			}
			return names;
		}
		public List<string> GetLipstickColorIDs()
		{
			Color[] colors = FindBody(BodyDescription.BodyType.Female).Makeup.LipsColors;
			List<string> names = new List<string>();
			for (int i = 0; i < colors.Length; i++)
			{
				names.Add(colors[i].ToString());
			}
			return names;
		}


		public List<string> GetBeardColors()
		{
			List<IHeadgear> headgears = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == HeadgearType.Beard).ToList();
			List<string> names = new List<string>();
			if (headgears.Count > 0)
			{
				// Colors come only from the first matching beard's materials.
				foreach (Material mat in headgears[0].Materials)
				{
					names.Add(mat.name);
				}
			}

			return names;
		}

		public List<string> GetBeardIDs()
		{
			List<IHeadgear> headgears = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == HeadgearType.Beard).ToList();
			List<string> list = new List<string>();
			if (headgears.Count > 0)
				list.Add("");
			foreach (IHeadgear headgear in headgears)
			{
				list.Add(headgear.IdName);
			}

			return list;
		}

		public List<string> GetHairColorMaterials()
		{
			List<IHeadgear> headgears = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == HeadgearType.TopHair).ToList();
			List<string> names = new List<string>();
			if (headgears.Count > 0)
			{
				foreach (Material mat in headgears[0].Materials)
				{
					names.Add(mat.name);
				}
			}

			return names;
		}

		public List<string> GetScarIDs()
		{
			List<string> list = new List<string>();
			IBodyScar[] scars = FindBody().Scars;
			// Always starts with an empty entry, so two scars give three items and no scars give
			// one.
			list.Add(string.Empty);
			foreach (IBodyScar scar in scars)
			{
				list.Add(scar.IdName);
			}
			return list;
		}

		public List<string> GetBirthmarkIDs()
		{
			List<string> list = new List<string>();
			var facialMarks = FindBody().FacialMarks;
			list.Add(string.Empty);
			foreach (var facialMark in facialMarks)
			{
				list.Add(facialMark.IdName);
			}
			return list;
		}

		/// <summary>
		/// Unlike the beard and scar lists, no leading empty entry is added.
		/// </summary>
		public List<string> GetHeadgearIDs(HeadgearType type)
		{
			List<IHeadgear> headgears = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == type).ToList();
			List<string> list = new List<string>();
			foreach (IHeadgear headgear in headgears)
			{
				list.Add(headgear.IdName);
			}

			return list;
		}

		public List<string> GetEyebrowMaterialIDs()
		{
			List<IHeadgear> headgears = Headgears.Where(x => x.MatchesBody == bodyType && x.Type == HeadgearType.Eyebrows).ToList();
			List<string> list = new List<string>();
			if (headgears.Count > 0)
			{
				// Returns positions rather than names: three materials on the first eyebrow give
				// "0", "1", "2".
				for (int i = 0; i < headgears[0].Materials.Length; i++)
				{
					list.Add(i.ToString());
				}
				return list;
			}
			else
				return list;
		}
	}

}
