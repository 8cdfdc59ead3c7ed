using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The inner spline shifted sideways, along its right vector, by an offset that may vary with
    /// t.
    /// </summary>
    public class VariedOffsetSplineDecorator : ISpline
    {
        // Parameter step for the offset's rate of change.
        private const float DerivativeStep = 0.001f;

        private readonly ISpline inner;
        private readonly ICenterOffsetComputator offset;

        public VariedOffsetSplineDecorator(ISpline inner, ICenterOffsetComputator offset)
        {
            this.inner = inner;
            this.offset = offset;
        }

        public Vector3 GetLocalPoint(float t)
        {
            return inner.GetLocalPoint(t) + inner.GetLocalRight(t) * offset.ComputeOffset(t);
        }

        /// <summary>
        /// The inner velocity plus the sideways rate of change of the offset, so the direction
        /// follows the shifted path where the offset changes.
        /// </summary>
        public Vector3 GetLocalVelocity(float t)
        {
            float offsetRate = (offset.ComputeOffset(t + DerivativeStep) - offset.ComputeOffset(t - DerivativeStep)) / (2f * DerivativeStep);
            return inner.GetLocalVelocity(t) + inner.GetLocalRight(t) * offsetRate;
        }

        public Vector3 GetLocalRight(float t)
        {
            return inner.GetLocalRight(t);
        }

        public Vector3 GetLocalUp(float t)
        {
            return inner.GetLocalUp(t);
        }
    }
}
