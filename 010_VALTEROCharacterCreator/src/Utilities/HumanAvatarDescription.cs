/*
 * A serializable asset copy of Unity's humanoid avatar settings: bone mappings with limits,
 * skeleton poses and the global stretch and twist values. ToUnityHumanDescription turns it into a
 * HumanDescription by copying the scalar fields and converting each bone entry through a static
 * converter.
 */
using UnityEngine;
using System;

namespace VALTERO.CharacterCreator.Utilities
{
	public class HumanAvatarDescription : ScriptableObject
	{
		[Serializable]
		public struct HumanBoneDescription
		{
			[Serializable]
			public struct HumanLimitDescription
			{
				public float axisLength;
				public Vector3 center;
				public Vector3 max;
				public Vector3 min;
				public bool modified;
			}

			public HumanLimitDescription limit;
			public string boneName;
			public string humanName;
		}

		[Serializable]
		public struct SkeletonBoneDescription
		{
			public string name;
			public Vector3 position;
			public Quaternion rotation;
			public Vector3 scale;
		}

		public HumanBoneDescription[] human;
		public SkeletonBoneDescription[] skeleton;

		public float armStretch;
		public float feetSpacing;
		public bool hasTranslationDoF;
		public float legStretch;
		public float lowerArmTwist;
		public float lowerLegTwist;
		public float upperArmTwist;
		public float upperLegTwist;

		/// <summary>
		/// The stored flag is inverted into useDefaultValues: when modified is false, Unity ignores
		/// the stored center, min, max and axisLength and uses its defaults.
		/// </summary>
		private static Converter<HumanBoneDescription, HumanBone> humanBoneConverter = (x) => {
			return new HumanBone() {
				boneName = x.boneName,
				humanName = x.humanName,
				limit = new HumanLimit() {
					axisLength = x.limit.axisLength,
					center = x.limit.center,
					max = x.limit.max,
					min = x.limit.min,
					useDefaultValues = !x.limit.modified
				}
			};
		};

		private static Converter<SkeletonBoneDescription, SkeletonBone> skeletonBoneConverter = (x) => {
			return new SkeletonBone()
			{
				name = x.name,
				position = x.position,
				rotation = x.rotation,
				scale = x.scale
			};
		};

		/// <summary>
		/// Each call allocates new human and skeleton arrays. Array.ConvertAll throws
		/// ArgumentNullException if either array is null.
		/// </summary>
		public HumanDescription ToUnityHumanDescription()
		{
			return new HumanDescription()
			{

				armStretch = this.armStretch,
				feetSpacing = this.feetSpacing,
				hasTranslationDoF = this.hasTranslationDoF,
				legStretch = this.legStretch,
				lowerArmTwist = this.lowerArmTwist,
				lowerLegTwist = this.lowerLegTwist,
				upperArmTwist = this.upperArmTwist,
				upperLegTwist = this.upperLegTwist,
				human = Array.ConvertAll(this.human, humanBoneConverter),
				skeleton = Array.ConvertAll(this.skeleton, skeletonBoneConverter)
			};
		}
	}

}
