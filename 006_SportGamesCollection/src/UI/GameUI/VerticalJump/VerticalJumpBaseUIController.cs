/*
 * Binds vertical-jump screens to the running game mode and adapts its player states for the
 * breakdown table. Start checks that the global BaseGameLogicMode.Instance is a
 * GameLogicModeVerticalJump and keeps it for subclasses. BreakdownDataModel takes that logic and
 * keeps its own array of the player states, reordered to match the result ordering. It answers
 * every breakdown query from that array. Each GetResult call builds a fresh DisciplineResult from
 * the stored states, so results and ranks reflect the attempt data as it is when queried.
 */
using System;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.VerticalJump;
using VerticalJumpPlayerState = SportGamesCollection.GameLogic.GameLogicModeVerticalJump.VerticalJumpPlayerState;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public abstract class VerticalJumpBaseUIController : DisciplineUIController
	{
		protected GameLogicModeVerticalJump verticalJumpLogic;

		/// <summary>
		/// Subclasses that override Start must call this base version, or verticalJumpLogic stays
		/// null.
		/// </summary>
		protected virtual void Start()
		{
			if( !(BaseGameLogicMode.Instance is GameLogicModeVerticalJump))
				throw new Exception( string.Format( "VerticalJumpBaseUIController can not be responsible for a non-verticaljump game logic {0}!",
					BaseGameLogicMode.Instance.GetType()));
			verticalJumpLogic = BaseGameLogicMode.Instance as GameLogicModeVerticalJump;
		}

		protected class BreakdownDataModel : VerticalJumpBreakdownUIController.IDataModel
		{
			private readonly GameLogicModeVerticalJump gameLogic;
			/// <summary>
			/// A separate array from gameLogic.PlayerStates, so reordering it leaves the logic's
			/// own order unchanged.
			/// </summary>
			private VerticalJumpPlayerState[] sortedPlayers;

			public BreakdownDataModel( GameLogicModeVerticalJump gameLogic)
			{
				this.gameLogic = gameLogic;
				sortedPlayers = new VerticalJumpPlayerState[this.gameLogic.PlayerStates.Length];
				Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);
				int[] originalIndices = new int[sortedPlayers.Length];

				// The result is built while the copy is still in the logic's order. For each
				// player, originalIndices records the position j at which GetResultFor(j) returns
				// that player, and Array.Sort then orders sortedPlayers by those positions.
				// Example: copied players A, B, C with GetResultFor(0..2) yielding C, A, B give
				// keys [1, 2, 0], and the array becomes C, A, B.
				DisciplineResult tempResult = GetResult();
				for( int i = 0; i < sortedPlayers.Length; i++)
				{
					for( int j = 0; j < sortedPlayers.Length; j++)
						if( tempResult.GetResultFor( j).Player == sortedPlayers[i].Description)
							originalIndices[i] = j;
				}

				Array.Sort(originalIndices, sortedPlayers);
			}

			public int PlayerCount { get { return sortedPlayers.Length; } }
			public int AttemptCount { get { return gameLogic.NumberOfAttempts; } }

			public int? GetPlayerHeightInCentimeters( int index, int attempt)
			{
				int result = sortedPlayers[index].attempts[attempt];
				// Negative stored values become null, meaning no height for that attempt; zero
				// passes through as 0.
				return result >= 0 ? (int?) result : (int?) null;
			}

			public BaseGameLogicMode.PlayerDescription GetPlayerDescription( int index)
			{
				return sortedPlayers[index].Description;
			}

			public DisciplineResult GetResult()
			{
				// HighIsBest ranks the greatest best-attempt height first; fouls and the best
				// attempt's index are added alongside it.
				DisciplineResult result = new DisciplineResult( DisciplineResult.DisciplineResultSortType.HighIsBest);

				for( int i = 0; i < sortedPlayers.Length; i++)
				{
					VerticalJumpPlayerState player = sortedPlayers[i];
					int bestAttempt = player.BestAttempt;
					result.AddPlayerScore( sortedPlayers[i].Description, bestAttempt, player.Fouls, false, player.BestAttemptIndex);
				}

				return result;
			}

			public int GetRank( int index)
			{
				// Rebuilds the whole result on every call, and adds one to the result's Rank for
				// display, so a Rank of 0 shows as 1.
				return GetResult().GetResultFor( sortedPlayers[index].Description).Rank + 1;
			}
		}
	}
}
