// Stand-in for Rewired's controllers and maps (the Rewired input library cannot be had here): the
// keyboards, mice and joysticks the host connects (ReInputHost.ConnectController, which raises
// ReInput.ControllerConnectedEvent; DisconnectController raises ControllerDisconnectedEvent and takes
// the controller from every player), their buttons and axes as the host sets them (seen from the next
// frame, as actions are), and which player has which controller. The controller whose element the
// host last set to a non-zero value is the last active one, for ReInput.controllers and for each
// player that has it; the last-active-changed delegates are called when it changes, at once. A player's
// controller maps (made by the host, ReInputHost.AddMap) belong to a category and hold element maps
// for actions; the game switches element maps on and off, and an action all of whose element maps in
// the player's maps are off reads as not pressed (see PlayerInput.cs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
    public enum ControllerType {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    // A button's or axis's value as the host set it, seen from the next frame on.
    internal sealed class ElementState {
        private float m_Previous;
        private float m_Current;
        private int m_VisibleFrom;

        public float value {
            get { return Time.frameCount >= m_VisibleFrom ? m_Current : m_Previous; }
        }

        // The change that became visible this frame.
        public float delta {
            get { return Time.frameCount == m_VisibleFrom ? m_Current - m_Previous : 0f; }
        }

        public void Set(float newValue) {
            m_Previous = value;
            m_Current = newValue;
            m_VisibleFrom = Time.frameCount + 1;
        }
    }

    public abstract class Controller {
        public sealed class Axis {
            internal readonly ElementState m_State = new ElementState();

            public float value {
                get { lock (ReInput.s_Lock) { return m_State.value; } }
            }

            public float valueDelta {
                get { lock (ReInput.s_Lock) { return m_State.delta; } }
            }
        }

        internal readonly List<ElementState> m_Buttons = new List<ElementState>();

        internal Controller(ControllerType type, int id, string name, string hardwareName) {
            this.type = type;
            this.id = id;
            this.name = name;
            this.hardwareName = hardwareName;
        }

        public ControllerType type { get; private set; }

        public int id { get; private set; }

        public string name { get; private set; }

        public string hardwareName { get; private set; }

        // True while any of its buttons is held.
        public bool GetAnyButton() {
            lock (ReInput.s_Lock) {
                foreach (ElementState button in m_Buttons) {
                    if (button.value > 0f) {
                        return true;
                    }
                }
                return false;
            }
        }

        internal ElementState Button(int index) {
            while (m_Buttons.Count <= index) {
                m_Buttons.Add(new ElementState());
            }
            return m_Buttons[index];
        }
    }

    public abstract class ControllerWithAxes : Controller {
        private readonly List<Axis> m_Axes = new List<Axis>();

        internal ControllerWithAxes(ControllerType type, int id, string name, string hardwareName)
            : base(type, id, name, hardwareName) {
        }

        public IList<Axis> Axes {
            get { lock (ReInput.s_Lock) { return m_Axes.ToArray(); } }
        }

        internal Axis AxisAt(int index) {
            while (m_Axes.Count <= index) {
                m_Axes.Add(new Axis());
            }
            return m_Axes[index];
        }
    }

    public sealed class Keyboard : Controller {
        internal Keyboard(int id, string name, string hardwareName) : base(ControllerType.Keyboard, id, name, hardwareName) {
        }
    }

    public sealed class Mouse : ControllerWithAxes {
        internal Mouse(int id, string name, string hardwareName) : base(ControllerType.Mouse, id, name, hardwareName) {
        }
    }

    public sealed class Joystick : ControllerWithAxes {
        internal Joystick(int id, string name, string hardwareName, Guid hardwareTypeGuid)
            : base(ControllerType.Joystick, id, name, hardwareName) {
            this.hardwareTypeGuid = hardwareTypeGuid;
        }

        // Which model of joystick it is (its hardware map's GUID).
        public Guid hardwareTypeGuid { get; private set; }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs {
        internal ControllerStatusChangedEventArgs(Controller controller) {
            controllerId = controller.id;
            controllerType = controller.type;
        }

        public int controllerId { get; private set; }

        public ControllerType controllerType { get; private set; }
    }

    public sealed class ActionElementMap {
        internal ActionElementMap(int actionId) {
            this.actionId = actionId;
            enabled = true;
        }

        internal int actionId { get; private set; }

        public bool enabled { get; set; }
    }

    public sealed class ControllerMap {
        private readonly List<ActionElementMap> m_Maps = new List<ActionElementMap>();

        internal ControllerMap(string categoryName, IEnumerable<int> actionIds) {
            this.categoryName = categoryName;
            foreach (int actionId in actionIds) {
                m_Maps.Add(new ActionElementMap(actionId));
            }
        }

        internal string categoryName { get; private set; }

        public IEnumerable<ActionElementMap> AllMaps {
            get { return m_Maps.ToArray(); }
        }

        internal IEnumerable<ActionElementMap> MapsOf(int actionId) {
            foreach (ActionElementMap map in m_Maps) {
                if (map.actionId == actionId) {
                    yield return map;
                }
            }
        }
    }

    public static partial class ReInput {
        internal static readonly ControllerHelper s_Controllers = new ControllerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static ControllerHelper controllers {
            get { return s_Controllers; }
        }

        internal static void RaiseControllerConnected(Controller controller) {
            Action<ControllerStatusChangedEventArgs> handler = ControllerConnectedEvent;
            if (handler != null) {
                handler(new ControllerStatusChangedEventArgs(controller));
            }
        }

        internal static void RaiseControllerDisconnected(Controller controller) {
            Action<ControllerStatusChangedEventArgs> handler = ControllerDisconnectedEvent;
            if (handler != null) {
                handler(new ControllerStatusChangedEventArgs(controller));
            }
        }

        // No controllers, no connect/disconnect listeners (ReInputHost.Reset).
        internal static void ResetControllers() {
            lock (s_Lock) {
                s_Controllers.m_Controllers.Clear();
                s_Controllers.m_LastActive = null;
                s_Controllers.m_Changed.Clear();
                s_Controllers.m_NextIds.Clear();
            }
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public sealed class ControllerHelper {
            internal readonly List<Controller> m_Controllers = new List<Controller>();
            internal readonly List<Action<Controller>> m_Changed = new List<Action<Controller>>();
            internal readonly Dictionary<ControllerType, int> m_NextIds = new Dictionary<ControllerType, int>();
            internal Controller m_LastActive;

            public IList<Controller> Controllers {
                get { lock (s_Lock) { return m_Controllers.ToArray(); } }
            }

            public IList<Joystick> Joysticks {
                get {
                    lock (s_Lock) {
                        List<Joystick> joysticks = new List<Joystick>();
                        foreach (Controller controller in m_Controllers) {
                            if (controller is Joystick) {
                                joysticks.Add((Joystick)controller);
                            }
                        }
                        return joysticks.ToArray();
                    }
                }
            }

            public Controller GetController(ControllerType controllerType, int controllerId) {
                lock (s_Lock) {
                    foreach (Controller controller in m_Controllers) {
                        if (controller.type == controllerType && controller.id == controllerId) {
                            return controller;
                        }
                    }
                    return null;
                }
            }

            public Controller GetLastActiveController() {
                lock (s_Lock) {
                    return m_LastActive;
                }
            }

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback) {
                if (callback == null) {
                    return;
                }
                lock (s_Lock) {
                    m_Changed.Add(callback);
                }
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Controller> callback) {
                lock (s_Lock) {
                    m_Changed.RemoveAll(registered => registered == callback);
                }
            }
        }
    }

    public partial class Player {
        public sealed class ControllerHelper {
            private readonly Player m_Player;
            private readonly MapHelper m_Maps = new MapHelper();
            internal readonly List<Controller> m_Controllers = new List<Controller>();
            internal readonly List<Action<Player, Controller>> m_Changed = new List<Action<Player, Controller>>();
            internal Controller m_LastActive;

            internal ControllerHelper(Player player) {
                m_Player = player;
            }

            public MapHelper maps {
                get { return m_Maps; }
            }

            // Whether the player has a mouse; set true it is given the first connected mouse, set
            // false its mice are taken away.
            public bool hasMouse {
                get { return Has(ControllerType.Mouse); }
                set { SetHas(ControllerType.Mouse, value); }
            }

            // As hasMouse, for keyboards.
            public bool hasKeyboard {
                get { return Has(ControllerType.Keyboard); }
                set { SetHas(ControllerType.Keyboard, value); }
            }

            private bool Has(ControllerType type) {
                lock (ReInput.s_Lock) {
                    return m_Controllers.Exists(controller => controller.type == type);
                }
            }

            private void SetHas(ControllerType type, bool value) {
                lock (ReInput.s_Lock) {
                    if (!value) {
                        m_Controllers.RemoveAll(controller => controller.type == type);
                        return;
                    }
                    if (Has(type)) {
                        return;
                    }
                    Controller first = ReInput.s_Controllers.m_Controllers.Find(controller => controller.type == type);
                    if (first != null) {
                        m_Controllers.Add(first);
                    }
                }
            }

            // Gives the player the controller; with removeFromOtherPlayers the other players
            // (the System player too) lose it.
            public void AddController(Controller controller, bool removeFromOtherPlayers) {
                if (controller == null) {
                    return;
                }
                lock (ReInput.s_Lock) {
                    if (removeFromOtherPlayers) {
                        foreach (Player other in ReInput.players.GetPlayers(true)) {
                            if (other != m_Player && other.m_Controllers != null) {
                                other.m_Controllers.m_Controllers.Remove(controller);
                            }
                        }
                    }
                    if (!m_Controllers.Contains(controller)) {
                        m_Controllers.Add(controller);
                    }
                }
            }

            public Controller GetLastActiveController() {
                lock (ReInput.s_Lock) {
                    return m_LastActive;
                }
            }

            public void AddLastActiveControllerChangedDelegate(Action<Player, Controller> callback) {
                if (callback == null) {
                    return;
                }
                lock (ReInput.s_Lock) {
                    m_Changed.Add(callback);
                }
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Player, Controller> callback) {
                lock (ReInput.s_Lock) {
                    m_Changed.RemoveAll(registered => registered == callback);
                }
            }

            public sealed class MapHelper {
                internal readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

                public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName) {
                    lock (ReInput.s_Lock) {
                        return m_Maps.FindAll(map => map.categoryName == categoryName).ToArray();
                    }
                }

                // False when the action is in some map and every element map for it is off.
                internal bool Allows(int actionId) {
                    bool mapped = false;
                    foreach (ControllerMap map in m_Maps) {
                        foreach (ActionElementMap element in map.MapsOf(actionId)) {
                            if (element.enabled) {
                                return true;
                            }
                            mapped = true;
                        }
                    }
                    return !mapped;
                }
            }
        }
    }

    public static partial class ReInputHost {
        // A new keyboard, mouse or joystick (ids count up per type from 0); raises
        // ReInput.ControllerConnectedEvent. No player has it yet.
        public static Controller ConnectController(ControllerType type, string name, string hardwareName = null, Guid hardwareTypeGuid = default(Guid)) {
            Controller controller;
            lock (ReInput.s_Lock) {
                int id;
                ReInput.s_Controllers.m_NextIds.TryGetValue(type, out id);
                ReInput.s_Controllers.m_NextIds[type] = id + 1;
                switch (type) {
                    case ControllerType.Keyboard:
                        controller = new Keyboard(id, name, hardwareName ?? name);
                        break;
                    case ControllerType.Mouse:
                        controller = new Mouse(id, name, hardwareName ?? name);
                        break;
                    case ControllerType.Joystick:
                        controller = new Joystick(id, name, hardwareName ?? name, hardwareTypeGuid);
                        break;
                    default:
                        throw new ArgumentException("Only keyboards, mice and joysticks can be connected here.", "type");
                }
                ReInput.s_Controllers.m_Controllers.Add(controller);
            }
            ReInput.RaiseControllerConnected(controller);
            return controller;
        }

        // Takes the controller from ReInput and from every player (it is no longer anyone's last
        // active controller) and raises ReInput.ControllerDisconnectedEvent.
        public static void DisconnectController(Controller controller) {
            lock (ReInput.s_Lock) {
                if (!ReInput.s_Controllers.m_Controllers.Remove(controller)) {
                    return;
                }
                if (ReInput.s_Controllers.m_LastActive == controller) {
                    ReInput.s_Controllers.m_LastActive = null;
                }
                foreach (Player player in ReInput.players.GetPlayers(true)) {
                    Player.ControllerHelper helper = player.controllers;
                    helper.m_Controllers.Remove(controller);
                    if (helper.m_LastActive == controller) {
                        helper.m_LastActive = null;
                    }
                }
            }
            ReInput.RaiseControllerDisconnected(controller);
        }

        public static void SetControllerButton(Controller controller, int buttonIndex, bool pressed) {
            lock (ReInput.s_Lock) {
                controller.Button(buttonIndex).Set(pressed ? 1f : 0f);
            }
            if (pressed) {
                MakeLastActive(controller);
            }
        }

        public static void SetControllerAxis(ControllerWithAxes controller, int axisIndex, float value) {
            lock (ReInput.s_Lock) {
                controller.AxisAt(axisIndex).m_State.Set(value);
            }
            if (value != 0f) {
                MakeLastActive(controller);
            }
        }

        // A controller map of that category for the player, holding one enabled element map per
        // action id.
        public static ControllerMap AddMap(int playerId, string categoryName, params int[] actionIds) {
            Player player = ReInput.players.GetPlayer(playerId);
            if (player == null) {
                throw new ArgumentException("There is no Rewired player " + playerId + ".", "playerId");
            }
            ControllerMap map = new ControllerMap(categoryName, actionIds ?? new int[0]);
            lock (ReInput.s_Lock) {
                player.controllers.maps.m_Maps.Add(map);
            }
            return map;
        }

        private static void MakeLastActive(Controller controller) {
            List<Action> calls = new List<Action>();
            lock (ReInput.s_Lock) {
                if (ReInput.s_Controllers.m_LastActive != controller) {
                    ReInput.s_Controllers.m_LastActive = controller;
                    foreach (Action<Controller> callback in ReInput.s_Controllers.m_Changed) {
                        calls.Add(() => callback(controller));
                    }
                }
                foreach (Player player in ReInput.players.GetPlayers(true)) {
                    Player.ControllerHelper helper = player.controllers;
                    if (!helper.m_Controllers.Contains(controller) || helper.m_LastActive == controller) {
                        continue;
                    }
                    helper.m_LastActive = controller;
                    foreach (Action<Player, Controller> callback in helper.m_Changed) {
                        Player owner = player;
                        calls.Add(() => callback(owner, controller));
                    }
                }
            }
            foreach (Action call in calls) {
                try {
                    call();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
