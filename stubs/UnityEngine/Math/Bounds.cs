// Stand-in for UnityEngine.Bounds (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // Axis-aligned box kept as centre and extents (half the size).
    [Serializable]
    public struct Bounds {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size {
            get { return m_Extents * 2f; }
            set { m_Extents = value * 0.5f; }
        }

        public Vector3 extents {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 min { get { return m_Center - m_Extents; } }

        public Vector3 max { get { return m_Center + m_Extents; } }

        public void SetMinMax(Vector3 min, Vector3 max) {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) {
            Vector3 lo = min;
            Vector3 hi = max;
            SetMinMax(
                new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        public void Encapsulate(Bounds bounds) {
            Encapsulate(bounds.m_Center - bounds.m_Extents);
            Encapsulate(bounds.m_Center + bounds.m_Extents);
        }

        public bool Contains(Vector3 point) {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x
                && point.y >= lo.y && point.y <= hi.y
                && point.z >= lo.z && point.z <= hi.z;
        }

        // Squared distance from the point to the box (zero inside).
        public float SqrDistance(Vector3 point) {
            Vector3 lo = min;
            Vector3 hi = max;
            float dx = Math.Max(0f, Math.Max(lo.x - point.x, point.x - hi.x));
            float dy = Math.Max(0f, Math.Max(lo.y - point.y, point.y - hi.y));
            float dz = Math.Max(0f, Math.Max(lo.z - point.z, point.z - hi.z));
            return dx * dx + dy * dy + dz * dz;
        }
    }
}
