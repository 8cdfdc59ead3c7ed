/*
 * Passes each result of another ISpline through one fixed matrix, queried anew per call; points
 * take the full transform, vectors drop its translation.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The inner spline seen through a matrix, e.g. a spline's local-to-world matrix to get world
    /// space results.
    /// </summary>
    public class SplineTransformDecorator : ISpline
    {
        private readonly ISpline inner;
        private readonly Matrix4x4 transform;

        public SplineTransformDecorator(ISpline inner, Matrix4x4 transform)
        {
            this.inner = inner;
            this.transform = transform;
        }

        public Vector3 GetLocalPoint(float t)
        {
            return transform.MultiplyPoint3x4(inner.GetLocalPoint(t));
        }

        public Vector3 GetLocalVelocity(float t)
        {
            // Velocity is not renormalized, so its length scales with the matrix just as distances
            // between the mapped points do.
            return transform.MultiplyVector(inner.GetLocalVelocity(t));
        }

        public Vector3 GetLocalRight(float t)
        {
            // Right is a unit direction, so it is renormalized in case the matrix scales.
            return transform.MultiplyVector(inner.GetLocalRight(t)).normalized;
        }

        public Vector3 GetLocalUp(float t)
        {
            return transform.MultiplyVector(inner.GetLocalUp(t)).normalized;
        }
    }
}
