// Stand-in for UnityEngine.Ray (the Unity engine cannot be had here): the members this project calls.

namespace UnityEngine {
    // A half line; the direction is always kept normalised.
    public struct Ray {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin {
            get { return m_Origin; }
            set { m_Origin = value; }
        }

        public Vector3 direction {
            get { return m_Direction; }
            set { m_Direction = value.normalized; }
        }
    }
}
