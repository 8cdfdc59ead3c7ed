/*
 * Finds the parameter reached after walking a given distance along the spline, by adding up the
 * chord lengths of small steps.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
public struct SplineTApproximatorLinearSearch : IApproximateTForDistance
{
	private readonly ISpline spline;
	private readonly float splineLength;
	private readonly float initialStepSize;
	public SplineTApproximatorLinearSearch(ISpline spline, float splineLength, float initialStepSize)
	{
		this.spline = spline;
		this.splineLength = splineLength;
		this.initialStepSize = initialStepSize;
	}

	public SplineTApproximatorLinearSearch(ISpline spline, float splineLength) : this(spline, splineLength, 0.01f) { }


	public float ApproximateTForDistance(float splineT, float distanceAhead)
	{
		float totalDistance = 0;

		Vector3 prevPoint = spline.GetLocalPoint(splineT);

		// The step in t is initialStepSize divided by splineLength, e.g. 0.01 over a 10-unit
		// spline gives 0.001, so t is assumed to advance roughly evenly with distance. The first t
		// past the target is returned, or 1 if the end comes first.
		float stepSizeT = initialStepSize/splineLength;

		for(float curT = splineT; curT < 1.0f; curT += stepSizeT)
		{
			Vector3 curPoint = spline.GetLocalPoint(curT);
			float localDistance = (prevPoint-curPoint).magnitude;

			totalDistance += localDistance;
			if (totalDistance > distanceAhead)
				return curT;

			prevPoint = curPoint;
		}

		return 1.0f;
	}
}
}
