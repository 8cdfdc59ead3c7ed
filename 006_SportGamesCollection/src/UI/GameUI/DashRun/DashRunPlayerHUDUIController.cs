/*
 * Per-player HUD of the dash race. Setup subscribes to the dash logic's start-sequence, finish and
 * false-start events and to this player's runner OnGo. Each handler switches the
 * start-instruction, ranking, finish and disqualification panels. A disqualified player gets the
 * disqualified panel instead of the instructions. Update feeds the current place to the ranking
 * every frame, and the player's own finish shows the result and may unlock the record achievement.
 */
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.BaseGameLogicModeRunning;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Achievements;

namespace SportGamesCollection.UI.GameUI.DashRun
{
	public class DashRunPlayerHUDUIController : BaseRunningPlayerHUDUIController
	{

		/// <summary>
		/// One rating tier. OnRunnerGo shows the first entry in array order whose
		/// MinimumReactionTime is above the reaction time, so entries belong in ascending order:
		/// with 0.2, 0.35 and 0.6, a 0.3 s reaction shows the 0.35 comment.
		/// </summary>
		[System.Serializable]
		public struct CommentForReactionTime
		{
			public float MinimumReactionTime;
			public RatingCommentUIController Comment;
		}

		public RunningStartInstructionsUIController StartInstructionsController;
		public RunningRankingUIController RankingController;
		public RunningFinishedUIController FinishedController;
		public RunningDisqualifiedUIController DisqualifiedController;
		public CommentForReactionTime[] ReactionTimeComments;
		
		public override void Setup(BaseRunningUIController uiController, int playerIndex)
		{
			base.Setup(uiController, playerIndex);

			// The cast uses as, so any logic other than GameLogicModeRunningDash leaves this null
			// and the first AddListener throws.
			var concretedLogic = gameLogic as GameLogicModeRunningDash;
			concretedLogic.OnOnYourMarks.AddListener(OnOnYourMarks);
			concretedLogic.OnReady.AddListener(OnReady);
			concretedLogic.OnGo.AddListener(OnGo);
			concretedLogic.OnAllFinished.AddListener(OnAllFinished);
			concretedLogic.OnPlayerFinished.AddListener(OnPlayerFinished);
			concretedLogic.OnFalseStart.AddListener(OnFalseStart);

			((RunningDashUIController)uiController).GetRunnerFor(playerIndex).OnGo.AddListener(OnRunnerGo);
		}

		/// <summary>
		/// The callback is left to RunningDashUIController, which listens to the same event and
		/// invokes it.
		/// </summary>
		private void OnFalseStart(System.Action ignoredCallback, int falseStartPlayerIndex)
		{
			FinishedController.Disable();
			RankingController.Disable();
			if (falseStartPlayerIndex == playerIndex) {
				StartInstructionsController.SetFalseStarts(RunningPlayerState.FalseStartCount);
				StartInstructionsController.FalseStartTriggered();
			}
			else {
				StartInstructionsController.FalseStartTriggeredBySomeoneElse();
			}
		}

		private void OnPlayerFinished(int indexOfFinishedPlayer)
		{
			if (indexOfFinishedPlayer == playerIndex)
			{
				GeneralUI.Disable();
				RankingController.Disable();
				var personalBestSeconds = ((SGAchievementUnlocker)CommonAchievementUnlocker.Instance)
					.SG_DashRecordSeconds;
				// An equal time counts as a record, and only singleplayer runs unlock it.
				if (RunningPlayerState.FinalTimeSeconds <= personalBestSeconds
				    && PersistentApplicationManager.Instance.IsSingleplayer) {
					var record = ((SGAchievementUnlocker)CommonAchievementUnlocker.Instance)
						.SG_DashRecord;
					Achievements.Instance.Unlock(record);
				}
				FinishedController.Enable(RunningPlayerState.FinalTimeSeconds,
				                          RunningPlayerState.Description.Flag,
				                          RunningPlayerState.Description.Icon,
				                          RunningPlayerState.CurrentPlace);
			}
		}

		private void OnAllFinished()
		{
			DisqualifiedController.Disable();
			FinishedController.Disable();
			RankingController.Disable();
			GeneralUI.Disable();
		}

		private void OnGo()
		{
			if (!RunningPlayerState.IsDisqualified) {
				StartInstructionsController.Go();
				RankingController.Enable();
				GeneralUI.Enable();
			}
		}

		private void OnReady()
		{
			if (!RunningPlayerState.IsDisqualified)
				StartInstructionsController.Ready();
		}

		private void OnOnYourMarks()
		{
			if (RunningPlayerState.IsDisqualified) {
				DisqualifiedController.Enable();
			} else {
				StartInstructionsController.OnYourMarks();
			}
		}

		private void Update()
		{
			// Skips frames while gameLogic is unset or not yet initialized.
			if (gameLogic == null || !gameLogic.IsInitialized) return;

			RankingController.Change(((BaseRunningPlayerState) gameLogic.PlayerStates[playerIndex]).CurrentPlace);
		}

		private void OnRunnerGo(Runner runner, float reactionTime)
		{
			for (var i = 0; i < ReactionTimeComments.Length; ++i) {
				// Checking runner.Go keeps a press made before the gun, which reports a reaction
				// time of zero, from earning the best comment.
				if (ReactionTimeComments[i].MinimumReactionTime > reactionTime &&
				    runner.Go) {
					ReactionTimeComments[i].Comment.Show();
					break;
				}
			}
		}
	}
}
