/*
 * Answers the mask query for each vertex straight from a bool array indexed by vertex number.
 */
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MeshMaskSamplerBoolFlags : IMeshMaskSampler
	{
		private bool[] flags;

		public MeshMaskSamplerBoolFlags(bool[] flags)
		{
			this.flags = flags;
		}

		public bool IsMasked(int vertexIndex)
		{
			return flags[vertexIndex];
		}
	}
}
