/*
 * Packs blend parameters into one 32-bit int and spreads an int across a Color32's bytes, so the
 * data can ride in vertex colours; the subclass fixes the default shader's layout.
 */
using UnityEngine;

namespace VALTERO.SlopeBasedBlending {

	public class SlopeBasedColorBitsPacker {
		public static readonly int FoliageDensityQuantization = 16; 

		private int verticalBitmask;
		private int horizontalBitmask;
		private int verticalShift;
		private int horizontalShift;
		
		public SlopeBasedColorBitsPacker (int verticalBitmask, int horizontalBitmask, int verticalShift, int horizontalShift) {
			this.verticalBitmask = verticalBitmask;
			this.horizontalBitmask = horizontalBitmask;
			this.verticalShift = verticalShift;
			this.horizontalShift = horizontalShift;
		}

		/// <summary>
		/// Byte 0 goes to r and byte 3 to a, so 0x01020304 gives r=4, g=3, b=2, a=1; Unpack
		/// reverses this.
		/// </summary>
		public static Color32 Pack(int n) {
			return new Color32(
			    (byte)(n & 0x000000FF),
			    (byte)((n & 0x0000FF00) >> 8),
			    (byte)((n & 0x00FF0000) >> 16),
			    (byte)((n & 0xFF000000) >> 24)
			);
		}

		public static int Unpack(Color32 c) {
			return (((int)c.r)) | (((int)c.g) << 8) | (((int)c.b) << 16) | (((int)c.a) << 24);
		}

		/// <summary>
		/// Blend takes bits 0-5 and UV scale bits 6-11, each quantised to 0..63, with UV scale
		/// first mapped from 0..MaxUVScaleValue to 0..1 and clamped; foliage density takes bits
		/// 12-15. Blend 0.5 becomes 31, unpacking to about 0.49.
		/// </summary>
		public int PackTextureIndices(short vertical, short horizontal, float blend, float uvscale, float foliageDensity)
		{
			uvscale = Mathf.InverseLerp(0f, SlopeBasedColorBitsPackerForDefaultShader.MaxUVScaleValue, uvscale);
			return (
				((vertical & verticalBitmask) << verticalShift) |
				((horizontal & horizontalBitmask) << horizontalShift) |
				((((int)(foliageDensity * (FoliageDensityQuantization - 1))) & 0xF) << 12) |
				((((int)(uvscale * 63)) & 0x3F) << 6) |
				(((int)(blend * 63)) & 0x3F));
		}

		public void UnpackTextureIndices(int packed, out short vertical, out short horizontal, out float blend, out float uvscale, out float foliageDensity)
		{
			vertical = (short)((packed >> verticalShift) & verticalBitmask);
			horizontal = (short)((packed >> horizontalShift) & horizontalBitmask);
			foliageDensity = ((packed >> 12) & 0xF) / ((float)FoliageDensityQuantization - 1);
			uvscale = ((packed >> 6) & 0x3F) / 63f * SlopeBasedColorBitsPackerForDefaultShader.MaxUVScaleValue;
			blend = (packed & 0x3F) / 63f;
		}
	}

	public class SlopeBasedColorBitsPackerForDefaultShader : SlopeBasedColorBitsPacker {

		public static readonly int MaximumNumberOfLayers = 32;
		public static readonly float MaxUVScaleValue = 2f;

		/// <summary>
		/// Five-bit masks allow 32 layers, with vertical at bits 27-31 and horizontal at bits
		/// 22-26.
		/// </summary>
		public SlopeBasedColorBitsPackerForDefaultShader() : base(0x1F, 0x1F, 0x1B, 0x16) {
		}
	}
}
