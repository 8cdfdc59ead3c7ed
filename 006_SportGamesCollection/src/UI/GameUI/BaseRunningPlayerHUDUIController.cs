/*
 * Base for one player's running HUD. Setup stores the game logic taken from the UI controller and
 * this HUD's player index, then points the active-player icon at that player's controlling input
 * player. Subclasses call it first and then read the player's state through RunningPlayerState.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.ControlMethods;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI {
    public abstract class BaseRunningPlayerHUDUIController : MonoBehaviour {

        public RunningGeneralUIController GeneralUI;
        public UIControlIconSwitcherSetter ActivePlayerIconSetter;

        protected BaseGameLogicModeRunning gameLogic;
        protected BaseRunningUIController ui;
        protected int playerIndex;

        /// <summary>
        /// Because of the "as" cast, this yields null when the state at this index is not a running
        /// state.
        /// </summary>
        protected BaseGameLogicModeRunning.BaseRunningPlayerState RunningPlayerState
            => gameLogic.PlayerStates[playerIndex] as BaseGameLogicModeRunning.BaseRunningPlayerState;
        
        public virtual void Setup(BaseRunningUIController ui, int playerIndex) {
            this.gameLogic = ui.GameLogic;
            this.playerIndex = playerIndex;
            this.ActivePlayerIconSetter.SetPlayer(this.gameLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
        }

    }
}
