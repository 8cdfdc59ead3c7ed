// Stand-in for UnityEngine.UI's CanvasScaler (the Unity UI package cannot be had here): each frame
// (and when enabled) it sets its Canvas's scale factor and reference pixels per unit. With a
// constant pixel size the scale factor is its own; scaling with the screen size compares the
// screen (Screen.width x Screen.height) with the reference resolution: matching blends the width
// and height ratios in log2 space by matchWidthOrHeight (0 width, 1 height), expanding takes the
// smaller ratio and shrinking the larger. Disabling puts the canvas back to a scale of 1.

namespace UnityEngine.UI {
    [RequireComponent(typeof(Canvas))]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class CanvasScaler : EventSystems.UIBehaviour {
        public enum ScaleMode {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public enum ScreenMatchMode {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField]
        protected float m_ScaleFactor = 1f;
        [SerializeField]
        protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField]
        protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField]
        protected float m_MatchWidthOrHeight;

        private Canvas m_Canvas;

        protected override void OnEnable() {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable() {
            SetScaleFactor(1f);
            SetReferencePixelsPerUnit(100f);
            base.OnDisable();
        }

        protected virtual void Update() {
            Handle();
        }

        protected virtual void Handle() {
            if (m_Canvas == null) {
                return;
            }
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) {
                HandleScaleWithScreenSize();
            } else {
                SetScaleFactor(m_ScaleFactor);
                SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
            }
        }

        protected virtual void HandleScaleWithScreenSize() {
            float widthRatio = Screen.width / m_ReferenceResolution.x;
            float heightRatio = Screen.height / m_ReferenceResolution.y;
            float scale = 1f;
            switch (m_ScreenMatchMode) {
                case ScreenMatchMode.MatchWidthOrHeight:
                    scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(widthRatio, 2f), Mathf.Log(heightRatio, 2f), m_MatchWidthOrHeight));
                    break;
                case ScreenMatchMode.Expand:
                    scale = Mathf.Min(widthRatio, heightRatio);
                    break;
                case ScreenMatchMode.Shrink:
                    scale = Mathf.Max(widthRatio, heightRatio);
                    break;
            }
            SetScaleFactor(scale);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected void SetScaleFactor(float scaleFactor) {
            if (m_Canvas != null) {
                m_Canvas.scaleFactor = scaleFactor;
            }
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit) {
            if (m_Canvas != null) {
                m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
            }
        }
    }
}
