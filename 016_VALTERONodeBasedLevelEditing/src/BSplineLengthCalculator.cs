using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Approximates the length of a spline section by summing chords at fixed steps of t.
    /// </summary>
    public class BSplineLengthCalculator
    {
        /// <summary>
        /// Uses SplineMeshGenerator.DistanceApproximationStepSize as the step.
        /// </summary>
        public float ComputeApproximateLength(ISpline spline, float t0, float t1)
        {
            return ComputeApproximateLength(spline, t0, t1, SplineMeshGenerator.DistanceApproximationStepSize);
        }

        /// <summary>
        /// Chords from t0 in steps of step (in t), the last one ending exactly at t1.
        /// </summary>
        public float ComputeApproximateLength(ISpline spline, float t0, float t1, float step)
        {
            int steps = Mathf.Max(1, Mathf.CeilToInt((t1 - t0) / step));
            Vector3 previousPoint = spline.GetLocalPoint(t0);
            float totalDistance = 0f;
            for (int i = 1; i <= steps; i++)
            {
                float t = i == steps ? t1 : t0 + i * step;
                Vector3 p = spline.GetLocalPoint(t);
                totalDistance += Vector3.Distance(previousPoint, p);
                previousPoint = p;
            }
            return totalDistance;
        }
    }
}
