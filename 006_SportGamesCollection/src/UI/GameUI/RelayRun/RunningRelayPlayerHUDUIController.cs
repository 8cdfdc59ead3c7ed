/*
 * Shows one player's relay HUD by reacting to the relay game logic's start, false-start and finish
 * events. Setup must run first: it calls the base setup, subscribes every handler and blocks
 * button smashing until the Go event. The handlers switch the start instructions, ranking,
 * finished, disqualified and general panels on and off. Update keeps the ranking in step with the
 * player's place every frame and toggles the smashing prompt. The blockButtonSmashing flag links
 * the two halves: the event handlers set it and Update reads it.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine.Events;

namespace SportGamesCollection.UI.GameUI.RelayRun {
    public class RunningRelayPlayerHUDUIController : BaseRunningPlayerHUDUIController {
        public RunningStartInstructionsUIController StartInstructionsController;
        public RunningRankingUIController RankingController;
        public RunningFinishedUIController FinishedController;
        public RunningDisqualifiedUIController DisqualifiedController;
        public RunningRelayQualityQTEUIController QualityQTEUIController;

        /// <summary>
        /// While true, Update keeps the smashing prompt off for a moving runner. Setup, false
        /// starts and this player's finish set it, and only OnGo clears it.
        /// </summary>
        private bool blockButtonSmashing = false;
        
        public override void Setup(BaseRunningUIController uiController, int playerIndex) {
            base.Setup(uiController, playerIndex);
            // Requires the relay mode, since the subscriptions below go through this cast.
            GameLogicModeRunningRelay gameLogic = this.gameLogic as GameLogicModeRunningRelay;

            gameLogic.OnOnYourMarks.AddListener(this.OnOnYourMarks);
            gameLogic.OnReady.AddListener(this.OnReady);
            gameLogic.OnGo.AddListener(this.OnGo);
            gameLogic.OnAllFinished.AddListener(this.OnAllFinished);
            gameLogic.OnPlayerFinished.AddListener(this.OnPlayerFinished);
            gameLogic.OnFalseStart.AddListener(this.OnFalseStart);
            blockButtonSmashing = true;
        }

        /// <summary>
        /// Every HUD receives each false start; falseStartPlayerIndex is the index of the player who
        /// caused it and the callback is not used here.
        /// </summary>
        private void OnFalseStart(System.Action ignoredCallback, int falseStartPlayerIndex) { 
            this.FinishedController.Disable();
            this.RankingController.Disable();
            this.blockButtonSmashing = true;
            ((RunningRelayGeneralUIController) this.GeneralUI).DisableButtonSmashing();

            // Only the HUD of the player who caused the false start shows their own false-start
            // count; every other HUD shows a notice that someone else caused it.
            if (falseStartPlayerIndex == this.playerIndex) { 
                this.StartInstructionsController.SetFalseStarts(RunningPlayerState.FalseStartCount);
                this.StartInstructionsController.FalseStartTriggered();
            } else {
                this.StartInstructionsController.FalseStartTriggeredBySomeoneElse();
            }
        }

        private void OnPlayerFinished(int indexOfFinishedPlayer) {
            if (indexOfFinishedPlayer == this.playerIndex) {
                this.GeneralUI.Disable();
                this.RankingController.Disable();

                var recordTime = ((SGAchievementUnlocker) CommonAchievementUnlocker.Instance).SG_RelayRecordSeconds;
                // The record is unlocked only in single-player games, when the final time is at or
                // under the record threshold. For example, a 38.0 s finish against a 38.5 s
                // threshold unlocks it.
                if (this.RunningPlayerState.FinalTimeSeconds <= recordTime && PersistentApplicationManager.Instance.IsSingleplayer) {
                    var achievement = ((SGAchievementUnlocker)CommonAchievementUnlocker.Instance).SG_RelayRecord;
                    VALTERO.Achievements.Achievements.Instance.Unlock(achievement);
                }

                this.FinishedController.Enable(this.RunningPlayerState.FinalTimeSeconds, this.RunningPlayerState.Description.Flag, this.RunningPlayerState.Description.Icon, this.RunningPlayerState.CurrentPlace);
                // Keeps Update from showing the smashing prompt again after this player is done.
                this.blockButtonSmashing = true;
            }
        }

        /// <summary>
        /// Clears every panel this HUD may still be showing once the whole race is over.
        /// </summary>
        private void OnAllFinished() {
            this.DisqualifiedController.Disable();
            this.FinishedController.Disable();
            this.RankingController.Disable();
            this.GeneralUI.Disable();
        }

        private void OnGo() {
            // Disqualified players get none of the start sequence; the only panel they see is the
            // disqualified one enabled in OnOnYourMarks.
            if (!this.RunningPlayerState.IsDisqualified) {
                this.StartInstructionsController.Go();
                this.RankingController.Enable();
                this.GeneralUI.Enable();
                // Go is the only place that lifts the smashing block, so smashing opens only after
                // a valid start.
                this.blockButtonSmashing = false;
                ((RunningRelayGeneralUIController) this.GeneralUI).EnableButtonSmashing();
            }
        }

        private void OnReady() {
            if (!this.RunningPlayerState.IsDisqualified) {
                this.StartInstructionsController.Ready();
            }
        }

        private void OnOnYourMarks() {
            if (!this.RunningPlayerState.IsDisqualified) {
                this.StartInstructionsController.OnYourMarks();
            } else {
                this.DisqualifiedController.Enable();
            }
        }

        /// <summary>
        /// Does nothing until Setup has set the game logic and that logic reports it is
        /// initialized.
        /// </summary>
        private void Update() {
            if (this.gameLogic != null && this.gameLogic.IsInitialized) {
                RankingController.Change(((BaseGameLogicModeRunning.BaseRunningPlayerState) this.gameLogic.PlayerStates[this.playerIndex]).CurrentPlace);
                // The prompt is touched only while velocity is positive, so a stopped runner keeps
                // whatever state the event handlers left. While moving, the prompt shows only
                // outside a runner switch and when smashing is not blocked.
                if (((GameLogicModeRunningRelay.RunningRelayPlayerState) this.gameLogic.PlayerStates[this.playerIndex]).Velocity > 0) {
                    if (!((GameLogicModeRunningRelay.RunningRelayPlayerState) this.gameLogic.PlayerStates[this.playerIndex]).IsInRunnerSwitching && !blockButtonSmashing) {
                        ((RunningRelayGeneralUIController) this.GeneralUI).EnableButtonSmashing();
                    } else {
                        ((RunningRelayGeneralUIController) this.GeneralUI).DisableButtonSmashing();
                    }
                }
            }
        }
    }
}
