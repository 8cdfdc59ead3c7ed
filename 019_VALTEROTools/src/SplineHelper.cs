using System;
using UnityEngine;

namespace VALTERO.Tools
{
	/// <summary>
	/// Hermite curves through every control point, with each tangent set to half the difference of
	/// the neighbouring points.
	/// </summary>
	public static class SplineHelper
	{
		/// <summary>
		/// timeParam is a fractional point index. For example, 2.25 lies a quarter of the way from
		/// point 2 to point 3. Values at or past Length return the last point. Negative values
		/// extrapolate before the first segment.
		/// </summary>
		public static Vector3 GetHermiteAtTime( Vector3[] controlPoints, float timeParam )
		{
			if(timeParam >= controlPoints.Length)
			{
				return controlPoints[controlPoints.Length - 1];
			}

			int splineIndex = 1;

			// Stops at floor(timeParam) + 1, capped at Length.
			for(; splineIndex < controlPoints.Length; splineIndex++)
			{
				if(splineIndex > timeParam)
					break;
			}

			// The denominator below is always 1, so t is the fractional part of timeParam.
			int idxFirstPoint = splineIndex - 1;

			// Given the linear index, we calculate the local t
			float t = (timeParam - idxFirstPoint) / ((idxFirstPoint + 1) - idxFirstPoint);

			// Return the point
			return GetHermiteInternal( controlPoints, idxFirstPoint, t );
		}

		/// <summary>
		/// t runs from 0 at controlPoints[idxFirstPoint] to 1 at the next point.
		/// </summary>
		public static Vector3 GetHermiteInternal( Vector3[] controlPoints, int idxFirstPoint, float t )
		{
			const float SplineTightness = 0.5f;

			// Precompute for effeciency
			float t2 = t * t;
			float t3 = t2 * t;

			// Handles for first and last points
			int numPoints = controlPoints.Length - 1;
			// Neighbour indices are clamped so they stay inside the array at both ends.
			int idxPrev = System.Math.Max( 0, idxFirstPoint - 1 );
			int idxStart = idxFirstPoint;
			int idxEnd = System.Math.Min( numPoints, idxFirstPoint + 1 );
			int idxNext = System.Math.Min( numPoints, idxFirstPoint + 2 );

			// Compute the start, stop and A and B vectors
			Vector3 start = controlPoints[idxStart];
			Vector3 end = controlPoints[idxEnd];
			Vector3 prev = controlPoints[idxPrev];
			Vector3 next = controlPoints[idxNext];

			#region beginning/ending edge case

			// when we are dealing with the first spline
			if(idxFirstPoint - 1 == -1 && controlPoints.Length > 1)
			{
				// Point 1 is mirrored across point 0. For example, with (0,0,0) and (1,0,0), prev
				// becomes (-1,0,0) and m1 becomes (1,0,0).
				prev = controlPoints[0] - (controlPoints[1] - controlPoints[0]);
			}

			// when we are dealing with the second to last spline
			if(idxFirstPoint + 1 > controlPoints.Length + 1 && controlPoints.Length > 1)
			{
				end = controlPoints[controlPoints.Length - 1] + (controlPoints[controlPoints.Length - 1] - controlPoints[controlPoints.Length - 2]);
			}

			// when we are dealing with the last spline
			if(idxFirstPoint + 2 > controlPoints.Length + 1 && controlPoints.Length > 1)
			{
				next = controlPoints[controlPoints.Length - 1] + (controlPoints[controlPoints.Length - 1] - controlPoints[controlPoints.Length - 2]);
			}

			#endregion End beginning/ending edge case

			// Tangents scaled by the curve tension
			Vector3 m1 = SplineTightness * (end - prev);
			Vector3 m2 = SplineTightness * (next - start);

			// Precompute again
			float a = 2 * t3 - 3 * t2 + 1;
			float b = -2 * t3 + 3 * t2;
			float c = t3 - 2 * t2 + t;
			float d = t3 - t2;

			// Return the point
			return (a * start + b * end + c * m1 + d * m2);
		}
	}
}
