// Stand-in for Rewired's controllers and maps (the Rewired input library cannot be had here): what
// the game asks of them. No keyboard, mouse or joystick is connected here and no controller map is
// made, so ReInput.controllers and each player's controllers hold none, no controller is ever the
// last active one, no connection event is raised, and every action reads as the host set it. A
// player's controller maps would belong to a category and hold element maps for actions; an action
// all of whose element maps in the player's maps are off reads as not pressed (see PlayerInput.cs).
using System;
using System.Collections.Generic;

namespace Rewired {
    public enum ControllerType {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public abstract class Controller {
        public sealed class Axis {
            public float value {
                get { return 0f; }
            }

            public float valueDelta {
                get { return 0f; }
            }
        }

        public ControllerType type { get; private set; }

        public int id { get; private set; }

        public string name { get; private set; }

        public string hardwareName { get; private set; }

        // True while any of its buttons is held: never, since no controller is connected here.
        public bool GetAnyButton() {
            return false;
        }
    }

    public abstract class ControllerWithAxes : Controller {
        private readonly List<Axis> m_Axes = new List<Axis>();

        public IList<Axis> Axes {
            get { lock (ReInput.s_Lock) { return m_Axes.ToArray(); } }
        }
    }

    public sealed class Mouse : ControllerWithAxes {
    }

    public sealed class Joystick : ControllerWithAxes {
        // Which model of joystick it is (its hardware map's GUID).
        public Guid hardwareTypeGuid { get; private set; }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs {
        public int controllerId { get; private set; }

        public ControllerType controllerType { get; private set; }
    }

    public sealed class ActionElementMap {
        internal int actionId { get; private set; }

        public bool enabled { get; set; }
    }

    public sealed class ControllerMap {
        private readonly List<ActionElementMap> m_Maps = new List<ActionElementMap>();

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

        // No controller is connected or disconnected here, so these are never raised.
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent { add { } remove { } }

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent { add { } remove { } }

        public static ControllerHelper controllers {
            get { return s_Controllers; }
        }

        public sealed class ControllerHelper {
            internal readonly List<Controller> m_Controllers = new List<Controller>();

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
                return null;
            }

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback) {
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Controller> callback) {
            }
        }
    }

    public partial class Player {
        public sealed class ControllerHelper {
            private readonly Player m_Player;
            private readonly MapHelper m_Maps = new MapHelper();
            internal readonly List<Controller> m_Controllers = new List<Controller>();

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
                return null;
            }

            public void AddLastActiveControllerChangedDelegate(Action<Player, Controller> callback) {
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Player, Controller> callback) {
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
}
