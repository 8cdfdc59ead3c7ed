// Stand-in for UnityEngine.Vector3 (the Unity engine cannot be had here): the members this project calls.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Vector3 : IEquatable<Vector3> {
        public const float kEpsilon = 1e-5f;
        private const float kEpsilonNormalSqrt = 1e-15f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public Vector3 normalized { get { return Normalize(this); } }

        public void Normalize() { this = Normalize(this); }

        public static Vector3 Normalize(Vector3 value) {
            float mag = value.magnitude;
            if (mag > kEpsilon) return value / mag;
            return zero;
        }

        public static float Dot(Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs) {
            return new Vector3(
                lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.x * rhs.y - lhs.y * rhs.x);
        }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float SqrMagnitude(Vector3 vector) { return vector.sqrMagnitude; }

        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        // Spherical interpolation of the direction, linear interpolation of the length.
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
            t = Mathf.Clamp01(t);
            float lenA = a.magnitude;
            float lenB = b.magnitude;
            if (lenA < kEpsilon || lenB < kEpsilon) return Lerp(a, b, t);
            Vector3 dirA = a / lenA;
            Vector3 dirB = b / lenB;
            float length = lenA + (lenB - lenA) * t;
            double dot = Math.Max(-1.0, Math.Min(1.0, (double)Dot(dirA, dirB)));
            double theta = Math.Acos(dot);
            if (theta < 1e-6) return Lerp(dirA, dirB, t).normalized * length;
            Vector3 axis;
            if (Math.PI - theta < 1e-6) {
                // Opposite directions: turn about any axis perpendicular to the start direction.
                axis = Cross(dirA, Math.Abs(dirA.x) < 0.9f ? right : up).normalized;
            } else {
                axis = Cross(dirA, dirB).normalized;
            }
            Vector3 dir = Quaternion.AngleAxis((float)(theta * t * (180.0 / Math.PI)), axis) * dirA;
            return dir.normalized * length;
        }

        // Unsigned angle in degrees between the two vectors.
        public static float Angle(Vector3 from, Vector3 to) {
            double denominator = Math.Sqrt((double)from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < kEpsilonNormalSqrt) return 0f;
            double dot = Math.Max(-1.0, Math.Min(1.0, Dot(from, to) / denominator));
            return (float)(Math.Acos(dot) * (180.0 / Math.PI));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        // Unity compares vectors approximately: equal when closer than 1e-5.
        public static bool operator ==(Vector3 lhs, Vector3 rhs) {
            float dx = lhs.x - rhs.x;
            float dy = lhs.y - rhs.y;
            float dz = lhs.z - rhs.z;
            return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs) { return !(lhs == rhs); }

        public override bool Equals(object other) { return other is Vector3 && Equals((Vector3)other); }
        public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

        // One decimal, as Unity prints vectors.
        public override string ToString() {
            var ci = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F1", ci) + ", " + y.ToString("F1", ci) + ", " + z.ToString("F1", ci) + ")";
        }
    }
}
