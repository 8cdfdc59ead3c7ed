/*
 * Estimates the smallest and largest curve radius of a spline between two parameters by fitting
 * circles through closely spaced sample points.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
public class SplineRadiusCalculator : IRadiusCalculator
{
	public void ComputeCurveRadii(ISpline spline, float fromT, float toT, out float minRadius, out float maxRadius)
	{
		minRadius = float.MaxValue;
		maxRadius = 0;
		const float segmentLength = 0.01f;

		float curT = fromT;
		float segmentHalfLength = segmentLength * 0.5f;
		float smallHalfLength = segmentLength * 0.25f;
		// Each step samples three points 0.0025 apart in t around curT+0.005, then advances 0.01;
		// e.g. fromT 0 and toT 0.025 give steps at 0, 0.01 and 0.02. The body runs at least once,
		// and collinear samples give an infinite radius that then becomes maxRadius.
		do
		{
			var v1 = spline.GetLocalPoint(curT + segmentHalfLength - smallHalfLength);
			var v2 = spline.GetLocalPoint(curT + segmentHalfLength);
			var v3 = spline.GetLocalPoint(curT + segmentHalfLength + smallHalfLength);

			var radius = RadiusOfCircleThroughThreePoints(v1, v2, v3);

			minRadius = Mathf.Min(minRadius, radius);
			maxRadius = Mathf.Max(maxRadius, radius);

			curT = Mathf.Min(curT + segmentLength, toT);
		} while(curT < toT); 
	}

	public static float RadiusOfCircleThroughThreePoints(Vector2 p1, Vector2 p2, Vector2 p3)
	{
		return TriangleCalculator.CircumscribedCircleRadius(TriangleCalculator.TriangleSides.FromTriangleCorners(p1,p2,p3));
	}
}
}
