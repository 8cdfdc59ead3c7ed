using UnityEngine;
namespace VALTERO.Math {
    /// <summary>
    /// 射线计算器
    /// </summary>
    public static class Ray2D {
        /// <summary>
        /// 射线AB和点P的距离
        /// </summary>
        /// <returns>距离</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="d">AB的方向</param>
        /// <param name="point">测试点</param>
        public static float DistanceToRay(Vector2 a, Vector2 d, Vector2 point) {
            return Mathf.Sqrt(DistanceToRaySquared(a, d, point));
        }

        /// <summary>
        /// 射线AB和点P的距离的平方
        /// </summary>
        /// <returns>距离的平方</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="d">AB的方向</param>
        /// <param name="point">测试点</param>
        public static float DistanceToRaySquared(Vector2 a, Vector2 d, Vector2 point) {
            return (NearestPointOnRay(a, d, point) - point).sqrMagnitude;
        }
        /// <summary>
        /// 点P在射线AB上的最近点
        /// </summary>
        /// <returns>最近点</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="d">AB的方向</param>
        /// <param name="point">测试点</param>
        public static Vector2 NearestPointOnRay(Vector2 a, Vector2 d, Vector2 point) {
            Vector2 ap = point - a;
            // d need not be unit length, because dividing by d·d rescales t. Only the lower bound
            // is clamped, since a ray has no end. Example: a=(0,0), d=(2,0), P=(5,1) gives
            // t=10/4=2.5 and nearest point (5,0). A zero d makes t NaN.
            var t = Mathf.Max(0f, Vector2.Dot(ap, d) / Vector2.Dot(d, d));
            return a + d * t;
        }

        /// <summary>
        /// 点P在射线AB上的方向
        /// </summary>
        /// <returns><c>true</c>, in the right side, <c>false</c> otherwise.</returns>
        /// <param name="a">AB的起点</param>
        /// <param name="d">AB的方向</param>
        /// <param name="point">测试点</param>
        public static bool IsOnRightSide(Vector2 a, Vector2 d, Vector2 point) {
            var normal = Vector2DUtil.RightHandSideNormal(d);
            var ap = point - a;
            // Only d's direction matters here, so its length does not change the result. Points on
            // the ray's line give false.
            return Vector2.Dot(normal, ap) > 0;
        }
    }


}
