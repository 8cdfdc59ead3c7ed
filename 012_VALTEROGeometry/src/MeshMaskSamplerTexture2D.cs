/*
 * Samples a texture at each vertex's UV with bilinear filtering and treats pixels darker than half
 * grayscale as masked.
 */
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MeshMaskSamplerTexture2D : IMeshMaskSampler
	{
		private Texture2D texture;

		private Vector2[] uv;

		public MeshMaskSamplerTexture2D(Vector2[] uv, Texture2D texture)
		{
			this.uv = uv;
			this.texture = texture;
		}

		public bool IsMasked(int vertexIndex)
		{
			return texture.GetPixelBilinear(uv[vertexIndex].x, uv[vertexIndex].y).grayscale < 0.5f;
		}
	}
}
