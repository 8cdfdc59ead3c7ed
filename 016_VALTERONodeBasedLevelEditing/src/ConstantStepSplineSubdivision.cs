/*
 * Yields spline parameters from 0 to 1 spaced stepSize apart along the curve, as measured by the
 * given approximator; 0 comes first and 1 last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VALTERO.NodeBasedLevelEditing
{
public static class ConstantStepSplineSubdivision
{
	public static IEnumerable<float> ComputeTForConstantStepSize(IApproximateTForDistance approximator, float stepSize)
	{
		float curT = 0;
		do
		{
			yield return curT;
			curT = approximator.ApproximateTForDistance(curT, stepSize);
		} while(curT < 1);
		yield return 1;
	}
}
}
