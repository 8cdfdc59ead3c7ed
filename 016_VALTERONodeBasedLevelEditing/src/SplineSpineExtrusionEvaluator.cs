using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The spline itself as the innermost extrusion row of a segment: points evenly spaced in t
    /// over curve whichCurve, as many as the curve's length times subdivision (at least 2), so
    /// point i lies at t = (whichCurve + i / (PointCount - 1)) / CurveCount, which is how the parts
    /// stacked on it map their points back onto the spline.
    /// </summary>
    public class SplineSpineExtrusionEvaluator : IExtrusionEvaluator
    {
        private readonly ISpline spline;
        private readonly int whichCurve;
        private readonly int curveCount;
        private readonly float offset;
        private readonly float sideSign;
        private readonly uint pointCount;
        private readonly Matrix4x4 localToWorld;
        private readonly Matrix4x4 splineSpaceToLocalSpace;

        /// <param name="offset">Sideways distance of the row from the spline, towards whichSide.</param>
        /// <param name="subdivision">Points per unit of curve length.</param>
        public SplineSpineExtrusionEvaluator(Transform targetLocalSpace, BSpline spline, int whichCurve,
            float offset, float subdivision, RoadDefinitionPart.Side whichSide)
        {
            this.spline = spline;
            this.whichCurve = whichCurve;
            this.curveCount = spline.CurveCount;
            this.offset = offset;
            this.sideSign = whichSide == RoadDefinitionPart.Side.Left ? -1f : 1f;
            this.localToWorld = targetLocalSpace.localToWorldMatrix;
            this.splineSpaceToLocalSpace = targetLocalSpace.worldToLocalMatrix * spline.transform.localToWorldMatrix;

            var length = new BSplineLengthCalculator().ComputeApproximateLength(spline,
                (float)whichCurve / curveCount, (float)(whichCurve + 1) / curveCount);
            this.pointCount = (uint)Mathf.Max(2, Mathf.CeilToInt(length * subdivision) + 1);
        }

        public uint PointCount { get { return pointCount; } }
        public Matrix4x4 LocalToWorld { get { return localToWorld; } }

        public void Evaluate(uint pointIndex, bool outwards, out Vector3 position, out Vector3 direction)
        {
            var t = (whichCurve + (float)pointIndex / (pointCount - 1)) / curveCount;
            var right = spline.GetLocalRight(t);
            var dir = right;
            if (outwards)
            {
                // Outwards stays horizontal where the road banks.
                dir.y = 0f;
                dir.Normalize();
            }
            position = splineSpaceToLocalSpace.MultiplyPoint(spline.GetLocalPoint(t) + right * sideSign * offset);
            direction = splineSpaceToLocalSpace.MultiplyVector(dir * sideSign);
        }
    }
}
