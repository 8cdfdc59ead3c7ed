/*
 * Connects the hammer throw game logic to its UI. Start checks the logic type and subscribes to
 * three events, and each handler starts a coroutine that calls the passed continuation only when
 * its UI finishes, so the logic waits for the UI. For each attempt, the start information runs
 * alongside the awaited throwing sequence, whose ThrowResult is then handed back. After each round
 * and at the end, the breakdown is shown with pausing blocked, and the final breakdown's result
 * goes to FinishDiscipline. InitPlayer builds one athlete per player state and shares the array
 * with ThrowingUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.HammerThrow;
using SportGamesCollection.UI.RewiredExt;
using UnityEngine;
using VALTERO.Logging;
using VALTERO.Tools;
using static SportGamesCollection.GameLogic.GameLogicModeHammerThrow;

namespace SportGamesCollection.UI.GameUI
{
    public class HammerThrowUIController : DisciplineUIController
    {
        GameLogicModeHammerThrow hammerThrowLogic;
        
        public HammerThrowThrowingUIController ThrowingUI;
        public HammerThrowBreakdownUIController BreakdownUI;
        public HammerThrowStartInformationUIController StartInformationUI;

        public GameObject[] Athletes;
        public GameObject AthleteAnchor;

        void Start()
        {
            // An exception is thrown if the active logic is not a GameLogicModeHammerThrow.
            if ((BaseGameLogicMode.Instance is GameLogicModeHammerThrow) == false)
            {
                throw new Exception(string.Format("JavelinThrowUIController can not be responsible for a non-javelinthrow game logic {0}!", BaseGameLogicMode.Instance.GetType()));
            }

            hammerThrowLogic = BaseGameLogicMode.Instance as GameLogicModeHammerThrow;
            hammerThrowLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            hammerThrowLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            hammerThrowLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);
            StartCoroutine(Introduction());
        }

        private void OnAllAttemptsFinished(Action @continue)
        {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        IEnumerator BreakdownCoroutine(Action @continue)
        {
            // IsPauseBlocked is true only while the breakdown is on screen.
            IsPauseBlocked = true;
            var breakDown = new BreakdownDataModel(hammerThrowLogic);
            yield return BreakdownUI.Show(breakDown);
            IsPauseBlocked = false;
            UIInputController.Instance.PopMainPlayer();
            var sortedPlayerList = new List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; ++i)
            {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }
            // The final standings come from the breakdown model, which sorts players by their best
            // attempt.
            FinishDiscipline(breakDown.GetResult());
        }

        void OnBeginAttemptForPlayer(Action<ThrowResult> @continue, int playerIndex)
        {
            StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
        }

        IEnumerator AttemptForPlayerCoroutine(Action<ThrowResult> @continue, int playerIndex)
        {
            var jtps = hammerThrowLogic.PlayerStates[playerIndex] as global::SportGamesCollection.GameLogic.GameLogicModeHammerThrow.HammerThrowPlayerState;
            SetActivePlayerUIIcons(playerIndex);
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, hammerThrowLogic.NumberOfAttempts, jtps.Description));
            var result = new global::SportGamesCollection.GameLogic.GameLogicModeHammerThrow.ThrowResult
            {
                DistanceInCentimeters = 100
            }; /// this replaces notthrown yet
            yield return ThrowingUI.Show(hammerThrowLogic, jtps, result);
            @continue(result);
        }
        
        void OnAfterAttemptForAllPlayers(Action callback)
        {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        /// <summary>
        /// The callback runs only after the breakdown coroutine completes.
        /// </summary>
        IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
        {
            IsPauseBlocked = true;
            yield return BreakdownUI.Show(new BreakdownDataModel(hammerThrowLogic));
            IsPauseBlocked = false;
            callback.Invoke();
        }

        /// <summary>
        /// Destroys any previously created athletes, then instantiates one per player state under
        /// AthleteAnchor, tinting its first material and its hammer with the team flag.
        /// </summary>
        protected override void InitPlayer()
        {
            for (int i = 0; i < Athletes.Length; i++)
            {
                if (Athletes[i] != null)
                {
                    Destroy(Athletes[i]);
                }
            }
            Athletes = new GameObject[hammerThrowLogic.PlayerStates.Length];

            for (int i = 0; i < hammerThrowLogic.PlayerStates.Length; ++i)
            {
                var athlete = new CharacterTypeB.DisciplineAthletes();
                // Picks the character's hammer throw athlete entry; if several match, the last one
                // wins.
                for (int j = 0; j < hammerThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; ++j)
                {
                    if (hammerThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is SportGamesCollection.Discipline.HammerThrowDescription)
                    {
                        athlete = hammerThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                    }
                }

                GameObject instance = Instantiate(athlete.AthletePrefab, AthleteAnchor.transform);
                Athletes[i] = instance;
                // Team1 to Team3 map to their materials; any other flag gets Team4.
                var material = hammerThrowLogic.PlayerStates[i].Description.Flag == TeamFlag.Team1 ? Team1 : hammerThrowLogic.PlayerStates[i].Description.Flag == TeamFlag.Team2 ? Team2 : hammerThrowLogic.PlayerStates[i].Description.Flag == TeamFlag.Team3 ? Team3 : Team4;
                SkinnedMeshRenderer mr = instance.GetComponentInChildren<SkinnedMeshRenderer>();
                if (mr != null)
                {
                    // Renderer.materials returns an array, so the edited array is assigned back to
                    // apply the team material.
                    Material[] mats = mr.materials;
                    mats[0] = material;
                    mr.materials = mats;
                }
                Hammer hammer = instance.GetComponent<Hammer>();
                hammer.SetColor(hammerThrowLogic.PlayerStates[i].Description.Flag);
            }
            // All athletes start hidden; ThrowingUI activates the one at player.Index for its
            // attempt.
            for (int i = 0; i < Athletes.Length; i++)
            {
                Athletes[i].SetActive(false);
            }
            ThrowingUI.Athletes = Athletes;
        }

        /// <summary>
        /// Breakdown view of the players, sorted by best attempt in descending order. The keys are
        /// negated bests, because Array.Sort orders ascending and moves the player states along
        /// with their keys. For example, bests 5000 and 6200 give keys −5000 and −6200, so the 6200
        /// player comes first. Order among equal bests is not guaranteed, since Array.Sort is not
        /// stable.
        /// </summary>
        class BreakdownDataModel : HammerThrowBreakdownUIController.IDataModel
        {
            private readonly GameLogicModeHammerThrow gameLogic;
            private readonly GameLogicModeHammerThrow.HammerThrowPlayerState[] sortedPlayers;
            
            public BreakdownDataModel(GameLogicModeHammerThrow gameLogic)
            {
                this.gameLogic = gameLogic;
                sortedPlayers = new HammerThrowPlayerState[this.gameLogic.PlayerStates.Length];
                Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);
                int[] scores = new int[sortedPlayers.Length];
                for (int i = 0; i < sortedPlayers.Length; ++i)
                {
                    scores[i] -= sortedPlayers[i].BestAttempt;
                }
                Array.Sort(scores, sortedPlayers);
            }

            public int PlayerCount
            {
                get { return sortedPlayers.Length; }
            }
            
            public int GetPlayerBestDistanceInCentimeter(int index)
            {
                return sortedPlayers[index].BestAttempt;
            }

            public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
            {
                return sortedPlayers[index].Description;
            }

            /// <summary>
            /// Builds a high-is-best result from every player's best distance in sorted order.
            /// </summary>
            public DisciplineResult GetResult()
            {
                DisciplineResult result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);
                for (int i = 0; i < sortedPlayers.Length; ++i)
                {
                    int score = GetPlayerBestDistanceInCentimeter(i);
                    result.AddPlayerScore(sortedPlayers[i].Description, score, false);
                }
                return result;
            }
            
            /// <summary>
            /// Builds a new result on every call and adds 1 to the Rank that DisciplineResult
            /// reports.
            /// </summary>
            public int GetRank(int index)
            {
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }
        }
    }
}
