/*
 * Plays the start prompts and false-start notices through the Animator. Ready, OnYourMarks and Go
 * each set a single trigger. The two false-start methods first refresh the per-player icon rows
 * from the shared game logic, clear those three triggers and then fire their own trigger.
 * SetFalseStarts passes the count on as an integer parameter.
 */
using SportGamesCollection.GameLogic.Running;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Running {
    public class RunningStartInstructionsUIController : MonoBehaviour {

        public Animator Animator;

        [System.Serializable]
        public struct PlayerFalseStartUIDefinition {
            public GameObject RowRoot;
            public List<GameObject> Icons;
        }

        /// <summary>
        /// One row per player index, matched to PlayerStates by position.
        /// </summary>
        public List<PlayerFalseStartUIDefinition> PlayerIcons = new List<PlayerFalseStartUIDefinition>();

        public void Reset() {
            // Rebind reinitializes the Animator's bindings and state.
            this.Animator.Rebind();
        }

        public void Ready() {
            this.Animator.SetTrigger("Ready");
        }

        public void OnYourMarks() {
            this.Animator.SetTrigger("OnYourMarks");
        }

        public void Go() {
            this.Animator.SetTrigger("Go");
        }

        /// <summary>
        /// Hides every row, then shows rows only for players with a false start, each with the icon
        /// matching that player's Icon. Rows past the player count stay hidden, and the cast
        /// expects running player states.
        /// </summary>
        private void SetPlayerIcons() {
            for (int i = 0; i < this.PlayerIcons.Count; ++i) {
                this.PlayerIcons[i].RowRoot.SetActive(false);

                if (i < GameLogic.BaseGameLogicMode.Instance.PlayerStates.Length) {
                    GameLogic.BaseGameLogicModeRunning.BaseRunningPlayerState state = GameLogic.BaseGameLogicMode.Instance.PlayerStates[i] as GameLogic.BaseGameLogicModeRunning.BaseRunningPlayerState;
                    if (state.HasFalseStart) {
                        for (int j = 0; j < this.PlayerIcons[i].Icons.Count; ++j) {
                            if (state.Description.Icon == j) {
                                this.PlayerIcons[i].Icons[j].SetActive(true);
                            } else {
                                this.PlayerIcons[i].Icons[j].SetActive(false);
                            }
                        }
                        this.PlayerIcons[i].RowRoot.SetActive(true);
                    }

                }
            }
        }

        public void FalseStartTriggered() {
            this.SetPlayerIcons();

            // Clearing pending triggers keeps a queued start prompt from playing after the
            // false-start notice.
            this.Animator.ResetTrigger("Ready");
            this.Animator.ResetTrigger("OnYourMarks");
            this.Animator.ResetTrigger("Go");
            this.Animator.SetTrigger("FalseStartTriggered");
        }

        /// <summary>
        /// Differs from FalseStartTriggered only in the trigger it fires.
        /// </summary>
        public void FalseStartTriggeredBySomeoneElse() {
            this.SetPlayerIcons();

            this.Animator.ResetTrigger("Ready");
            this.Animator.ResetTrigger("OnYourMarks");
            this.Animator.ResetTrigger("Go");
            this.Animator.SetTrigger("FalseStartWindow");
        }

        public void SetFalseStarts(int falseStartCount) {
            this.Animator.SetInteger("FalseStarts", falseStartCount);
        }
    }

}
