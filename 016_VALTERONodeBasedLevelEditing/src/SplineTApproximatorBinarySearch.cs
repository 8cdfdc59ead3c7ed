/*
 * Finds the parameter whose point lies a given straight-line distance from the point at splineT,
 * by bisecting between splineT and 1.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
public struct SplineTApproximatorBinarySearch : IApproximateTForDistance
{
	private readonly ISpline spline;
	private readonly float distanceErrorSquared;

	public SplineTApproximatorBinarySearch(ISpline spline, float distanceError)
	{
		this.spline = spline;
		distanceErrorSquared = distanceError*distanceError;
	}

	public SplineTApproximatorBinarySearch(ISpline spline) : this(spline, 0.01f) { }

	public float ApproximateTForDistance(float splineT, float distanceAhead)
	{
		float distanceAheadSquared = distanceAhead*distanceAhead;
		Vector3 prevPoint = spline.GetLocalPoint(splineT);

		const int maxIterations = 128;

		float maxT = 1;
		float minT = splineT;
		float t = 0;
		// Stops when the squared distance is within distanceError squared of the squared target,
		// or after 128 halvings. It assumes distance grows with t, and a target beyond the
		// spline's end converges toward 1.
		for(int k = maxIterations; k-->0; )
		{
			t = (maxT+minT)/2;
			Vector3 curPoint = spline.GetLocalPoint(t);
			float squaredDistance = (curPoint-prevPoint).sqrMagnitude;

			float mod = squaredDistance - distanceAheadSquared;

			if (Mathf.Abs(mod) < distanceErrorSquared)
				break;

			if (mod < 0)
			{
				minT = t;
			}
			else
			{
				maxT = t;
			}
		}

		return t;
	}
}
}
