// Stand-in for UnityEngine.Mathf (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    public struct Mathf {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 360f / (PI * 2f);
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Log(float f, float p) { return (float)Math.Log(f, p); }
        public static float Log10(float f) { return (float)Math.Log10(f); }

        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        /// <summary>
        /// With no values this throws IndexOutOfRangeException on values[0], whereas Unity's Max
        /// returns 0 for an empty array.
        /// </summary>
        public static float Max(params float[] values) { float m = values[0]; for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i]; return m; }

        // Unity rounds half to even, as System.Math.Round does by default.
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float Clamp(float value, float min, float max) {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static int Clamp(int value, int min, int max) {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static float Clamp01(float value) {
            if (value < 0f) return 0f;
            if (value > 1f) return 1f;
            return value;
        }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
        public static float LerpAngle(float a, float b, float t) { return a + DeltaAngle(a, b) * Clamp01(t); }

        public static float InverseLerp(float a, float b, float value) {
            if (a != b) return Clamp01((value - a) / (b - a));
            return 0f;
        }

        public static float MoveTowards(float current, float target, float maxDelta) {
            if (Math.Abs(target - current) <= maxDelta) return target;
            // Math.Sign throws ArithmeticException for NaN, so a NaN target or current throws
            // here, whereas Unity's Mathf.Sign gives -1 for NaN and the call returns a value.
            return current + Math.Sign(target - current) * maxDelta;
        }

        // Shortest signed difference between two angles in degrees, in [-180, 180].
        public static float DeltaAngle(float current, float target) {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f) delta -= 360f;
            return delta;
        }

        public static bool Approximately(float a, float b) {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }

        // Smooth 2D gradient noise (classic Perlin construction, own permutation), mapped to [0, 1].
        public static float PerlinNoise(float x, float y) {
            double fx = Math.Floor(x);
            double fy = Math.Floor(y);
            int xi = (int)((long)fx & 255);
            int yi = (int)((long)fy & 255);
            double xf = x - fx;
            double yf = y - fy;
            double u = Fade(xf);
            double v = Fade(yf);
            double n00 = Grad(Hash(xi, yi), xf, yf);
            double n10 = Grad(Hash(xi + 1, yi), xf - 1.0, yf);
            double n01 = Grad(Hash(xi, yi + 1), xf, yf - 1.0);
            double n11 = Grad(Hash(xi + 1, yi + 1), xf - 1.0, yf - 1.0);
            double nx0 = n00 + (n10 - n00) * u;
            double nx1 = n01 + (n11 - n01) * u;
            double n = nx0 + (nx1 - nx0) * v;
            // With unit-length gradients the 2D noise stays within +-sqrt(0.5).
            double result = 0.5 + n * 0.7071067811865476;
            // The result is clamped to [0, 1], whereas Unity's noise can come out slightly below 0
            // or above 1. The values also differ from Unity's for the same input: any integer x
            // and y gives exactly 0.5 here, because xf = yf = 0, so n00 = 0 and u = v = 0.
            if (result < 0.0) result = 0.0;
            if (result > 1.0) result = 1.0;
            return (float)result;
        }

        private static float Repeat(float t, float length) {
            return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        }

        private static double Fade(double t) { return t * t * t * (t * (t * 6.0 - 15.0) + 10.0); }

        private static int Hash(int x, int y) { return Permutation[(Permutation[x & 255] + y) & 255]; }

        private static double Grad(int hash, double x, double y) {
            double angle = hash * (2.0 * Math.PI / 256.0);
            return Math.Cos(angle) * x + Math.Sin(angle) * y;
        }

        private static readonly int[] Permutation = BuildPermutation();

        private static int[] BuildPermutation() {
            var p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;
            // Fixed shuffle (own linear congruential sequence) so the noise is the same on every run.
            uint state = 0x2545F491u;
            for (int i = 255; i > 0; i--) {
                state = state * 1664525u + 1013904223u;
                int j = (int)((state >> 8) % (uint)(i + 1));
                int tmp = p[i];
                p[i] = p[j];
                p[j] = tmp;
            }
            return p;
        }
    }
}
