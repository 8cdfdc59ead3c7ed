using UnityEngine;

namespace VALTERO.Geometry
{
	/// <summary>
	/// Several rig adjustments as one. Each is asked with neutral values (no offset, no rotation,
	/// unit scale), so one that does not touch a bone adds nothing, and the answers are combined
	/// onto the given values the way an offset is applied: positions added, rotations
	/// post-multiplied in order, scales multiplied per axis.
	/// </summary>
	public class AccumulatedRigAdjust : IRigAdjust
	{
		private IRigAdjust[] adjusts;

		public AccumulatedRigAdjust(IRigAdjust[] adjusts)
		{
			this.adjusts = adjusts;
		}

		public void GetLocalBoneOffset(string boneName, ref Vector3 position, ref Quaternion rotation, ref Vector3 scale)
		{
			for (int i = 0; i < adjusts.Length; i++)
			{
				Vector3 p = Vector3.zero;
				Quaternion r = Quaternion.identity;
				Vector3 s = Vector3.one;
				adjusts[i].GetLocalBoneOffset(boneName, ref p, ref r, ref s);
				position += p;
				rotation *= r;
				scale = Vector3.Scale(scale, s);
			}
		}
	}
}
