// Stand-in for Rewired's ReInput and Player (the Rewired input library cannot be had here): the
// players the Rewired Input Manager would define (game players 0..n-1 and the System player), and
// each player's action values, set by the host through ReInputHost (player/, a test). As with
// Rewired, a value set is seen from the next frame on: GetButton is true while an action's value is
// positive, GetButtonDown/GetButtonUp during the one frame it became or stopped being positive, and
// GetAxis gives the value (1 for a pressed button). Actions are known by the id and name the host
// gives them; asking for an unknown action name logs an error (once per name) and reads as not
// pressed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
    public static partial class ReInput {
        internal static readonly object s_Lock = new object();
        internal static bool s_Ready;
        internal static readonly PlayerHelper s_Players = new PlayerHelper();
        internal static readonly Dictionary<string, int> s_ActionIds = new Dictionary<string, int>();
        internal static readonly HashSet<string> s_ReportedNames = new HashSet<string>();

        // True once the Input Manager has set up the players.
        public static bool isReady {
            get { lock (s_Lock) { return s_Ready; } }
        }

        public static PlayerHelper players {
            get { return s_Players; }
        }

        internal static int ActionId(string actionName) {
            int id;
            lock (s_Lock) {
                if (actionName != null && s_ActionIds.TryGetValue(actionName, out id)) {
                    return id;
                }
                if (!s_ReportedNames.Add(actionName ?? string.Empty)) {
                    return -1;
                }
            }
            Debug.LogError("Rewired: No action named \"" + actionName + "\" exists.");
            return -1;
        }

        public sealed class PlayerHelper {
            internal readonly List<Player> m_Players = new List<Player>();
            internal Player m_SystemPlayer;

            // The game players, without the System player.
            public IList<Player> Players {
                get { lock (s_Lock) { return m_Players.AsReadOnly(); } }
            }

            // The game players and then the System player.
            public IList<Player> AllPlayers {
                get { return GetPlayers(true); }
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer) {
                lock (s_Lock) {
                    List<Player> result = new List<Player>(m_Players);
                    if (includeSystemPlayer && m_SystemPlayer != null) {
                        result.Add(m_SystemPlayer);
                    }
                    return result.AsReadOnly();
                }
            }

            // The player with that id (the System player's is Player.SystemPlayerId), null if
            // there is none.
            public Player GetPlayer(int playerId) {
                lock (s_Lock) {
                    if (m_SystemPlayer != null && playerId == m_SystemPlayer.id) {
                        return m_SystemPlayer;
                    }
                    foreach (Player player in m_Players) {
                        if (player.id == playerId) {
                            return player;
                        }
                    }
                    return null;
                }
            }

            public Player GetSystemPlayer() {
                lock (s_Lock) {
                    return m_SystemPlayer;
                }
            }
        }
    }

    public partial class Player {
        internal const int SystemPlayerId = 9999999;

        // One action's value: what the host last set, what was seen before, and from which frame
        // the new value shows.
        private sealed class ActionState {
            public float previous;
            public float current;
            public int visibleFrom;
        }

        private readonly Dictionary<int, ActionState> m_Actions = new Dictionary<int, ActionState>();

        internal Player(int id, string name) {
            this.id = id;
            this.name = name;
            isPlaying = true;
        }

        public int id { get; private set; }

        public string name { get; private set; }

        public bool isPlaying { get; set; }

        internal void SetValue(int actionId, float value) {
            lock (ReInput.s_Lock) {
                ActionState state;
                if (!m_Actions.TryGetValue(actionId, out state)) {
                    state = new ActionState();
                    m_Actions[actionId] = state;
                }
                int frame = Time.frameCount;
                // What the scripts see now stays the "before" of this change.
                state.previous = frame >= state.visibleFrom ? state.current : state.previous;
                state.current = value;
                state.visibleFrom = frame + 1;
            }
        }

        private float Value(int actionId) {
            lock (ReInput.s_Lock) {
                ActionState state;
                if (!m_Actions.TryGetValue(actionId, out state) || !MapsAllow(actionId)) {
                    return 0f;
                }
                return Time.frameCount >= state.visibleFrom ? state.current : state.previous;
            }
        }

        private bool Changed(int actionId, bool toPressed) {
            lock (ReInput.s_Lock) {
                ActionState state;
                if (!m_Actions.TryGetValue(actionId, out state) || Time.frameCount != state.visibleFrom || !MapsAllow(actionId)) {
                    return false;
                }
                return (state.current > 0f) == toPressed && (state.previous > 0f) != toPressed;
            }
        }

        public float GetAxis(int actionId) {
            return Value(actionId);
        }

        public float GetAxis(string actionName) {
            return Value(ReInput.ActionId(actionName));
        }

        public bool GetButton(int actionId) {
            return Value(actionId) > 0f;
        }

        public bool GetButton(string actionName) {
            return GetButton(ReInput.ActionId(actionName));
        }

        public bool GetButtonDown(int actionId) {
            return Changed(actionId, true);
        }

        public bool GetButtonDown(string actionName) {
            return GetButtonDown(ReInput.ActionId(actionName));
        }

        public bool GetButtonUp(int actionId) {
            return Changed(actionId, false);
        }
    }

    /// <summary>
    /// Host-facing (no part of Rewired's API): sets up the players and actions the Rewired Input
    /// Manager would define, and presses buttons and moves axes for them.
    /// </summary>
    public static partial class ReInputHost {
        // Game players 0..gamePlayerCount-1 (named "Player0"...) and the System player, each
        // playing and with nothing pressed; forgets the actions. Rewired is ready from then on.
        public static void Initialize(int gamePlayerCount) {
            if (gamePlayerCount < 0) {
                throw new ArgumentOutOfRangeException("gamePlayerCount");
            }
            lock (ReInput.s_Lock) {
                ReInput.s_Players.m_Players.Clear();
                for (int i = 0; i < gamePlayerCount; i++) {
                    ReInput.s_Players.m_Players.Add(new Player(i, "Player" + i));
                }
                ReInput.s_Players.m_SystemPlayer = new Player(Player.SystemPlayerId, "System");
                ReInput.s_ActionIds.Clear();
                ReInput.s_ReportedNames.Clear();
                ReInput.s_Ready = true;
            }
        }

        public static void AddAction(int actionId, string actionName) {
            lock (ReInput.s_Lock) {
                ReInput.s_ActionIds[actionName] = actionId;
            }
        }

        public static void SetButton(int playerId, int actionId, bool pressed) {
            SetAxis(playerId, actionId, pressed ? 1f : 0f);
        }

        public static void SetAxis(int playerId, int actionId, float value) {
            Player player = ReInput.players.GetPlayer(playerId);
            if (player == null) {
                throw new ArgumentException("There is no Rewired player " + playerId + ".", "playerId");
            }
            player.SetValue(actionId, value);
        }

        // No players, no actions; Rewired is not ready.
        public static void Reset() {
            lock (ReInput.s_Lock) {
                ReInput.s_Players.m_Players.Clear();
                ReInput.s_Players.m_SystemPlayer = null;
                ReInput.s_ActionIds.Clear();
                ReInput.s_ReportedNames.Clear();
                ReInput.s_Ready = false;
            }
        }
    }
}
