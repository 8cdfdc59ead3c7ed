/*
 * Provides a shared base for ski-jump UI controllers: on Start it takes the running game logic
 * singleton, throws if that mode is not a ski-jump mode, and keeps it as skiJumpLogic. The nested
 * BreakdownDataModel serves the results table. It copies the logic's player states and orders them
 * by total points, highest first. It then answers every index-based query (name, attempt points,
 * totals, rank) against that sorted order, so row 0 of the breakdown is the leader.
 */
using SportGamesCollection.GameLogic;
using System;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public abstract class SkiJumpBaseUIController : DisciplineUIController
    {
        /// <summary>
        /// Null until Start runs, so subclasses must not read it in Awake or in any code that runs
        /// before this base Start.
        /// </summary>
        protected BaseGameLogicModeSkiJump skiJumpLogic = null;

        protected SkiJumpBaseUIController() { }

        protected virtual void Start()
        {
            // The `is` check also rejects a null Instance, but the message then calls GetType on
            // it.
            if (!(BaseGameLogicMode.Instance is BaseGameLogicModeSkiJump))
            {
                throw new Exception(String.Format("SkiJumpBaseUIController can not be responsible for a non-skiJump game logic {0}!", BaseGameLogicMode.Instance.GetType()));
            }

            skiJumpLogic = BaseGameLogicMode.Instance as BaseGameLogicModeSkiJump;
        }

        /// <summary>
        /// Takes a snapshot of the ranking when it is constructed; create a new model after points
        /// change, because the sorted order is not refreshed.
        /// </summary>
        protected class BreakdownDataModel : SkiJumpBreakdownUIController.IDataModel
        {
            private readonly BaseGameLogicModeSkiJump gameLogic;
            private BaseGameLogicModeSkiJump.SkiJumpPlayerState[] sortedPlayers;


            public BreakdownDataModel(BaseGameLogicModeSkiJump gameLogic)
            {
                this.gameLogic = gameLogic;
                // Sorting happens on this copied array only, so gameLogic.PlayerStates keeps its
                // own order.
                sortedPlayers = new BaseGameLogicModeSkiJump.SkiJumpPlayerState[this.gameLogic.PlayerStates.Length];
                System.Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

                // Keys are negated whole points so an ascending sort puts the best first: totals
                // 120.7 and 95.2 give keys -120 and -95, so the 120.7 player lands at index 0.
                // Totals that truncate to the same integer tie, and Array.Sort is not stable, so
                // their order is unspecified.
                int[] sortingValues = new int[sortedPlayers.Length];
                for (int i = 0; i < sortedPlayers.Length; i++)
                {
                    sortingValues[i] = -((int)sortedPlayers[i].TotalPoints);
                }
                System.Array.Sort<int, BaseGameLogicModeSkiJump.SkiJumpPlayerState>(sortingValues, sortedPlayers);
            }

            public int PlayerCount
            {
                get { return sortedPlayers.Length; }
            }

            public int AttemptCount
            {
                get { return gameLogic.NumberOfAttempts; }
            }

            /// <summary>
            /// Index is a position in the sorted order, not in gameLogic.PlayerStates; a
            /// non-positive first-attempt result is reported as 0, for example -1 gives 0.
            /// </summary>
            public float GetPointsAttempt1(int index)
            {
                float results = 0;

                if (sortedPlayers[index].PointsPerAttempt[0].Result > 0)
                {
                    results += sortedPlayers[index].PointsPerAttempt[0].Result;
                }
                else
                {
                    results = 0;
                }

                return results;
            }

            /// <summary>
            /// Same as GetPointsAttempt1 but reads PointsPerAttempt[1], so each player needs at
            /// least two attempt entries.
            /// </summary>
            public float GetPointsAttempt2(int index)
            {
                float results = 0;

                if (sortedPlayers[index].PointsPerAttempt[1].Result > 0)
                {
                    results += sortedPlayers[index].PointsPerAttempt[1].Result;
                }
                else
                {
                    results = 0;
                }

                return results;
            }

            public float GetTotalPoints(int index)
            {
                float results = 0;
                // Adds up every positive attempt result in PointsPerAttempt; for results 45 and 52
                // the loop returns 97.
                for (int i = 0; i < sortedPlayers[index].PointsPerAttempt.Length; i++)
                {
                    if (sortedPlayers[index].PointsPerAttempt[i].Result > 0)
                    {
                        results += sortedPlayers[index].PointsPerAttempt[i].Result;
                    }
                    else
                    {
                        results = 0;
                    }
                }
                return results;
            }

            public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
            {
                return sortedPlayers[index].Description;
            }

            /// <summary>
            /// Rebuilds the result from TotalPoints on every call, so each GetRank call does a full
            /// rebuild.
            /// </summary>
            public DisciplineResult GetResult()
            {
                DisciplineResult results = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);

                for (int i = 0; i < sortedPlayers.Length; ++i)
                {
                    BaseGameLogicModeSkiJump.SkiJumpPlayerState playerState = sortedPlayers[i];
                    float score = playerState.TotalPoints;

                    results.AddPlayerScore(sortedPlayers[i].Description, score, false);
                }

                return results;
            }

            public int GetRank(int index)
            {
                // Looks the player up by Description in a freshly built result and adds one to the
                // Rank it reports before returning it.
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }

        }

    }
}
