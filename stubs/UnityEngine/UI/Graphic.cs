// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic and Image (the Unity UI package cannot be
// had here): UI elements on a RectTransform that keep their colour and, for an Image, how full it
// is (fillAmount, clamped to 0..1). Nothing is drawn here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour {
        [SerializeField]
        private Color m_Color = Color.white;

        public virtual Color color {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic {
    }

    public class Image : MaskableGraphic {
        [SerializeField]
        private float m_FillAmount = 1f;

        public float fillAmount {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
