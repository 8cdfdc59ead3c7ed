/*
 * Wraps another spline and removes its height: points and velocities lose their y, up is always
 * world up, and right comes from the flattened velocity.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The inner spline projected onto the horizontal (xz) plane, with world up as its up.
    /// </summary>
    public class FlattenedSplineDecorator : ISpline
    {
        private readonly ISpline inner;

        public FlattenedSplineDecorator(ISpline inner)
        {
            this.inner = inner;
        }

        public Vector3 GetLocalPoint(float t)
        {
            var p = inner.GetLocalPoint(t);
            return new Vector3(p.x, 0f, p.z);
        }

        public Vector3 GetLocalVelocity(float t)
        {
            var v = inner.GetLocalVelocity(t);
            return new Vector3(v.x, 0f, v.z);
        }

        public Vector3 GetLocalRight(float t)
        {
            // For velocity (0,0,1) this gives (1,0,0). A purely vertical inner velocity flattens
            // to zero, so right becomes the zero vector.
            return Vector3.Cross(Vector3.up, GetLocalVelocity(t)).normalized;
        }

        public Vector3 GetLocalUp(float t)
        {
            return Vector3.up;
        }
    }
}
