// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TMP_TextInfo (the TextMeshPro package
// cannot be had here): a UI text element keeping its text and colour; its text info names the text
// component it describes. Nothing is laid out or drawn here.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    public class TMP_TextInfo {
        public TMP_Text textComponent;

        internal TMP_TextInfo(TMP_Text textComponent) {
            this.textComponent = textComponent;
        }
    }

    public abstract class TMP_Text : MaskableGraphic {
        [SerializeField]
        protected string m_text = string.Empty;
        private TMP_TextInfo m_TextInfo;

        public virtual string text {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_TextInfo textInfo {
            get {
                if (m_TextInfo == null) {
                    m_TextInfo = new TMP_TextInfo(this);
                }
                return m_TextInfo;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text {
    }
}
