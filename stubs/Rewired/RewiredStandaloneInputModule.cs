// Stand-in for Rewired's UI input module, Rewired.Integration.UnityUI.RewiredStandaloneInputModule
// (the Rewired input library cannot be had here): it drives the event system from Rewired players'
// actions. The players read are all game players (UseAllRewiredGamePlayers) or those listed in
// RewiredPlayerIds, and the System player too when UseRewiredSystemPlayer; with
// UsePlayingPlayersOnly only those whose isPlaying is true. Each frame it sends the selected object
// an update-selected event, then, unless that was used, a move event from the players' horizontal
// and vertical axes (at once on a new push, then after the repeat delay at inputActionsPerSecond),
// and submit/cancel when one of the players pressed those buttons this frame. Nothing is rendered
// here, so there is no pointer to raycast: the mouse and touch settings are kept but move nothing.
using System.Collections.Generic;
using Rewired.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI {
    public class RewiredStandaloneInputModule : BaseInputModule {
        [SerializeField]
        private bool useAllRewiredGamePlayers;
        [SerializeField]
        private bool useRewiredSystemPlayer;
        [SerializeField]
        private int[] rewiredPlayerIds = new int[] { 0 };
        [SerializeField]
        private bool usePlayingPlayersOnly;
        [SerializeField]
        private List<PlayerMouse> playerMice = new List<PlayerMouse>();
        [SerializeField]
        private bool allowMouseInputField = true;
        [SerializeField]
        private bool allowMouseInputIfTouchSupportedField = true;
        [SerializeField]
        private bool allowTouchInputField = true;
        [SerializeField]
        private string horizontalAxis = "UIHorizontal";
        [SerializeField]
        private string verticalAxis = "UIVertical";
        [SerializeField]
        private string submitButton = "UISubmit";
        [SerializeField]
        private string cancelButton = "UICancel";
        [SerializeField]
        private float inputActionsPerSecond = 10f;
        [SerializeField]
        private float repeatDelay = 0.5f;

        private float m_PrevActionTime;
        private Vector2 m_LastMoveVector;
        private int m_ConsecutiveMoveCount;

        public bool UseAllRewiredGamePlayers {
            get { return useAllRewiredGamePlayers; }
            set { useAllRewiredGamePlayers = value; }
        }

        public bool UseRewiredSystemPlayer {
            get { return useRewiredSystemPlayer; }
            set { useRewiredSystemPlayer = value; }
        }

        // The players read when not all game players are (the array itself is kept, not a copy).
        public int[] RewiredPlayerIds {
            get { return rewiredPlayerIds; }
            set { rewiredPlayerIds = value; }
        }

        public bool UsePlayingPlayersOnly {
            get { return usePlayingPlayersOnly; }
            set { usePlayingPlayersOnly = value; }
        }

        public List<PlayerMouse> PlayerMice {
            get { return playerMice; }
            set { playerMice = value; }
        }

        public bool allowMouseInput {
            get { return allowMouseInputField; }
            set { allowMouseInputField = value; }
        }

        public bool allowMouseInputIfTouchSupported {
            get { return allowMouseInputIfTouchSupportedField; }
            set { allowMouseInputIfTouchSupportedField = value; }
        }

        public bool allowTouchInput {
            get { return allowTouchInputField; }
            set { allowTouchInputField = value; }
        }

        // The players read now, by the settings above, in order and without repeats; none until
        // Rewired is ready.
        protected IList<Player> GetPlayersToProcess() {
            List<Player> result = new List<Player>();
            if (!ReInput.isReady) {
                return result;
            }
            if (useAllRewiredGamePlayers) {
                result.AddRange(ReInput.players.Players);
            } else if (rewiredPlayerIds != null) {
                foreach (int playerId in rewiredPlayerIds) {
                    Player player = ReInput.players.GetPlayer(playerId);
                    if (player != null && !result.Contains(player)) {
                        result.Add(player);
                    }
                }
            }
            if (useRewiredSystemPlayer) {
                Player system = ReInput.players.GetSystemPlayer();
                if (system != null && !result.Contains(system)) {
                    result.Add(system);
                }
            }
            if (usePlayingPlayersOnly) {
                result.RemoveAll(player => !player.isPlaying);
            }
            return result;
        }

        public override bool IsModuleSupported() {
            return true;
        }

        public override void ActivateModule() {
            base.ActivateModule();
            m_ConsecutiveMoveCount = 0;
            m_LastMoveVector = Vector2.zero;
        }

        public override void Process() {
            if (!ReInput.isReady) {
                return;
            }
            IList<Player> players = GetPlayersToProcess();
            bool usedEvent = SendUpdateEventToSelectedObject();
            if (eventSystem.sendNavigationEvents) {
                if (!usedEvent) {
                    usedEvent |= SendMoveEventToSelectedObject(players);
                }
                if (!usedEvent) {
                    SendSubmitEventToSelectedObject(players);
                }
            }
        }

        private bool SendUpdateEventToSelectedObject() {
            if (eventSystem.currentSelectedGameObject == null) {
                return false;
            }
            BaseEventData data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        private bool SendSubmitEventToSelectedObject(IList<Player> players) {
            if (eventSystem.currentSelectedGameObject == null) {
                return false;
            }
            bool submit = false;
            bool cancel = false;
            foreach (Player player in players) {
                submit |= player.GetButtonDown(submitButton);
                cancel |= player.GetButtonDown(cancelButton);
            }
            BaseEventData data = GetBaseEventData();
            if (submit) {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            }
            if (cancel) {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            }
            return data.used;
        }

        private bool SendMoveEventToSelectedObject(IList<Player> players) {
            Vector2 movement = Vector2.zero;
            foreach (Player player in players) {
                movement.x += player.GetAxis(horizontalAxis);
                movement.y += player.GetAxis(verticalAxis);
            }
            movement.x = Mathf.Clamp(movement.x, -1f, 1f);
            movement.y = Mathf.Clamp(movement.y, -1f, 1f);
            if (Mathf.Approximately(movement.x, 0f) && Mathf.Approximately(movement.y, 0f)) {
                m_ConsecutiveMoveCount = 0;
                m_LastMoveVector = Vector2.zero;
                return false;
            }
            float time = Time.unscaledTime;
            bool newPush = m_ConsecutiveMoveCount == 0 || Vector2.Dot(movement, m_LastMoveVector) <= 0f;
            if (newPush) {
                m_ConsecutiveMoveCount = 0;
            } else {
                float wait = m_ConsecutiveMoveCount == 1 ? repeatDelay : 1f / inputActionsPerSecond;
                if (time < m_PrevActionTime + wait) {
                    return false;
                }
            }
            AxisEventData axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
            if (axisEventData.moveDir == MoveDirection.None) {
                return false;
            }
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
            m_ConsecutiveMoveCount++;
            m_PrevActionTime = time;
            m_LastMoveVector = movement;
            return axisEventData.used;
        }
    }
}
