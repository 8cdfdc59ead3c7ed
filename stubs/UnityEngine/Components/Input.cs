// Stand-in for UnityEngine's legacy Input manager and KeyCode (the Unity engine cannot be had
// here): there is no keyboard, mouse or joystick, so Input reports no input unless the host
// sets some through InputHost. As in Unity, a change the host makes is seen from the next frame
// on, and GetKeyDown/GetKeyUp (GetMouseButtonDown/Up, GetButtonDown/Up) are true during that one
// frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        RightApple = 309,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton2 = 332,
        JoystickButton3 = 333,
        JoystickButton4 = 334,
        JoystickButton5 = 335,
        JoystickButton6 = 336,
        JoystickButton7 = 337,
        JoystickButton8 = 338,
        JoystickButton9 = 339
    }

    /// <summary>
    /// Host-facing (no part of Unity's API): lets the host (player/, a test) press keys, mouse
    /// buttons and virtual buttons, move the mouse and set axes for the legacy Input manager.
    /// </summary>
    public static class InputHost {
        public static void SetKey(KeyCode key, bool down) {
            Input.SetState("key:" + (int)key, down);
        }

        public static void SetMouseButton(int button, bool down) {
            Input.SetState("mouse:" + button, down);
        }

        public static void SetButton(string buttonName, bool down) {
            Input.SetState("button:" + buttonName, down);
        }

        public static void SetAxis(string axisName, float value) {
            lock (Input.s_Lock) {
                Input.s_Axes[axisName] = value;
            }
        }

        public static Vector3 mousePosition {
            get { return Input.mousePosition; }
            set { lock (Input.s_Lock) { Input.s_MousePosition = value; } }
        }

        public static Vector2 mouseScrollDelta {
            get { return Input.mouseScrollDelta; }
            set { lock (Input.s_Lock) { Input.s_MouseScrollDelta = value; } }
        }

        /// <summary>Releases everything and clears the axes.</summary>
        public static void Reset() {
            lock (Input.s_Lock) {
                Input.s_States.Clear();
                Input.s_Axes.Clear();
                Input.s_MousePosition = Vector3.zero;
                Input.s_MouseScrollDelta = Vector2.zero;
            }
        }
    }

    public static class Input {
        // The state of one key or button: what the host last set, and from which frame it shows.
        internal sealed class ButtonState {
            public bool previous;
            public bool current;
            public int visibleFrom;
        }

        internal static readonly object s_Lock = new object();
        internal static readonly Dictionary<string, ButtonState> s_States = new Dictionary<string, ButtonState>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_MouseScrollDelta;

        internal static void SetState(string id, bool down) {
            lock (s_Lock) {
                ButtonState state;
                if (!s_States.TryGetValue(id, out state)) {
                    state = new ButtonState();
                    s_States[id] = state;
                }
                int frame = Time.frameCount;
                // What the scripts see now stays the "before" of this change.
                state.previous = frame >= state.visibleFrom ? state.current : state.previous;
                state.current = down;
                state.visibleFrom = frame + 1;
            }
        }

        private static bool Held(string id) {
            lock (s_Lock) {
                ButtonState state;
                if (!s_States.TryGetValue(id, out state)) {
                    return false;
                }
                return Time.frameCount >= state.visibleFrom ? state.current : state.previous;
            }
        }

        private static bool Changed(string id, bool toDown) {
            lock (s_Lock) {
                ButtonState state;
                if (!s_States.TryGetValue(id, out state)) {
                    return false;
                }
                return Time.frameCount == state.visibleFrom && state.current == toDown && state.previous != toDown;
            }
        }

        public static bool GetKey(KeyCode key) { return Held("key:" + (int)key); }
        public static bool GetKeyDown(KeyCode key) { return Changed("key:" + (int)key, true); }
        public static bool GetKeyUp(KeyCode key) { return Changed("key:" + (int)key, false); }

        public static bool GetMouseButton(int button) { return Held("mouse:" + button); }
        public static bool GetMouseButtonDown(int button) { return Changed("mouse:" + button, true); }
        public static bool GetMouseButtonUp(int button) { return Changed("mouse:" + button, false); }

        public static bool GetButton(string buttonName) { return Held("button:" + buttonName); }
        public static bool GetButtonDown(string buttonName) { return Changed("button:" + buttonName, true); }
        public static bool GetButtonUp(string buttonName) { return Changed("button:" + buttonName, false); }

        public static float GetAxis(string axisName) {
            lock (s_Lock) {
                float value;
                return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
            }
        }

        public static float GetAxisRaw(string axisName) {
            float value = GetAxis(axisName);
            return value > 0f ? 1f : value < 0f ? -1f : 0f;
        }

        public static Vector3 mousePosition { get { lock (s_Lock) { return s_MousePosition; } } }
        public static Vector2 mouseScrollDelta { get { lock (s_Lock) { return s_MouseScrollDelta; } } }
        public static bool mousePresent { get { return false; } }
        public static bool touchSupported { get { return false; } }
        public static int touchCount { get { return 0; } }
        public static string inputString { get { return ""; } }
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static bool anyKey {
            get {
                lock (s_Lock) {
                    foreach (KeyValuePair<string, ButtonState> pair in s_States) {
                        if (!pair.Key.StartsWith("button:", StringComparison.Ordinal) && Held(pair.Key)) {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public static bool anyKeyDown {
            get {
                lock (s_Lock) {
                    foreach (KeyValuePair<string, ButtonState> pair in s_States) {
                        if (!pair.Key.StartsWith("button:", StringComparison.Ordinal) && Changed(pair.Key, true)) {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public static string[] GetJoystickNames() {
            return new string[0];
        }

        public static void ResetInputAxes() {
            lock (s_Lock) {
                s_Axes.Clear();
            }
        }
    }
}
