using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Cubic Bezier curve with control points p0..p3 and local parameter t in [0,1].
    /// </summary>
    public static class Bezier
    {
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 +
                3f * u * u * t * p1 +
                3f * u * t * t * p2 +
                t * t * t * p3;
        }

        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) +
                6f * u * t * (p2 - p1) +
                3f * t * t * (p3 - p2);
        }

        /// <summary>
        /// Splits the curve at t (de Casteljau): r0..r3 is the part before t and r4..r7 the part
        /// after it; r3 and r4 are both the point at t.
        /// </summary>
        public static void SplitCubicBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t,
            out Vector3 r0, out Vector3 r1, out Vector3 r2, out Vector3 r3,
            out Vector3 r4, out Vector3 r5, out Vector3 r6, out Vector3 r7)
        {
            Vector3 p01 = Vector3.Lerp(p0, p1, t);
            Vector3 p12 = Vector3.Lerp(p1, p2, t);
            Vector3 p23 = Vector3.Lerp(p2, p3, t);
            Vector3 p012 = Vector3.Lerp(p01, p12, t);
            Vector3 p123 = Vector3.Lerp(p12, p23, t);
            Vector3 p0123 = Vector3.Lerp(p012, p123, t);

            r0 = p0;
            r1 = p01;
            r2 = p012;
            r3 = p0123;
            r4 = p0123;
            r5 = p123;
            r6 = p23;
            r7 = p3;
        }
    }
}
