/*
 * Shared base for skiing discipline UI controllers. Start binds to the skiing game logic
 * singleton. The nested BreakdownDataModel orders players by final time for the breakdown screen
 * and builds the discipline result.
 */
using System;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Skiing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Animations;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Skiing {
    public abstract class SkiingBaseUIController : DisciplineUIController {
        protected BaseGameLogicModeSkiing skiingLogic;

        /// <summary>
        /// A subclass overriding Start has to call this one, or skiingLogic stays null; it throws
        /// if the running logic is not a skiing mode.
        /// </summary>
        protected virtual void Start() {
            if (!(BaseGameLogicMode.Instance is BaseGameLogicModeSkiing)) {
                throw new Exception("SkiingBaseUIController can not be responsible for a non-skiing game logic " +
                                    $"{BaseGameLogicMode.Instance.GetType()}!");
            }

            skiingLogic = BaseGameLogicMode.Instance as BaseGameLogicModeSkiing;
        }

        protected class BreakdownDataModel : SkiingBreakdownUIController.IDataModel {
            private readonly BaseGameLogicModeSkiing gameLogic;
            private BaseGameLogicModeSkiing.SkiingPlayerState[] sortedPlayers;

            public BreakdownDataModel(BaseGameLogicModeSkiing gameLogic) {
                this.gameLogic = gameLogic;

                // determine sorted player array
                sortedPlayers = new BaseGameLogicModeSkiing.SkiingPlayerState[this.gameLogic.PlayerStates.Length];
                Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

                // Keys are final times in whole hundredths, truncated, so 83.456 s becomes 8345. A
                // zero time becomes 100000, which sorts that player after anyone under 1000
                // seconds.
                int[] finalTimeArray = new int[sortedPlayers.Length];
                for (int i = 0; i < sortedPlayers.Length; ++i) {
                    finalTimeArray[i] = (int)(sortedPlayers[i].FinalTimeSeconds * 100.0f);
                    if (finalTimeArray[i] == 0) {
                        finalTimeArray[i] = 100000;
                    }
                }

                // Sorting the keys ascending reorders sortedPlayers in step, fastest first.
                System.Array.Sort(finalTimeArray, sortedPlayers);
            }


            public int PlayerCount => sortedPlayers.Length;
            public int AttemptCount => gameLogic.NumberOfAttempts;

            /// <summary>
            /// Sums the player's attempt times, but a non-positive entry clears the sum built so
            /// far; 40.5 and 42.0 give 82.5, while 40.5 and 0 give 0.
            /// </summary>
            public float GetPlayerTotalTimeInSeconds(int index) {
                float overallTime = 0.0f;
                for (int i = 0; i < sortedPlayers[index].TimePerAttempt.Length; ++i) {
                    if (sortedPlayers[index].TimePerAttempt[i] > 0.0f) {
                        overallTime += sortedPlayers[index].TimePerAttempt[i];
                    }
                    else {
                        overallTime = 0.0f;
                    }
                }

                return overallTime;
            }

            public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index) {
                return sortedPlayers[index].Description;
            }

            /// <summary>
            /// Scores are final times in seconds with LowIsBest sorting; the disqualified flag and
            /// the time in whole hundredths are passed alongside each score.
            /// </summary>
            public DisciplineResult GetResult() {
                var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.LowIsBest);

                for (int i = 0; i < sortedPlayers.Length; ++i) {
                    var playerState = sortedPlayers[i];
                    float score = playerState.FinalTimeSeconds;

                    result.AddPlayerScore(sortedPlayers[i].Description, score, 0, playerState.Disqualified,
                        (int)(playerState.FinalTimeSeconds * 100.0f));
                }

                return result;
            }

            /// <summary>
            /// Rebuilds the whole result on each call and adds one to the Rank reported for that
            /// player.
            /// </summary>
            public int GetRank(int index) {
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }
        }
    }
}
