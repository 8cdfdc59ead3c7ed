/*
 * Supplies the two input checks that Runner's simulation polls, reading the sprint and ready
 * buttons of the Rewired player that controls this runner's player state.
 */
using Rewired;
using SportGamesCollection.GameLogic;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	using LongDistancePlayerState = GameLogicModeRunningLongDistance.LongDistancePlayerState;
	
	public class HumanRunner : Runner {
		private readonly int sprintActionId;
		private readonly int readyActionId;
		private readonly Rewired.Player player;

		public HumanRunner(LongDistancePlayerState playerState, int sprintActionId, int readyActionId) : base(playerState) {
			this.sprintActionId = sprintActionId;
			this.readyActionId = readyActionId;
			// The Rewired player is looked up once here, from the description's controlling id,
			// and reused on every poll.
			player = ReInput.players.GetPlayer(PlayerState.Description.ControllingReWiredPlayerId);
		}

		protected override bool IsButtonPressed() {
			return player.GetButton(sprintActionId);
		}

		protected override bool IsReadyHeld() {
			return player.GetButton(readyActionId);
		}
	}
}
