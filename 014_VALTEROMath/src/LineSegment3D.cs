using UnityEngine;
namespace VALTERO.Math {
    /// <summary>
    /// 线段计算器
    /// </summary>
    public static class LineSegment3D {
        /// <summary>
        /// 线段AB和点P的距离
        /// </summary>
        /// <returns>距离</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static float DistanceToLineSegment(Vector3 a, Vector3 b, Vector3 point) {
            // The square root is taken only here, so callers comparing distances can use the
            // squared form instead.
            return Mathf.Sqrt(DistanceToLineSegmentSquared(a, b, point));
        }

        /// <summary>
        /// 线段AB和点P的距离的平方
        /// </summary>
        /// <returns>距离的平方</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static float DistanceToLineSegmentSquared(Vector3 a, Vector3 b, Vector3 point) {
            return (NearestPointOnLineSegment(a, b, point) - point).sqrMagnitude;
        }

        /// <summary>
        /// 点P在线段AB上的最近点
        /// </summary>
        /// <returns>最近点</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static Vector3 NearestPointOnLineSegment(Vector3 a, Vector3 b, Vector3 point) {
            Vector3 ab = b - a;
            Vector3 ap = point - a;
            // Same clamped projection as in 2D. A=(0,0,0), B=(0,0,2), P=(1,0,3) gives t=6/4
            // clamped to 1, nearest point B. A equal to B makes t NaN.
            var t = Mathf.Clamp01(Vector3.Dot(ap, ab) / Vector3.Dot(ab, ab));
            return a + ab * t;
        }
    
    }
}
