// Stand-in for UnityEngine's immediate-mode GUI: GUI, GUILayout, GUILayoutUtility, GUIUtility,
// GUIStyle, GUIStyleState, GUISkin, GUIContent, GUILayoutOption and their enums (the Unity engine
// cannot be had here). Nothing is drawn and no GUI events arrive: controls return what they were
// given (a toggle its value, a slider its value, a text field its text), buttons are never
// clicked, layout rectangles are empty; styles, colours and the skin keep what is set on them.
// The host (a test, standing in for the user at the screen) can click through GUIHost: a click
// queued for a text is taken by the next GUILayout button or toggle drawn with that text; and it
// can read what was drawn: the labels' text and the textures, kept until GUIHost.Clear.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {
    public enum TextAnchor {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum FocusType {
        Keyboard = 1,
        Passive = 2
    }

    public class GUIContent {
        private static readonly GUIContent s_None = new GUIContent("");

        public GUIContent() : this("", null, "") {
        }

        public GUIContent(string text) : this(text, null, "") {
        }

        public GUIContent(string text, Texture image, string tooltip) {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public static GUIContent none { get { return s_None; } }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
    }

    public class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        public Texture2D[] scaledBackgrounds { get; set; } = new Texture2D[0];
    }

    public class GUIStyle {
        private static GUIStyle s_None;

        public GUIStyle() {
            name = "";
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            focused = new GUIStyleState();
            onNormal = new GUIStyleState();
            onHover = new GUIStyleState();
            onActive = new GUIStyleState();
            onFocused = new GUIStyleState();
            border = new RectOffset();
            margin = new RectOffset();
            padding = new RectOffset();
            overflow = new RectOffset();
        }

        /// <summary>A copy of another style (its states and offsets are copied, not shared).</summary>
        public GUIStyle(GUIStyle other) : this() {
            if (other == null) {
                return;
            }
            name = other.name;
            normal = CopyState(other.normal);
            hover = CopyState(other.hover);
            active = CopyState(other.active);
            focused = CopyState(other.focused);
            onNormal = CopyState(other.onNormal);
            onHover = CopyState(other.onHover);
            onActive = CopyState(other.onActive);
            onFocused = CopyState(other.onFocused);
            border = CopyOffset(other.border);
            margin = CopyOffset(other.margin);
            padding = CopyOffset(other.padding);
            overflow = CopyOffset(other.overflow);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        private static GUIStyleState CopyState(GUIStyleState s) {
            GUIStyleState copy = new GUIStyleState();
            copy.background = s.background;
            copy.textColor = s.textColor;
            copy.scaledBackgrounds = (Texture2D[])s.scaledBackgrounds.Clone();
            return copy;
        }

        private static RectOffset CopyOffset(RectOffset o) {
            return new RectOffset(o.left, o.right, o.top, o.bottom);
        }

        /// <summary>The skin's style of that name (as the engine converts a string to a style).</summary>
        public static implicit operator GUIStyle(string str) {
            GUIStyle style = GUI.skin.FindStyle(str);
            if (style == null) {
                Debug.LogError("Unable to find style '" + str + "' in skin '" + GUI.skin.name + "'");
                return none;
            }
            return style;
        }

        public static GUIStyle none {
            get {
                if (s_None == null) {
                    s_None = new GUIStyle();
                }
                return s_None;
            }
        }

        public string name { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public GUIStyleState onNormal { get; set; }
        public GUIStyleState onHover { get; set; }
        public GUIStyleState onActive { get; set; }
        public GUIStyleState onFocused { get; set; }
        public RectOffset border { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset overflow { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public float lineHeight { get { return fontSize > 0 ? fontSize * 1.15f : 15f; } }

        public override string ToString() {
            return "GUIStyle '" + name + "'";
        }
    }

    public sealed class GUISkin : ScriptableObject {
        private readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public GUISkin() {
            box = Named("box");
            button = Named("button");
            toggle = Named("toggle");
            label = Named("label");
            textField = Named("textfield");
            textArea = Named("textarea");
            window = Named("window");
            horizontalSlider = Named("horizontalslider");
            horizontalSliderThumb = Named("horizontalsliderthumb");
            verticalSlider = Named("verticalslider");
            verticalSliderThumb = Named("verticalsliderthumb");
            horizontalScrollbar = Named("horizontalscrollbar");
            verticalScrollbar = Named("verticalscrollbar");
            scrollView = Named("scrollview");
            customStyles = new GUIStyle[0];
        }

        private GUIStyle Named(string styleName) {
            GUIStyle style = new GUIStyle();
            style.name = styleName;
            m_Styles[styleName] = style;
            return style;
        }

        public GUIStyle box { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
        public GUIStyle verticalSlider { get; set; }
        public GUIStyle verticalSliderThumb { get; set; }
        public GUIStyle horizontalScrollbar { get; set; }
        public GUIStyle verticalScrollbar { get; set; }
        public GUIStyle scrollView { get; set; }
        public GUIStyle[] customStyles { get; set; }

        /// <summary>A built-in or custom style by name, ignoring case; null if there is none.</summary>
        public GUIStyle FindStyle(string styleName) {
            if (styleName == null) {
                return null;
            }
            switch (styleName.ToLowerInvariant()) {
                case "box": return box;
                case "button": return button;
                case "toggle": return toggle;
                case "label": return label;
                case "textfield": return textField;
                case "textarea": return textArea;
                case "window": return window;
                case "horizontalslider": return horizontalSlider;
                case "horizontalsliderthumb": return horizontalSliderThumb;
                case "verticalslider": return verticalSlider;
                case "verticalsliderthumb": return verticalSliderThumb;
                case "horizontalscrollbar": return horizontalScrollbar;
                case "verticalscrollbar": return verticalScrollbar;
                case "scrollview": return scrollView;
            }
            if (customStyles != null) {
                foreach (GUIStyle style in customStyles) {
                    if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase)) {
                        return style;
                    }
                }
            }
            return null;
        }
    }

    public sealed class GUILayoutOption {
    }

    public static class GUI {
        private static GUISkin s_Skin;

        /// <summary>The built-in skin unless one was set.</summary>
        public static GUISkin skin {
            get {
                if (s_Skin == null) {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                    s_Skin.name = "GameSkin";
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }

        public static void Label(Rect position, string text) { GUIHost.s_Labels.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { GUIHost.s_Labels.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { GUIHost.s_Textures.Add(image); }

        public static string TextField(Rect position, string text) { return text; }

        internal static float SliderValue(float value, float start, float end) {
            return Mathf.Clamp(value, Math.Min(start, end), Math.Max(start, end));
        }
    }

    public static class GUILayout {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { GUIHost.s_Labels.Add(text); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { GUIHost.s_Labels.Add(content.text); }

        /// <summary>Pressed only when the host clicked this text (GUIHost.Click).</summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return GUIHost.TakeClick(text); }

        /// <summary>Flips only when the host clicked this text (GUIHost.Click).</summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUIHost.TakeClick(text) ? !value : value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUIHost.TakeClick(text) ? !value : value; }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.SliderValue(value, leftValue, rightValue); }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    // The host's side of the GUI (a test standing in for the user): clicks on controls by their
    // text, and what was drawn.
    public static class GUIHost {
        private static readonly List<string> s_Clicks = new List<string>();
        internal static readonly List<string> s_Labels = new List<string>();
        internal static readonly List<Texture> s_Textures = new List<Texture>();

        /// <summary>The next button or toggle drawn with this text is clicked once.</summary>
        public static void Click(string text) { s_Clicks.Add(text); }

        /// <summary>The text of every label drawn since Clear, in order.</summary>
        public static IList<string> Labels { get { return s_Labels.AsReadOnly(); } }

        /// <summary>Every texture drawn since Clear, in order.</summary>
        public static IList<Texture> Textures { get { return s_Textures.AsReadOnly(); } }

        /// <summary>Forgets the clicks not yet taken and what was drawn.</summary>
        public static void Clear() {
            s_Clicks.Clear();
            s_Labels.Clear();
            s_Textures.Clear();
        }

        internal static bool TakeClick(string text) {
            return s_Clicks.Remove(text);
        }
    }

    public static class GUILayoutUtility {
        /// <summary>No layout is computed here: an empty rectangle.</summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return new Rect(0f, 0f, 0f, 0f); }
    }

    public static class GUIUtility {
        private static int s_NextControlId;

        /// <summary>A fresh positive id per control (no GUI event pass resets them here).</summary>
        public static int GetControlID(int hint, FocusType focusType, Rect rect) {
            return Interlocked.Increment(ref s_NextControlId);
        }

        /// <summary>The control with keyboard focus; none (0) since no input reaches the GUI.</summary>
        public static int keyboardControl { get; set; }
    }
}
