/*
 * Runner steered by a human. Each check asks the Rewired player named by
 * ControllingReWiredPlayerId whether the sprint action went down this frame, so holding the button
 * counts as one press.
 */
using static SportGamesCollection.GameLogic.BaseGameLogicModeRunning;
using SportGamesCollection.PuzzleLogic;

namespace SportGamesCollection.UI.GameUI.DashRun
{
	public class HumanRunner : Runner
	{
		private readonly string sprintActionName;
		private readonly Rewired.Player player;
		
		public HumanRunner(BaseRunningPlayerState playerState, string sprintActionName) : base(playerState)
		{
			this.sprintActionName = sprintActionName;
			player = Rewired.ReInput.players.GetPlayer(PlayerState.Description.ControllingReWiredPlayerId);
		}

		protected override bool IsButtonPressed()
		{
			return player.GetButtonDown(sprintActionName);
		}
	}
}
