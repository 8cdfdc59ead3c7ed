// Stand-in for UnityEngine.Vector2 (the Unity engine cannot be had here): the members this project calls.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Vector2 : IEquatable<Vector2> {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public float sqrMagnitude { get { return x * x + y * y; } }

        public static float Dot(Vector2 lhs, Vector2 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y; }
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
        public static float SqrMagnitude(Vector2 a) { return a.x * a.x + a.y * a.y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

        public override bool Equals(object other) { return other is Vector2 && Equals((Vector2)other); }
        /// <summary>
        /// Exact comparison, as in Unity. This stub defines no ==, whereas Unity's Vector2 defines
        /// == as an approximate comparison.
        /// </summary>
        public bool Equals(Vector2 other) { return x == other.x && y == other.y; }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

        // One decimal, as Unity prints vectors.
        public override string ToString() {
            var ci = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F1", ci) + ", " + y.ToString("F1", ci) + ")";
        }
    }
}
