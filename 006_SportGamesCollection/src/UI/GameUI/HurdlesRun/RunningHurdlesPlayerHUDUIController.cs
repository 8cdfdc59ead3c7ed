/*
 * Drives one player's hurdles HUD from the hurdles game logic. Setup hooks the handlers into the
 * game logic's events. Handlers whose event carries a player index act only for this HUD's player.
 * Together they switch the instruction, ranking, finish and disqualification panels through the
 * start sequence, false starts, jump ratings and finishing. Update polls the player's state every
 * frame to keep the place, stamina and jump indicator current, and hides the general panel once
 * the run is over.
 */
namespace SportGamesCollection.UI.GameUI.HurdlesRun {
	using SportGamesCollection.GameLogic;
	using SportGamesCollection.UI.GameUI.Common;
	using UnityEngine;
	using UnityEngine.Events;

	public class RunningHurdlesPlayerHUDUIController : BaseRunningPlayerHUDUIController {
		public Running.RunningStartInstructionsUIController StartInstructionsController;
		public Running.RunningRankingUIController RankingController;
		public Running.RunningFinishedUIController FinishedController;
		public Running.RunningDisqualifiedUIController DisqualifiedController;
		public RatingCommentUIController RatingPerfectController;
		public RatingCommentUIController RatingOkayController;
		public RatingCommentUIController RatingPoorController;

		public override void Setup(Running.BaseRunningUIController uiController, int playerIndex) {
			base.Setup(uiController, playerIndex);
			// The cast yields null when the game logic is not GameLogicModeRunningHurdles, and the
			// first AddListener then throws, so this HUD requires the hurdles mode.
			var runningHurdlesGameLogic = this.gameLogic as GameLogicModeRunningHurdles;
			runningHurdlesGameLogic.OnOnYourMarks.AddListener(this.OnOnYourMarks);
			runningHurdlesGameLogic.OnReady.AddListener(this.OnReady);
			runningHurdlesGameLogic.OnGo.AddListener(this.OnGo);
			runningHurdlesGameLogic.OnAllFinished.AddListener(this.OnAllFinished);
			runningHurdlesGameLogic.OnPlayerFinished.AddListener(this.OnPlayerFinished);
			runningHurdlesGameLogic.OnFalseStart.AddListener(this.OnFalseStart);
			runningHurdlesGameLogic.OnHurdleJump.AddListener(this.OnHurdleJump);
		}

		/// <summary>
		/// Every HUD hides its finish and ranking panels. Only the player who started early sees
		/// the updated false start count; the others see the notice that someone else caused it.
		/// The callback is not used here.
		/// </summary>
		private void OnFalseStart(System.Action ignoredCallback, int falseStartPlayerIndex) {
			this.FinishedController.Disable();
			this.RankingController.Disable();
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

				// The record achievement unlocks only in single player and only when the final
				// time is equal to or below the stored record, e.g. 13.2 s against a record of
				// 13.5 s.
				var fastestTime = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_HurdlesRecordSeconds;
				if (RunningPlayerState.FinalTimeSeconds <= fastestTime &&
					PersistentApplicationManager.Instance.IsSingleplayer) {
					var hurdlesRecordAchievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_HurdlesRecord;
					VALTERO.Achievements.Achievements.Instance.Unlock(hurdlesRecordAchievement);
				}

				// The finish panel takes time, flag, icon and place from the player state as it is
				// at the moment of finishing.
				this.FinishedController.Enable(RunningPlayerState.FinalTimeSeconds, RunningPlayerState.Description.Flag, RunningPlayerState.Description.Icon, RunningPlayerState.CurrentPlace);
			}
		}

		private void OnHurdleJump(int indexOfPlayer, GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo jumpInfo) {
			if (indexOfPlayer == this.playerIndex) {
				switch (jumpInfo)
				{
					case GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Perfect:
						this.RatingPerfectController.Show();
						break;
					case GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Okay:
						this.RatingOkayController.Show();
						break;
					case GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Poor:
						this.RatingPoorController.Show();
						break;
					// None and Fail show no rating popup.
					case GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.None:
						
						break;
					case GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Fail:
						
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Once everyone is done, every panel this HUD owns is hidden, including the
		/// disqualification notice.
		/// </summary>
		private void OnAllFinished() {
			this.DisqualifiedController.Disable();
			this.FinishedController.Disable();
			this.RankingController.Disable();
			this.GeneralUI.Disable();
		}

		/// <summary>
		/// A disqualified player never gets the go instruction, the ranking or the general panel.
		/// </summary>
		private void OnGo() {
			if (!RunningPlayerState.IsDisqualified) {
				this.StartInstructionsController.Go();
				this.RankingController.Enable();
				this.GeneralUI.Enable();
			}
		}

		private void OnReady() {
			if (!RunningPlayerState.IsDisqualified) {
				this.StartInstructionsController.Ready();
			}
		}

		/// <summary>
		/// This is the first step of the start; a disqualified player sees the disqualification
		/// panel here instead of instructions.
		/// </summary>
		private void OnOnYourMarks() {
			if (!RunningPlayerState.IsDisqualified) {
				this.StartInstructionsController.OnYourMarks();
			} else {
				this.DisqualifiedController.Enable();
			}
		}

		private void Update() {
			// Nothing is polled until the game logic exists and reports being initialized.
			if (this.gameLogic != null && this.gameLogic.IsInitialized) {
				var hurdlesGeneralUI = this.GeneralUI as RunningHurdlesGeneralUIController;
				var hurdlesRunningPlayerState = this.gameLogic.PlayerStates[this.playerIndex] as GameLogicModeRunningHurdles.RunningHurdlesPlayerState;
				this.RankingController.Change(hurdlesRunningPlayerState.CurrentPlace);
				hurdlesGeneralUI.UpdateStamina(hurdlesRunningPlayerState.Stamina, hurdlesRunningPlayerState.IsBoosting);
				hurdlesGeneralUI.SetJumpState(hurdlesRunningPlayerState.CanJump);

				// Once finished or disqualified, the panel is disabled every frame. Stamina is
				// enabled only while the runner moves and has not finished, failed or
				// false-started.
				if (hurdlesRunningPlayerState.Finished || hurdlesRunningPlayerState.IsDisqualified) {
					hurdlesGeneralUI.Disable();
				} else if (hurdlesRunningPlayerState.Velocity > 0f && !hurdlesRunningPlayerState.Finished && !hurdlesRunningPlayerState.HasFailed && !hurdlesRunningPlayerState.HasFalseStart) {
				    hurdlesGeneralUI.EnableStamina();
				}
			}
		}
	}
}
