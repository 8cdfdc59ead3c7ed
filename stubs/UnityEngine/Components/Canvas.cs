// Stand-in for UnityEngine's Canvas and RenderMode (the Unity engine cannot be had here): the root
// of a UI, keeping its render mode, its camera and the scale a CanvasScaler gives it. Nothing is
// drawn here.

namespace UnityEngine {
    public enum RenderMode {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour {
        [SerializeField]
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField]
        private Camera m_Camera;
        private float m_ScaleFactor = 1f;
        private float m_ReferencePixelsPerUnit = 100f;

        public RenderMode renderMode {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public Camera worldCamera {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float scaleFactor {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public float referencePixelsPerUnit {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }
    }
}
