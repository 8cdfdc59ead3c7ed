using UnityEngine;
namespace VALTERO.Math
{
    /// <summary>
    /// 向量计算器
    /// </summary>
    public static class Vector2DUtil
    {
        /// <summary>
        /// 向量的右手法向量
        /// </summary>
        /// <returns>The hand side normal.</returns>
        /// <param name="direction">Direction.</param>
        public static Vector2 RightHandSideNormal(Vector2 direction) {
            // Rotates the vector 90 degrees clockwise with y up and keeps its length. Example:
            // (1,0) becomes (0,-1).
            return new Vector2(direction.y, -direction.x);
        }
        /// <summary>
        /// 向量的左手法向量
        /// </summary>
        /// <returns>The hand side normal.</returns>
        /// <param name="direction">Direction.</param>
        public static Vector2 LeftHandSideNormal(Vector2 direction) {
            // Rotates 90 degrees counterclockwise, the negation of the right-hand normal. Example:
            // (1,0) becomes (0,1).
            return new Vector2(-direction.y, direction.x);
        }
    }
}
