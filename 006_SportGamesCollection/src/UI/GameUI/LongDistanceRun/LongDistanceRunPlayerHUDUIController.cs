/*
 * Per-player HUD for the long-distance run, wired in Setup to the game logic's start, timing and
 * finish events and to this player's Runner. The start instructions hold on Ready and release on
 * Go, after which the ranking and general UI show and Update polls place and stamina every frame.
 * When this player finishes, the race widgets give way to a finished panel, and when everyone
 * finishes all are hidden.
 */
using System;
using VALTERO.Achievements;
using GameLogicModeRunningLongDistance = SportGamesCollection.GameLogic.GameLogicModeRunningLongDistance;
using UnityEngine;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine.Events;
using SportGamesCollection.UI.GameUI.Common;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	public class LongDistanceRunPlayerHUDUIController : BaseRunningPlayerHUDUIController {
		public LongDistanceRunStartInstructionsUIController StartInstructionsController;
		public RunningRankingUIController RankingController;
		public RunningFinishedUIController FinishedController;

		[Serializable]
		public struct CommentForReactionTime {
			public float MinimumReactionTime;
			public RatingCommentUIController Comment;
		}

		public CommentForReactionTime[] ReactionTimeComments;

		public override void Setup(BaseRunningUIController uiController, int playerIndex) {
			base.Setup(uiController, playerIndex);
			
			var longDistanceGameLogic = gameLogic as GameLogicModeRunningLongDistance;
			longDistanceGameLogic.OnReady.AddListener(OnReady);
			longDistanceGameLogic.OnGo.AddListener(OnGo);
			longDistanceGameLogic.OnUpdateWaitTime.AddListener(OnUpdateWaitTime);
			longDistanceGameLogic.OnAllFinished.AddListener(OnAllFinished);
			longDistanceGameLogic.OnPlayerFinished.AddListener(OnPlayerFinished);
			(uiController as RunningLongDistanceUIController).GetRunnerFor(playerIndex).OnGo.AddListener(OnRunnerGo);
		}
		
		private void OnUpdateWaitTime(float timing) {
			StartInstructionsController.UpdateTiming(timing);
		}

		private void OnPlayerFinished(int indexOfFinishedPlayer) {
			// Every HUD receives every player's finish event, so only the owning player's one is
			// handled.
			if(indexOfFinishedPlayer == playerIndex) {
				GeneralUI.Disable();
				RankingController.Disable();
				var recordSeconds = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_FourhundredMeterRecordSeconds;
				// The achievement needs a final time at or below the unlocker's record threshold
				// and a singleplayer session.
				if(RunningPlayerState.FinalTimeSeconds <= recordSeconds && PersistentApplicationManager.Instance.IsSingleplayer) {
					var achievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_FourhundredMeterRecord;
					Achievements.Instance.Unlock(achievement);
				}
				FinishedController.Enable(RunningPlayerState.FinalTimeSeconds, RunningPlayerState.Description.Flag, RunningPlayerState.Description.Icon, RunningPlayerState.CurrentPlace);
			}
		}

		private void OnAllFinished() {
			FinishedController.Disable();
			RankingController.Disable();
			GeneralUI.Disable();
		}

		private void OnGo() {
			// Disqualified players keep the start instructions and never get the race widgets.
			if(!RunningPlayerState.IsDisqualified) { 
				StartInstructionsController.Release();
				RankingController.Enable();
				GeneralUI.Enable();
			}
		}

		private void OnReady() {
			if(!RunningPlayerState.IsDisqualified) {
				StartInstructionsController.Hold();
			}
		}
		
		private void Update() {
			if(gameLogic != null && gameLogic.IsInitialized) {
				var playerState = gameLogic.PlayerStates[playerIndex] as GameLogicModeRunningLongDistance.LongDistancePlayerState;
				RankingController.Change(playerState.CurrentPlace);
				(GeneralUI as LongDistanceRunGeneralUIController).UpdateStamina(playerState.Stamina, playerState.IsBoosting);
			}
		}

		
		private void OnRunnerGo(Runner runner, float reactionTime) {
			for(int i = 0; i < ReactionTimeComments.Length; i++) {
				// Picks the first entry in array order whose threshold exceeds the reaction time;
				// with thresholds 0.2, 0.5 and 1.0, a reaction of 0.3 s shows the second comment
				// and one of 1.0 s or more shows none.
				if(ReactionTimeComments[i].MinimumReactionTime > reactionTime) {
					ReactionTimeComments[i].Comment.Show();
					break;
				}
			}
		}
	}
}
