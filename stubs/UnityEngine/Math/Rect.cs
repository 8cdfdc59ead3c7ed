// Stand-in for UnityEngine.Rect (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // 2D rectangle kept as its minimum corner and size.
    [Serializable]
    public struct Rect {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height) {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x {
            get { return m_XMin; }
            set { m_XMin = value; }
        }

        public float y {
            get { return m_YMin; }
            set { m_YMin = value; }
        }

        public float width {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public float height {
            get { return m_Height; }
            set { m_Height = value; }
        }

        // Moving one edge keeps the opposite edge where it is.
        public float xMin {
            get { return m_XMin; }
            set {
                float oldXMax = xMax;
                m_XMin = value;
                m_Width = oldXMax - m_XMin;
            }
        }

        public float yMin {
            get { return m_YMin; }
            set {
                float oldYMax = yMax;
                m_YMin = value;
                m_Height = oldYMax - m_YMin;
            }
        }

        public float xMax {
            get { return m_Width + m_XMin; }
            set { m_Width = value - m_XMin; }
        }

        public float yMax {
            get { return m_Height + m_YMin; }
            set { m_Height = value - m_YMin; }
        }
    }
}
