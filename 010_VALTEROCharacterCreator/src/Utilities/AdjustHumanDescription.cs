/*
 * Builds a HumanDescription whose skeleton bones are shifted, rotated and scaled by per-bone
 * offsets that an IRigAdjust returns for each bone name. All other humanoid settings are copied
 * unchanged from a base description. AdjustInPlace uses the same struct as both source and target.
 */
using UnityEngine;
using System;
using VALTERO.Geometry;

namespace VALTERO.CharacterCreator.Utilities
{
	public class AdjustHumanDescription
	{
		private IRigAdjust rigAdjuster;

		public AdjustHumanDescription(IRigAdjust adjuster)
		{
			rigAdjuster = adjuster;
		}

		public void AdjustInPlace(ref HumanDescription baseHuman)
		{
			AdjustFromTo(ref baseHuman, baseHuman);
		}

		public void AdjustFromTo(ref HumanDescription hd, HumanDescription baseHuman)
		{
			hd.armStretch = baseHuman.armStretch;
			hd.feetSpacing = baseHuman.feetSpacing;
			hd.hasTranslationDoF = baseHuman.hasTranslationDoF;
			hd.legStretch = baseHuman.legStretch;
			hd.lowerArmTwist = baseHuman.lowerArmTwist;
			hd.lowerLegTwist = baseHuman.lowerLegTwist;
			hd.upperArmTwist = baseHuman.upperArmTwist;
			hd.upperLegTwist = baseHuman.upperLegTwist;
			// Fresh arrays are allocated before the loop, so the base description's arrays are
			// never modified, even when AdjustInPlace passes the same struct as both arguments.
			hd.skeleton = new SkeletonBone[baseHuman.skeleton.Length];
			Array.Copy(baseHuman.skeleton, hd.skeleton, hd.skeleton.Length);
			hd.human = new HumanBone[baseHuman.human.Length];
			Array.Copy(baseHuman.human, hd.human, hd.human.Length);

			for (int i = 0; i < hd.skeleton.Length; i++)
			{
				SkeletonBone originalBone = hd.skeleton[i];
				// Defaults are neutral: zero offset, identity rotation and unit scale, so values
				// the adjuster leaves untouched keep the bone as it was.
				Vector3 positionOffset = Vector3.zero;
				Vector3 scaleFactors = Vector3.one;
				Quaternion rotationPostMultiply = Quaternion.identity;

				rigAdjuster.GetLocalBoneOffset(originalBone.name, ref positionOffset, ref rotationPostMultiply, ref scaleFactors);
				originalBone.position += positionOffset;
				originalBone.rotation *= rotationPostMultiply;
				// Scale is multiplied per axis, for example (1,2,1) by (0.5,1,1) gives (0.5,2,1).
				originalBone.scale = new Vector3(originalBone.scale.x * scaleFactors.x, originalBone.scale.y * scaleFactors.y, originalBone.scale.z * scaleFactors.z);

				hd.skeleton[i] = originalBone;
			}
		}
	}
}
