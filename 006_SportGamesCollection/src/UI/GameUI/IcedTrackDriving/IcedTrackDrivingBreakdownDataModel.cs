/*
 * Supplies the iced track results screens with players ordered by their combined two attempt
 * times. The constructor sorts a private copy of the player states once, and every index the
 * getters receive refers to that sorted order. Ranks come from a DisciplineResult rebuilt from the
 * attempt totals on each call.
 */
namespace SportGamesCollection.UI.GameUI.IcedTrackDriving
{
	using SportGamesCollection.GameLogic;
	using System;

	public class IcedTrackDrivingBreakdownDataModel : IcedTrackDrivingBreakdownUIController.IDataModel
	{
		private readonly GameLogicModeIcedTrackDriving gameLogic;
		private GameLogicModeIcedTrackDriving.IcedTrackPlayerState[] sortedPlayers;

		public IcedTrackDrivingBreakdownDataModel(GameLogicModeIcedTrackDriving gameLogic)
		{
			this.gameLogic = gameLogic;

			// We need to sort the player states no matter which they are
			this.sortedPlayers = new GameLogicModeIcedTrackDriving.IcedTrackPlayerState[this.gameLogic.PlayerStates.Length];
			Array.Copy(this.gameLogic.PlayerStates, this.sortedPlayers, this.sortedPlayers.Length);

			// calculate final times for sorting
			var finalTimes = new float[this.sortedPlayers.Length];
			for (int i = 0; i < this.sortedPlayers.Length; i++)
			{
				var times = this.sortedPlayers[i].AttemptTimes;
				// A player missing either attempt time gets float.MaxValue and sorts last; e.g.
				// times 30.2 and 31.0 sort by 61.2, while 30.2 and 0 sort after everyone with both
				// times.
				if (times[0] == 0 || times[1] == 0)
				{
					finalTimes[i] = float.MaxValue;
				}
				else
				{
					finalTimes[i] = times[0];
					if(times[1] > 0)
					{
						finalTimes[i] += times[1];
					}
				}
			}
			// Sorts the players by the matching keys; Array.Sort is unstable, so players with
			// equal keys have no fixed order.
			Array.Sort(finalTimes, this.sortedPlayers);
		}
        /// <summary>
        /// Controlls how many players to show
        /// </summary>
		public int PlayerCount
		{
			get { return this.sortedPlayers.Length; }
		}
      
		public SportGamesCollection.GameLogic.BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
		{
			return this.sortedPlayers[index].Description;
		}

		public DisciplineResult GetResult() {
			var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.LowIsBest);
			for (int i = 0; i < this.sortedPlayers.Length; i++)
			{
				float totalTime = this.GetPlayerSeconds(i);

				// Lower totals rank better; the flag is passed as true when the total is zero or
				// less.
				result.AddPlayerScore(this.sortedPlayers[i].Description, totalTime, totalTime <= 0);
			}
			return result;
		}

		public int GetRank(int index)
		{
			// Builds the whole result on each call and adds one to the Rank it reports.
			return this.GetResult().GetResultFor(this.sortedPlayers[index].Description).Rank + 1;
		}

		public float GetPlayerSecondsFirstTry(int index) {
			var attempts = this.sortedPlayers[index].attempts;
			return attempts[0].TotalTime;
		}

		public float GetPlayerSecondsSecondTry(int index) {

			var attempts = this.sortedPlayers[index].attempts;
			return attempts[1].TotalTime;
		}
      
		/// <summary>
		/// Both attempts are read by position, so each player needs at least two attempts.
		/// </summary>
		public float GetPlayerSeconds(int index)
		{
			return this.GetPlayerSecondsFirstTry(index) + this.GetPlayerSecondsSecondTry(index);
		}
   }
}
