/*
 * Packs a per-vertex mask into 64-bit words and reads it back. Compress asks any IMeshMaskSampler
 * about each vertex once, and the array it returns can back a new instance of this sampler.
 */
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MeshMaskSamplerBitmask : IMeshMaskSampler
	{
		private long[] maskFlags;

		public MeshMaskSamplerBitmask(long[] maskFlags)
		{
			this.maskFlags = maskFlags;
		}

		public bool IsMasked(int vertexIndex)
		{
			int word = vertexIndex / 64;
			int bit = vertexIndex % 64;
			// Vertex 70 reads word 1, bit 6.
			return (maskFlags[word] & (1L << bit)) != 0L;
		}

		public static long[] Compress(int vertexCount, IMeshMaskSampler sampler)
		{
			long[] array = new long[(vertexCount >> 6) + 1];
			for (int i = 0; i < vertexCount; i++)
			{
				int word = i / 64;
				int bit = i % 64;
				if (sampler.IsMasked(i))
				{
					array[word] |= 1L << bit;
				}
			}
			return array;
		}
	}
}
