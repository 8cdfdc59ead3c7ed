// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientMode (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    public enum GradientMode {
        Blend = 0
    }

    [Serializable]
    public struct GradientColorKey {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) {
            this.color = col;
            this.time = time;
        }
    }

    // Colour over [0, 1] from colour keys. The project sets no alpha keys, so alpha stays at its
    // default of 1 everywhere, as in a new Unity gradient.
    [Serializable]
    public class Gradient {
        private GradientColorKey[] m_ColorKeys = new[] {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        public GradientMode mode { get; set; }

        // A copy of the keys, ordered by time.
        public GradientColorKey[] colorKeys {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set {
                var copy = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                var order = new int[copy.Length];
                for (int i = 0; i < copy.Length; i++) order[i] = i;
                Array.Sort(order, (p, q) => {
                    int c = copy[p].time.CompareTo(copy[q].time);
                    return c != 0 ? c : p.CompareTo(q);
                });
                m_ColorKeys = new GradientColorKey[copy.Length];
                for (int i = 0; i < copy.Length; i++) m_ColorKeys[i] = copy[order[i]];
            }
        }

        public Color Evaluate(float time) {
            GradientColorKey[] k = m_ColorKeys;
            Color c;
            if (k.Length == 0) {
                c = Color.white;
            } else if (time <= k[0].time) {
                c = k[0].color;
            } else if (time >= k[k.Length - 1].time) {
                c = k[k.Length - 1].color;
            } else {
                int i = 0;
                while (time > k[i + 1].time) i++;
                // k[i].time < time <= k[i + 1].time
                float span = k[i + 1].time - k[i].time;
                float t = span > 0f ? (time - k[i].time) / span : 1f;
                c = Color.Lerp(k[i].color, k[i + 1].color, t);
            }
            c.a = 1f;
            return c;
        }
    }
}
