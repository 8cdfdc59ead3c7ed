/*
 * Runs a curling competition as a coroutine: it picks a two-player duel, a three-player ladder or
 * a four-player knockout from the player count. Each match goes through StartMatch. When both
 * players are computers, StartMatch rolls the end scores itself. Otherwise it drives the throws,
 * and the end scoring, through UnityEvents whose listeners get an Action to call when they are
 * done. Each schedule fills a MatchesResult subclass through per-match callbacks and stores it in
 * a holder object, which Gameplay then passes to AllMatchesCompleted. CurlingPlayerState carries
 * the per-end points and the throw flags shared between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALTERO.Logging;
using SportGamesCollection.UI.GameUI.Curling;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace SportGamesCollection.GameLogic
{
	/// <summary>
	/// Core game logic for the Curling discipline.
	/// </summary>
	public abstract class BaseGameLogicModeCurling : BaseGameLogicMode
	{
		/// <summary>
		/// The first three values are knockout rounds, where MustHaveWinner forces extra ends on a
		/// draw; the last three are the three-player ladder games, which may end level.
		/// </summary>
		public enum MatchType
		{
			SemiFinals,
			Finals,
			ThirdPlace,

			FirstMatch,
			SecondMatch,
			ThirdMatch
		}

		/// <summary>
		/// Not read anywhere in this class.
		/// </summary>
		public CurlingUIController.PlayerAthletes[] Athletes;

		private static bool MustHaveWinner(MatchType m)
		{
			switch(m)
			{
				case MatchType.Finals:
				case MatchType.SemiFinals:
				case MatchType.ThirdPlace:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Reads the Finished flag that ThrowForPlayer clears before a throw and sets after it; any
		/// state that is not a CurlingPlayerState makes the cast yield null and the access throw.
		/// </summary>
		public bool AllPlayersFinished
		{
			get
			{
				for(int i = 0; i < PlayerStates.Length; i++)
				{
					var state = PlayerStates[i] as CurlingPlayerState;
					if(!state.Finished)
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// The number of ends per match (equal for all matches).
		/// </summary>
		public int NumberOfEnds
		{
			get { return 3; }
		}

		/// <summary>
		/// The number of stones thrown per end, per player.
		/// </summary>
		public int NumberOfStones
		{
			get { return 4; }
		}

		protected BaseGameLogicModeCurling()
		{
		}

		protected override PlayerState CreateState(int index, PlayerDescription playerDescription)
		{
			return new CurlingPlayerState
			{
				Index = index,
				Description = playerDescription
			};
		}

		protected override IEnumerator InitializationImplementation()
		{
			for (int i = 0; i < PlayerStates.Length; i++)
			{
				yield return null;
			}
		}

		protected override void BeginGameImpl()
		{
			StartCoroutine(Gameplay());
		}

		/// <summary>
		/// Clears the shared match data before any match starts, then runs one whole schedule and
		/// reports the filled result once it ends.
		/// </summary>
		private IEnumerator Gameplay()
		{
			if(GloballySharedActiveCurlingMatchData.CurrentMatch != null)
			{
				GloballySharedActiveCurlingMatchData.CurrentMatch.Reset();
			}

			int playerCount = PlayerStates.Length;
			// A nested iterator cannot hand back a value or take ref/out parameters, so each
			// schedule writes its result into this holder instead.
			var resultsKeeper = new MatchesResultsKeeper();

			if(playerCount == 2)
			{
				yield return Gameplay2Player(resultsKeeper);
			}
			else if(playerCount == 3)
			{
				// Any count other than 2 or 3 takes the four-player path, which indexes
				// PlayerStates 0 to 3.
				yield return Gameplay3Player(resultsKeeper);
			}
			else
			{
				yield return Gameplay4Player(resultsKeeper);
			}

			yield return SignalAndWait(AllMatchesCompleted, resultsKeeper.Result);
		}

		private class MatchesResultsKeeper
		{
			public MatchesResult Result;
		}

		public abstract class MatchesResult
		{
			protected MatchesResult()
			{
			}
		}

		public class DuelResult : MatchesResult
		{
			public MatchResult Result;
		}

		public class LadderResult : MatchesResult
		{
			/// <summary>
			/// Slots start in player order with zero points; slot i holds player index i, so
			/// RecordMatch expects MatchResult indices in 0..participantCount-1.
			/// </summary>
			public LadderResult(int participantCount)
			{
				PlayedMatches = new List<MatchResult>();
				Placements = new Place[participantCount];
				for(int i = 0; i < participantCount; i++)
				{
					Placements[i].PlayerIndex = i;
				}
			}

			public List<MatchResult> PlayedMatches { get; private set; }

			public Place[] Placements { get; private set; }

			/// <summary>
			/// Each player's match score (total end points, not a win) is added to their running
			/// sum; e.g. 4-2 then 1-3 gives the shared player 4+3=7.
			/// </summary>
			public void RecordMatch(MatchResult result)
			{
				AddPoints(result.Player1Index, result.Player1Result);
				AddPoints(result.Player2Index, result.Player2Result);
				PlayedMatches.Add(result);
			}

			/// <summary>
			/// Finds the slot by player index, because the array is reordered after every addition,
			/// then re-sorts by sum, highest first; players with equal sums have no fixed order
			/// between them.
			/// </summary>
			private void AddPoints(int playerIndex, int points)
			{
				for(int i = 0; i < Placements.Length; i++)
				{
					if(Placements[i].PlayerIndex == playerIndex)
					{
						Placements[i].PointsSum += points;
						break;
					}
				}
				Array.Sort(Placements, (a, b) => -a.PointsSum.CompareTo(b.PointsSum));
			}

			public struct Place
			{
				public int PlayerIndex;
				public int PointsSum;
			}
		}

		public class TournamentResult : MatchesResult
		{
			public MatchResult FirstSemifinals;
			public MatchResult SecondSemifinals;
			public MatchResult Finals;
			public MatchResult ThirdPlace;
		}

		/// <summary>
		/// With two players, one Finals match decides everything, so a draw after the last end
		/// always forces extra ends.
		/// </summary>
		private IEnumerator Gameplay2Player(MatchesResultsKeeper resultsKeeper)
		{
			var result = new DuelResult();
			var match1Result = new MatchResult { Player1Index = PlayerStates[0].Index, Player2Index = PlayerStates[1].Index };
			yield return StartMatch(MatchType.Finals,
				result,
				(CurlingPlayerState) PlayerStates[0],
				(CurlingPlayerState) PlayerStates[1],
				(result1, result2) =>
				{
					match1Result.Player1Result = result1;
					match1Result.Player2Result = result2;
					result.Result = match1Result;
				});

			resultsKeeper.Result = result;
		}

		/// <summary>
		/// Round robin: 1 vs 2, then 0 vs 1, then 0 vs 2, each recorded into the ladder as soon as
		/// its callback fires.
		/// </summary>
		private IEnumerator Gameplay3Player(MatchesResultsKeeper resultsKeeper)
		{
			var result = new LadderResult(3);
			var match1Result = new MatchResult { Player1Index = PlayerStates[1].Index, Player2Index = PlayerStates[2].Index };
			yield return StartMatch(MatchType.FirstMatch,
				result,
				(CurlingPlayerState) PlayerStates[1],
				(CurlingPlayerState) PlayerStates[2],
				(result1, result2) =>
				{
					match1Result.Player1Result = result1;
					match1Result.Player2Result = result2;
					result.RecordMatch(match1Result);
				});

			var match2Result = new MatchResult { Player1Index = PlayerStates[0].Index, Player2Index = PlayerStates[1].Index };
			yield return StartMatch(MatchType.SecondMatch,
				result,
				(CurlingPlayerState) PlayerStates[0],
				(CurlingPlayerState) PlayerStates[1],
				(result1, result2) =>
				{
					match2Result.Player1Result = result1;
					match2Result.Player2Result = result2;
					result.RecordMatch(match2Result);
				});

			var match3Result = new MatchResult { Player1Index = PlayerStates[0].Index, Player2Index = PlayerStates[2].Index };
			yield return StartMatch(MatchType.ThirdMatch,
				result,
				(CurlingPlayerState) PlayerStates[0],
				(CurlingPlayerState) PlayerStates[2],
				(result1, result2) =>
				{
					match3Result.Player1Result = result1;
					match3Result.Player2Result = result2;
					result.RecordMatch(match3Result);
				});

			resultsKeeper.Result = result;
		}

		/// <summary>
		/// Semifinals are 1 vs 2 and 0 vs 3; their losers play for third place before the winners
		/// play the final.
		/// </summary>
		private IEnumerator Gameplay4Player(MatchesResultsKeeper resultsKeeper)
		{
			var result = new TournamentResult();
			var match1Result = new MatchResult { Player1Index = PlayerStates[1].Index, Player2Index = PlayerStates[2].Index };
			yield return StartMatch(MatchType.SemiFinals,
				result,
				(CurlingPlayerState) PlayerStates[1],
				(CurlingPlayerState) PlayerStates[2],
				(result1, result2) =>
				{
					match1Result.Player1Result = result1;
					match1Result.Player2Result = result2;
					result.FirstSemifinals = match1Result;
				});

			var match2Result = new MatchResult { Player1Index = PlayerStates[0].Index, Player2Index = PlayerStates[3].Index };
			yield return StartMatch(MatchType.SemiFinals,
				result,
				(CurlingPlayerState) PlayerStates[0],
				(CurlingPlayerState) PlayerStates[3],
				(result1, result2) =>
				{
					match2Result.Player1Result = result1;
					match2Result.Player2Result = result2;
					result.SecondSemifinals = match2Result;
				});

			// On equal scores the first-listed player counts as winner and the other as loser, so
			// the two picks never coincide; semifinals are MustHaveWinner, so a draw is already
			// resolved by extra ends.
			int winnerMatch1ID = match1Result.Player1Result >= match1Result.Player2Result ? 1 : 2;
			int winnerMatch2ID = match2Result.Player1Result >= match2Result.Player2Result ? 0 : 3;

			int looserMatch1ID = match1Result.Player1Result < match1Result.Player2Result ? 1 : 2;
			int looserMatch2ID = match2Result.Player1Result < match2Result.Player2Result ? 0 : 3;

			var thirdPlaceMatchResult = new MatchResult() {Player1Index = PlayerStates[looserMatch1ID].Index, Player2Index = PlayerStates[looserMatch2ID].Index};
			yield return StartMatch(MatchType.ThirdPlace,
				result,
				(CurlingPlayerState) PlayerStates[looserMatch1ID],
				(CurlingPlayerState) PlayerStates[looserMatch2ID],
				(result1, result2) =>
				{
					thirdPlaceMatchResult.Player1Result = result1;
					thirdPlaceMatchResult.Player2Result = result2;
					result.ThirdPlace = thirdPlaceMatchResult;
				});

			var finalsMatchResult = new MatchResult() {Player1Index = PlayerStates[winnerMatch1ID].Index, Player2Index = PlayerStates[winnerMatch2ID].Index};
			yield return StartMatch(MatchType.Finals,
				result,
				(CurlingPlayerState) PlayerStates[winnerMatch1ID],
				(CurlingPlayerState) PlayerStates[winnerMatch2ID],
				(result1, result2) =>
				{
					finalsMatchResult.Player1Result = result1;
					finalsMatchResult.Player2Result = result2;
					result.Finals = finalsMatchResult;
				});

			resultsKeeper.Result = result;
		}

		public class CurlingPlayerState : PlayerState
		{
			/// <summary>
			/// One entry per completed end of the current match; its count doubles as the
			/// zero-based index of the end being played.
			/// </summary>
			private List<int> pointsPerEnd = new List<int>();
			public bool Finished;

			/// <summary>
			/// Throw counter within the current end; StartMatch resets it to 0 at each end and
			/// increments it after each throw.
			/// </summary>
			public int StoneIndex;

			public int PointsAcrossAllEnds
			{
				get
				{
					int sum = 0;
					for(int i = 0; i < pointsPerEnd.Count; i++)
					{
						sum += pointsPerEnd[i];
					}
					return sum;
				}
			}

			public int EndIndex
			{
				get { return pointsPerEnd.Count; }
			}

			public ICollection<int> PointsPerEnd
			{
				get { return pointsPerEnd; }
			}

			/// <summary>
			/// Must run before a match so that totals and EndIndex start from zero; stone and
			/// finished flags are reset elsewhere.
			/// </summary>
			public void BeginNewMatch()
			{
				pointsPerEnd.Clear();
			}

			public void AddEndResult(int points)
			{
				pointsPerEnd.Add(points);
			}
		}

		/// <summary>
		/// Runs one match and reports both players' totals through callback, before MatchFinished
		/// is signalled, so the competitionResult passed to that event already includes this match.
		/// </summary>
		private IEnumerator StartMatch(MatchType typeOfMatch, MatchesResult competitionResult, CurlingPlayerState playerState1, CurlingPlayerState playerState2, Action<int, int> callback)
		{
			playerState1.BeginNewMatch();
			playerState2.BeginNewMatch();

			int numberOfEndsToPlay = NumberOfEnds;

			// A match between two computers is simulated without yielding and raises none of the
			// match, end or throw events.
			bool AIOnlyGame = playerState1.Description.IsComputer && playerState2.Description.IsComputer;

			if(AIOnlyGame)
			{
				for(int endIndex = 0; endIndex < numberOfEndsToPlay; endIndex++)
				{
					// new end
					playerState1.StoneIndex = 0;
					playerState2.StoneIndex = 0;

					// compute the number of points
					float aiProbability1 = Random.Range(0, playerState1.Description.ComputerStrength);
					float aiProbability2 = Random.Range(0, playerState2.Description.ComputerStrength);

					int pointsPlayer1 = 0;
					int pointsPlayer2 = 0;
					// Each simulated end scores 1 to 3 points for exactly one player: whoever
					// draws the higher random value, with ties going to player 2. For example, P1
					// 2+0+0 against P2 0+1+1 is a 2-2 draw.
					if(aiProbability1 > aiProbability2)
					{
						pointsPlayer1 = Random.Range(0, 3) + 1;
					}
					else
					{
						pointsPlayer2 = Random.Range(0, 3) + 1;
					}

					playerState1.AddEndResult(pointsPlayer1);
					playerState2.AddEndResult(pointsPlayer2);

					// check if there's a draw
					if(playerState1.PointsAcrossAllEnds == playerState2.PointsAcrossAllEnds && endIndex + 1 == numberOfEndsToPlay)
					{
						if(MustHaveWinner(typeOfMatch))
						{
							// Raising the bound inside the for loop adds one more end; a
							// MustHaveWinner match keeps adding ends until the totals differ after
							// the last one.
							numberOfEndsToPlay++;
						}
					}
				}
			}
			else
			{
				bool confirmed = false;
				Action confirm = () => confirmed = true;
				// Listeners receive confirm and must call it; until then this coroutine polls once
				// per frame.
				MatchStarts.Invoke(confirm, typeOfMatch, playerState1.Index, playerState2.Index);
				while(!confirmed) yield return null;

				int currentEnd = 0;
				while(currentEnd < numberOfEndsToPlay)
				{
					// new end
					playerState1.StoneIndex = 0;
					playerState2.StoneIndex = 0;

					int stone = 0;

					// Players alternate within each round, player 1 first, for NumberOfStones
					// rounds, so an end has 8 throws.
					while(stone < NumberOfStones)
					{
						yield return ThrowForPlayer(playerState1, playerState2);
						playerState1.StoneIndex++;
						yield return ThrowForPlayer(playerState2, playerState1);
						playerState2.StoneIndex++;

						stone++;
					}

					// Launch the end
					{
						MatchCurrentResult recordedResult = new MatchCurrentResult();
						bool confirmed2 = false;
						Action<MatchCurrentResult> confirmThrow = (result) =>
						{
							recordedResult = result;
							confirmed2 = true;
						};
						// A listener must call confirmThrow with the end's points for this pair;
						// the coroutine waits a frame at a time until it does.
						ComputeMatchResults.Invoke(confirmThrow, playerState1.Index, playerState2.Index);
						while(!confirmed2) yield return null;

						Debug.LogFormat("Match result: P1={0}pts P2={1}pts", recordedResult.PointsFirstPlayer, recordedResult.PointsSecondPlayer);
						playerState1.AddEndResult(recordedResult.PointsFirstPlayer);
						playerState2.AddEndResult(recordedResult.PointsSecondPlayer);
					}

					// check if there's a draw
					if(playerState1.PointsAcrossAllEnds == playerState2.PointsAcrossAllEnds && currentEnd + 1 == numberOfEndsToPlay)
					{
						if(MustHaveWinner(typeOfMatch))
						{
							Debug.LogFormat("DRAW! Need to play another end...");
							numberOfEndsToPlay++;
						}
					}

					// Listeners receive running totals across all ends so far, not the points of
					// this end.
					yield return SignalAndWait(EndFinished, new MatchResult
					{
						Player1Index = playerState1.Index,
						Player2Index = playerState2.Index,
						Player1Result = playerState1.PointsAcrossAllEnds,
						Player2Result = playerState2.PointsAcrossAllEnds
					}, competitionResult);

					yield return SignalAndWait(AfterSetForAllPlayers);

					currentEnd++;
				}
			}

			callback.Invoke(playerState1.PointsAcrossAllEnds, playerState2.PointsAcrossAllEnds);

			if(!AIOnlyGame)
			{
				yield return SignalAndWait(MatchFinished, new MatchResult
				{
					Player1Index = playerState1.Index,
					Player2Index = playerState2.Index,
					Player1Result = playerState1.PointsAcrossAllEnds,
					Player2Result = playerState2.PointsAcrossAllEnds
				}, competitionResult);
			}
		}


		public class MatchCurrentResult
		{
			public int PointsFirstPlayer;
			public int PointsSecondPlayer;
		}


		public class MatchResult
		{
			public int Player1Index;
			public int Player1Result;
			public int Player2Index;
			public int Player2Result;
		}

		/// <summary>
		/// Sequences one throw: pre-start countdown, the throw itself, then the after-throw signal.
		/// Finished is false throughout the first two phases, which is what AllPlayersFinished
		/// reports.
		/// </summary>
		private IEnumerator ThrowForPlayer(CurlingPlayerState currentPlayerState, CurlingPlayerState otherPlayerState)
		{
			currentPlayerState.Finished = false;

			// Start stone throwing countdown period.
			yield return SignalAndWait(ExecutePreStartPhaseForPlayer, currentPlayerState.Index);

			// Wait for stone throw from player.
			yield return SignalAndWait(ExecuteThrowForPlayer, currentPlayerState.Index);

			// Finished
			currentPlayerState.Finished = true;
			yield return SignalAndWait(AfterThrowForOnePlayer, currentPlayerState.Index);
		}


		[Serializable]
		public class MatchResultsWithMatchResultCallback : UnityEvent<Action<MatchCurrentResult>, int, int>
		{
		}

		/// <summary>
		/// Called after beginning a match, before starting the set count-down.
		/// </summary>
		public MatchStartEventWithCallback MatchStarts = new MatchStartEventWithCallback();

		[Serializable]
		public class MatchStartEventWithCallback : UnityEvent<Action, MatchType, int, int>
		{
		}

		public PlayerEventWithCallback ExecutePreStartPhaseForPlayer = new PlayerEventWithCallback();

		public PlayerEventWithCallback ExecuteThrowForPlayer = new PlayerEventWithCallback();

		public GenericEventWithCallback AfterSetForAllPlayers = new GenericEventWithCallback();

		[Serializable]
		public class AllMatchesCompletedEventWithCallback : UnityEvent<Action, MatchesResult>
		{
		}

		/// <summary>
		/// Called when the competition is finished and results are available.
		/// </summary>
		public AllMatchesCompletedEventWithCallback AllMatchesCompleted = new AllMatchesCompletedEventWithCallback();

		/// <summary>
		/// Called when the match is finished and results are available.
		/// </summary>
		public MatchFinishedEventWithCallback MatchFinished = new MatchFinishedEventWithCallback();

		/// <summary>
		/// Called after all players finished the throwing.
		/// </summary>
		public EndFinishedEventWithCallback EndFinished = new EndFinishedEventWithCallback();

		[Serializable]
		public class MatchFinishedEventWithCallback : UnityEvent<Action, MatchResult, MatchesResult>
		{
		}

		[Serializable]
		public class EndFinishedEventWithCallback : UnityEvent<Action, MatchResult, MatchesResult>
		{
		}

		public PlayerEventWithCallback AfterThrowForOnePlayer = new PlayerEventWithCallback();

		/// <summary>
		/// Called after all stones of an end were thrown, to compute the points of the end.
		/// </summary>
		public MatchResultsWithMatchResultCallback ComputeMatchResults = new MatchResultsWithMatchResultCallback();
	}
}
