/*
 * Holds the per-vertex layer pair, slope threshold, UV scale and foliage density, with equality
 * and hashing over all five fields so instances work as dictionary or set keys.
 */
using System;
using UnityEngine;

namespace VALTERO.SlopeBasedBlending
{
	[Serializable]
	public struct BlendParameters
	{
		public short HorizontalLayer;     
		public short VerticalLayer;      
		public float SlopeThreshold;       
		public float UVScale;              
		public float FoliageDensity;
		/// <summary>
		/// Starts at 17 and, for each field in turn, multiplies by a fixed prime before adding that
		/// field's hash, so swapping values between fields changes the result.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked // Overflow is fine, just wrap
			{
				int hash = 17;
				hash = hash * 16777619 + HorizontalLayer.GetHashCode();
				hash = hash * 16777619 + VerticalLayer.GetHashCode();
				hash = hash * 16777619 + SlopeThreshold.GetHashCode();
				hash = hash * 16777619 + UVScale.GetHashCode();
				hash = hash * 16777619 + FoliageDensity.GetHashCode();
				return hash;
			}
		}
		public override bool Equals(object obj)
		{
			BlendParameters p = (BlendParameters)obj;
			return this.HorizontalLayer == p.HorizontalLayer && 
				   this.VerticalLayer == p.VerticalLayer &&
				   this.SlopeThreshold == p.SlopeThreshold &&
				   this.UVScale == p.UVScale &&
				   this.FoliageDensity == p.FoliageDensity;
		}
		public override string ToString ()
		{
			return string.Format("[H={0} V={1} ST={2} UVS={3} FD={4}]", HorizontalLayer, VerticalLayer, SlopeThreshold, UVScale, FoliageDensity);
		}
	}
}
