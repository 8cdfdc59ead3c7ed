/*
 * Computes a lane part's width at a position along a segment by scaling its width profile curve by
 * the part's full width.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
using VALTERO.SlopeBasedBlending;

internal class OffsetsWidthCalculator : IOffsetsWidthCalculator
{
	private RoadDefinitionPartLaneGeometry part;
	private float totalWidth;

	public OffsetsWidthCalculator(RoadDefinitionPartLaneGeometry part)
	{
		this.part = part;
		// With exact height profile tesselation, the full width is the time of the height curve's
		// last key; otherwise it is part.Width. For example, a profile value of 0.5 with full
		// width 4 gives width 2.
		this.totalWidth = part.ExactHeightProfileTesselation? part.HeightProfile.keys[part.HeightProfile.keys.Length-1].time : part.Width;
	}

	public void CalculateWidthAndOffset(float localSegmentPosition, ref float width)
	{
		width = part.WidthProfile.Evaluate(localSegmentPosition) * totalWidth;
	}
}
}
