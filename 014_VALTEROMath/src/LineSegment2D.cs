using UnityEngine;
namespace VALTERO.Math {
    /// <summary>
    /// 线段计算器
    /// </summary>
    public static class LineSegment2D {
        /// <summary>
        /// 线段AB和点P的距离
        /// </summary>
        /// <returns>距离</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static float DistanceToLineSegment(Vector2 a, Vector2 b, Vector2 point) {
            return Mathf.Sqrt(DistanceToLineSegmentSquared(a, b, point));
        }

        /// <summary>
        /// 线段AB和点P的距离的平方
        /// </summary>
        /// <returns>距离的平方</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static float DistanceToLineSegmentSquared(Vector2 a, Vector2 b, Vector2 point) {
            // Example: for the case above the squared distance is 9.
            return (NearestPointOnLineSegment(a, b, point) - point).sqrMagnitude;
        }
        /// <summary>
        /// 点P在线段AB上的最近点
        /// </summary>
        /// <returns>最近点</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static Vector2 NearestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point) {
            Vector2 ab = b - a;
            Vector2 ap = point - a;
            // t is the projection of AP onto AB as a fraction of AB's length, clamped so the
            // result stays between A and B. Example: A=(0,0), B=(4,0), P=(2,3) gives t=8/16=0.5
            // and nearest point (2,0). If A equals B the division is 0/0 and t is NaN.
            var t = Mathf.Clamp01(Vector2.Dot(ap, ab) / Vector2.Dot(ab, ab));
            return a + ab * t;
        }
       
        /// <summary>
        /// 点P在线段AB上的方向
        /// </summary>
        /// <returns><c>true</c>, in the right side, <c>false</c> otherwise.</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="b">AB的终点</param>
        /// <param name="point">测试点</param>
        public static bool IsOnRightSide(Vector2 a, Vector2 b, Vector2 point) {
            var normal = Vector2DUtil.RightHandSideNormal(b - a);
            var ap = point - a;
            // Points exactly on the line give false. With y up, the right normal of (1,0) is
            // (0,-1), so right means clockwise from AB.
            return Vector2.Dot(normal, ap) > 0;
        }
           
    }


}
