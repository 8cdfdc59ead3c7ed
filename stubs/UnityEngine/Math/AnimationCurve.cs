// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // One key of a curve: time, value and the slopes on either side.
    [Serializable]
    public struct Keyframe {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value) {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent) {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public float inTangent {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        public float outTangent {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }
    }

    // Curve through keys: cubic Hermite between neighbouring keys using their tangents,
    // held at the first and last key's value outside the keyed range.
    [Serializable]
    public class AnimationCurve {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        // A copy of the keys, ordered by time; setting takes a copy.
        public Keyframe[] keys {
            get { return (Keyframe[])m_Keys.Clone(); }
            set {
                var copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // Stable ordering by time.
                var order = new int[copy.Length];
                var times = new float[copy.Length];
                for (int i = 0; i < copy.Length; i++) {
                    order[i] = i;
                    times[i] = copy[i].time;
                }
                Array.Sort(order, (p, q) => {
                    int c = times[p].CompareTo(times[q]);
                    return c != 0 ? c : p.CompareTo(q);
                });
                m_Keys = new Keyframe[copy.Length];
                for (int i = 0; i < copy.Length; i++) m_Keys[i] = copy[order[i]];
            }
        }

        public int length { get { return m_Keys.Length; } }

        public float Evaluate(float time) {
            Keyframe[] k = m_Keys;
            if (k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            int last = k.Length - 1;
            if (time >= k[last].time) return k[last].value;

            int i = 0;
            while (i < last - 1 && time >= k[i + 1].time) i++;
            Keyframe a = k[i];
            Keyframe b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            // An infinite tangent makes a step: the value holds until the next key.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;

            double s = (time - a.time) / (double)dt;
            double s2 = s * s;
            double s3 = s2 * s;
            double h00 = 2.0 * s3 - 3.0 * s2 + 1.0;
            double h10 = s3 - 2.0 * s2 + s;
            double h01 = -2.0 * s3 + 3.0 * s2;
            double h11 = s3 - s2;
            return (float)(h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent);
        }

        // Straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
