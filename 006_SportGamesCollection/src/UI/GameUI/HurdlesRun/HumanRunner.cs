/*
 * Feeds a hurdles runner from a Rewired player. The player is resolved once at construction from
 * the state's controlling id. Each input query reports whether the matching named action is
 * currently held.
 */
using Rewired;
using static SportGamesCollection.GameLogic.GameLogicModeRunningHurdles;

namespace SportGamesCollection.UI.GameUI.HurdlesRun
{

	public class HumanRunner : Runner
	{
		private readonly string sprintActionName;
		private readonly string readyActionName;
        private readonly string jumpActionName;

		private readonly Player player;

		public HumanRunner(RunningHurdlesPlayerState playerState, string sprintActionName, string readyActionName, string jumpActionName) : base(playerState)
		{
			this.sprintActionName = sprintActionName;
			this.readyActionName = readyActionName;
            this.jumpActionName = jumpActionName;
			player = ReInput.players.GetPlayer(PlayerState.Description.ControllingReWiredPlayerId);
		}

		protected override bool IsButtonPressed()
		{
			// GetButton reports the held state, so keeping sprint down drains stamina on every
			// fixed step of the input routine.
			return player.GetButton(sprintActionName);
		}

		protected override bool IsReadyHeld()
		{
			return player.GetButton(readyActionName);
		}

        protected override bool IsSecondaryButtonPressed()
        {
            return player.GetButton(jumpActionName);
        }
    }

}
