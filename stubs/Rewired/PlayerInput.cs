// Stand-in for more of Rewired's Player input API (the Rewired input library cannot be had here),
// over the action values the host sets (see ReInput.cs): GetAxisRaw and GetAxis2D read the values as
// they are (nothing is smoothed here); GetNegativeButtonDown is true during the one frame an action's
// value became negative; GetButtonRepeating (GetNegativeButtonRepeating for the negative side) is
// true on the frame of the press and then, while it is held, once after RepeatDelay seconds and then
// every 1/RepeatRate seconds of unscaled time. Input event delegates are called in the Update loop
// of every frame in which their event happened to their action, by an object the first
// AddInputEventDelegate creates ("Rewired Input Manager", kept across scene loads, as
// Rewired's own input manager object is). An action whose every element map the player has is
// disabled (see ControllerMap) reads as not pressed; an action in no map reads as the host set it.
// GetButtonSinglePressDown is true during the one frame in which DoublePressTime (unscaled) has passed
// since a press that had no other press within DoublePressTime before or after it; the presses are
// noted each frame by that same object, which the first call creates (and by the call itself).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
    public enum UpdateLoopType {
        Update
    }

    public enum InputActionEventType {
        ButtonJustPressed,
        ButtonJustReleased
    }

    // What an input event delegate is given (the game's delegates read nothing from it).
    public struct InputActionEventData {
    }

    public partial class Player {
        internal const float RepeatDelay = 0.5f;
        internal const float RepeatRate = 10f;
        internal const float DoublePressTime = 0.3f;

        private sealed class RepeatState {
            public float nextTime;
            public int firedFrame = -1;
        }

        private sealed class InputEventDelegate {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public InputActionEventType eventType;
            public string actionName;
        }

        private readonly Dictionary<int, RepeatState> m_Repeats = new Dictionary<int, RepeatState>();
        // Per action: the unscaled times of its recent presses, and the frame of the last one noted.
        private readonly Dictionary<int, List<float>> m_PressTimes = new Dictionary<int, List<float>>();
        private readonly Dictionary<int, int> m_PressNotedFrame = new Dictionary<int, int>();
        private readonly List<InputEventDelegate> m_InputEvents = new List<InputEventDelegate>();
        private ControllerHelper m_Controllers;

        public ControllerHelper controllers {
            get {
                lock (ReInput.s_Lock) {
                    if (m_Controllers == null) {
                        m_Controllers = new ControllerHelper(this);
                    }
                    return m_Controllers;
                }
            }
        }

        private bool MapsAllow(int actionId) {
            return m_Controllers == null || m_Controllers.maps.Allows(actionId);
        }

        public float GetAxisRaw(string actionName) {
            return GetAxis(actionName);
        }

        public Vector2 GetAxis2D(string xActionName, string yActionName) {
            return new Vector2(GetAxis(xActionName), GetAxis(yActionName));
        }

        public bool GetNegativeButtonDown(int actionId) {
            lock (ReInput.s_Lock) {
                ActionState state;
                if (!m_Actions.TryGetValue(actionId, out state) || Time.frameCount != state.visibleFrom || !MapsAllow(actionId)) {
                    return false;
                }
                return state.current < 0f && !(state.previous < 0f);
            }
        }

        public bool GetNegativeButtonDown(string actionName) {
            return GetNegativeButtonDown(ReInput.ActionId(actionName));
        }

        public bool GetButtonRepeating(int actionId) {
            return Repeating(actionId, false);
        }

        public bool GetNegativeButtonRepeating(int actionId) {
            return Repeating(actionId, true);
        }

        private bool Repeating(int actionId, bool negative) {
            bool down = negative ? GetNegativeButtonDown(actionId) : GetButtonDown(actionId);
            float value = GetAxis(actionId);
            bool held = negative ? value < 0f : value > 0f;
            int key = negative ? ~actionId : actionId;
            lock (ReInput.s_Lock) {
                RepeatState repeat;
                m_Repeats.TryGetValue(key, out repeat);
                if (down) {
                    if (repeat == null) {
                        repeat = new RepeatState();
                        m_Repeats[key] = repeat;
                    }
                    repeat.nextTime = Time.unscaledTime + RepeatDelay;
                    repeat.firedFrame = Time.frameCount;
                    return true;
                }
                if (!held) {
                    m_Repeats.Remove(key);
                    return false;
                }
                if (repeat == null) {
                    // Held since before anyone asked: the repeats count from now.
                    repeat = new RepeatState();
                    repeat.nextTime = Time.unscaledTime + RepeatDelay;
                    m_Repeats[key] = repeat;
                    return false;
                }
                if (repeat.firedFrame == Time.frameCount) {
                    return true;
                }
                if (Time.unscaledTime >= repeat.nextTime) {
                    repeat.nextTime += 1f / RepeatRate;
                    if (repeat.nextTime < Time.unscaledTime) {
                        repeat.nextTime = Time.unscaledTime + 1f / RepeatRate;
                    }
                    repeat.firedFrame = Time.frameCount;
                    return true;
                }
                return false;
            }
        }

        public bool GetButtonSinglePressDown(string actionName) {
            ReInput.EnsureInputEventDispatcher();
            int actionId = ReInput.ActionId(actionName);
            lock (ReInput.s_Lock) {
                ActionState state;
                if (m_Actions.TryGetValue(actionId, out state)) {
                    NotePress(actionId, state);
                }
                List<float> times;
                if (!MapsAllow(actionId) || !m_PressTimes.TryGetValue(actionId, out times)) {
                    return false;
                }
                float now = Time.unscaledTime;
                float before = now - Time.unscaledDeltaTime;
                for (int i = 0; i < times.Count; i++) {
                    float expires = times[i] + DoublePressTime;
                    if (expires > now || expires <= before) {
                        continue;
                    }
                    bool pairedBefore = i > 0 && times[i] - times[i - 1] <= DoublePressTime;
                    bool pairedAfter = i + 1 < times.Count && times[i + 1] - times[i] <= DoublePressTime;
                    if (!pairedBefore && !pairedAfter) {
                        return true;
                    }
                }
                return false;
            }
        }

        // Notes the press that became visible this frame (once), and forgets presses too old to
        // matter.
        private void NotePress(int actionId, ActionState state) {
            int frame = Time.frameCount;
            if (frame != state.visibleFrom || !(state.current > 0f) || state.previous > 0f) {
                return;
            }
            int noted;
            if (m_PressNotedFrame.TryGetValue(actionId, out noted) && noted == frame) {
                return;
            }
            m_PressNotedFrame[actionId] = frame;
            List<float> times;
            if (!m_PressTimes.TryGetValue(actionId, out times)) {
                times = new List<float>();
                m_PressTimes[actionId] = times;
            }
            float now = Time.unscaledTime;
            times.RemoveAll(time => time < now - 3f * DoublePressTime);
            times.Add(now);
        }

        internal void NotePresses() {
            lock (ReInput.s_Lock) {
                foreach (KeyValuePair<int, ActionState> action in m_Actions) {
                    NotePress(action.Key, action.Value);
                }
            }
        }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName) {
            if (callback == null) {
                return;
            }
            InputEventDelegate entry = new InputEventDelegate();
            entry.callback = callback;
            entry.updateLoop = updateLoop;
            entry.eventType = eventType;
            entry.actionName = actionName;
            lock (ReInput.s_Lock) {
                m_InputEvents.Add(entry);
            }
            ReInput.EnsureInputEventDispatcher();
        }

        // Removes every registration of that callback.
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback) {
            lock (ReInput.s_Lock) {
                m_InputEvents.RemoveAll(entry => entry.callback == callback);
            }
        }

        internal void DispatchInputEvents(UpdateLoopType updateLoop) {
            InputEventDelegate[] entries;
            lock (ReInput.s_Lock) {
                entries = m_InputEvents.ToArray();
            }
            foreach (InputEventDelegate entry in entries) {
                if (entry.updateLoop != updateLoop) {
                    continue;
                }
                lock (ReInput.s_Lock) {
                    // Removed by an earlier callback of this frame.
                    if (!m_InputEvents.Contains(entry)) {
                        continue;
                    }
                }
                int actionId = ReInput.ActionId(entry.actionName);
                bool happened = entry.eventType == InputActionEventType.ButtonJustPressed ? GetButtonDown(actionId) : GetButtonUp(actionId);
                if (!happened) {
                    continue;
                }
                try {
                    entry.callback(new InputActionEventData());
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }

    public static partial class ReInput {
        private static InputEventDispatcher s_Dispatcher;

        internal static void EnsureInputEventDispatcher() {
            if (s_Dispatcher != null) {
                return;
            }
            GameObject manager = new GameObject("Rewired Input Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            s_Dispatcher = manager.AddComponent<InputEventDispatcher>();
        }

        internal static void DispatchInputEvents(UpdateLoopType updateLoop) {
            foreach (Player player in players.GetPlayers(true)) {
                player.NotePresses();
                player.DispatchInputEvents(updateLoop);
            }
        }
    }

    internal sealed class InputEventDispatcher : MonoBehaviour {
        private void Update() {
            ReInput.DispatchInputEvents(UpdateLoopType.Update);
        }
    }
}
