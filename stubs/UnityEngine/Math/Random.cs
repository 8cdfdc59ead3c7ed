// Stand-in for UnityEngine.Random (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // Seedable xorshift128 generator shared by the whole program, as Unity's is.
    public static class Random {
        private static readonly object Gate = new object();
        private static uint s0, s1, s2, s3;

        static Random() {
            InitState(Environment.TickCount);
        }

        // Restarts the sequence: the same seed always gives the same numbers.
        public static void InitState(int seed) {
            lock (Gate) {
                ulong z = unchecked((ulong)(uint)seed);
                s0 = SplitMix(ref z);
                s1 = SplitMix(ref z);
                s2 = SplitMix(ref z);
                s3 = SplitMix(ref z);
                if ((s0 | s1 | s2 | s3) == 0u) s0 = 1u;
            }
        }

        // Uniform in [0, 1], both ends included.
        public static float value {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        // Uniform in [min, max], both ends included.
        public static float Range(float min, float max) {
            float t = value;
            return min + (max - min) * t;
        }

        // Uniform in [min, max): the upper end is excluded; equal ends give min, and swapped ends give (max, min].
        public static int Range(int min, int max) {
            if (min == max) return min;
            if (min < max) {
                ulong span = (ulong)((long)max - min);
                return (int)(min + (long)(NextULong() % span));
            } else {
                ulong span = (ulong)((long)min - max);
                return (int)(min - (long)(NextULong() % span));
            }
        }

        private static ulong NextULong() {
            ulong hi = NextUInt();
            return (hi << 32) | NextUInt();
        }

        private static uint NextUInt() {
            lock (Gate) {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        private static uint SplitMix(ref ulong state) {
            unchecked {
                state += 0x9E3779B97F4A7C15UL;
                ulong z = state;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                z ^= z >> 31;
                return (uint)(z >> 32);
            }
        }
    }
}
