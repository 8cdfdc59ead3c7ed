/*
 * Drives the on-screen flow of a shot put discipline by reacting to events raised by the shot put
 * game logic. Start binds to the logic singleton and subscribes three handlers. For each player
 * attempt, the handler runs the start information and throwing screens and returns a ThrowResult
 * through the supplied callback. After each round, it shows a ranking breakdown before calling
 * back. When all attempts are over, it shows a final breakdown and reports a DisciplineResult.
 * InitPlayer spawns one team-coloured athlete model per player and passes the set to the throwing
 * UI, while the nested BreakdownDataModel snapshots the players ordered by best attempt.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SportGamesCollection.Character;
using SportGamesCollection.UI.GameUI.ShotPut;

namespace SportGamesCollection.UI.GameUI.ShotPut {
    public class ShotPutUIController : DisciplineUIController {
        private GameLogicModeShotPut shotPutLogic;
        public ShotPutThrowingUIController ThrowingUI;
        public ShotPutBreakdownUIController BreakdownUI;
        public ShotPutStartInformationUIController StartInformationUI;
        public GameObject[] Athletes;
        public GameObject AthleteAnchor;

        /// <summary>
        /// Resolves the shared game logic instance and wires the event handlers before the
        /// introduction runs; if the instance belongs to another mode it throws, so the controller
        /// does not continue against a different discipline.
        /// </summary>
        private void Start() {
            if (!(BaseGameLogicMode.Instance is GameLogicModeShotPut)) {
                throw new Exception("JavelinThrowUIController can not be responsible for " +
                                    $"a non-javelinthrow game logic {BaseGameLogicMode.Instance.GetType()}!");
            }

            shotPutLogic = BaseGameLogicMode.Instance as GameLogicModeShotPut;


            shotPutLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            shotPutLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            shotPutLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);
            
            // Started only after the three listeners are attached, so any event the logic raises
            // from here on reaches this controller.
            StartCoroutine(Introduction());
        }

        /// <summary>
        /// Runs the final breakdown as a coroutine so the event handler returns immediately.
        /// </summary>
        private void OnAllAttemptsFinished(Action @continue) {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        private IEnumerator BreakdownCoroutine(Action @continue) {
            // Pause stays blocked for as long as the breakdown coroutine is running.
            IsPauseBlocked = true;
            // Built once here so the breakdown screen and the reported result use the same player
            // order.
            var breakDown = new BreakdownDataModel(shotPutLogic);
            yield return BreakdownUI.Show(breakDown);
            IsPauseBlocked = false;

            // Happens after the breakdown closes and before the discipline result is reported.
            UIInputController.Instance.PopMainPlayer();

            List<BaseGameLogicMode.PlayerDescription> sortedPlayerList =
                new List<BaseGameLogicMode.PlayerDescription>();
            for (var i = 0; i < breakDown.PlayerCount; i++) {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }
            
            // The result ranks players by their best attempt in centimetres, higher being better.
            FinishDiscipline(breakDown.GetResult());
        }

        private void OnBeginAttemptForPlayer(Action<GameLogicModeShotPut.ThrowResult> @continue, int playerIndex) {
            StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
        }

        private IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeShotPut.ThrowResult> @continue,
            int playerIndex) {
            // The player's state supplies the attempt index and description for the information
            // panel and is also handed to the throwing screen.
            var jtps = shotPutLogic.PlayerStates[playerIndex] as GameLogicModeShotPut.ShotPutPlayerState;

            SetActivePlayerUIIcons(playerIndex);

            // Started as its own coroutine and not awaited, so the information panel runs
            // alongside the throwing screen rather than before it.
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex,
                shotPutLogic.NumberOfAttempts,
                jtps.Description));

            // The result starts at 100 centimetres, is handed to the throwing screen, and goes to
            // @continue once that screen's coroutine completes.
            var result = new GameLogicModeShotPut.ThrowResult {
                DistanceInCentimeters = 100,
            };
            yield return ThrowingUI.Show(shotPutLogic, jtps, result);

            @continue(result);
        }

        private void OnAfterAttemptForAllPlayers(Action callback) {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        /// <summary>
        /// Shows the current standings with pause blocked, and only calls the logic's callback
        /// after BreakdownUI.Show completes.
        /// </summary>
        private IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback) {
            IsPauseBlocked = true;
            yield return BreakdownUI.Show(new BreakdownDataModel(shotPutLogic));
            IsPauseBlocked = false;

            callback();
        }
        
        /// <summary>
        /// Rebuilds the athlete models. Any models from an earlier call are destroyed, then one is
        /// spawned under AthleteAnchor per player state, tinted by team, left inactive and handed
        /// to ThrowingUI.
        /// </summary>
        protected override void InitPlayer() {
            for (var i = 0; i < Athletes.Length; i++) {
                if (Athletes[i] != null) {
                    Destroy(Athletes[i]);
                }
            }
            
            // Sized to the player states so that index i holds the model of player i.
            Athletes = new GameObject[shotPutLogic.PlayerStates.Length];
            for (var i = 0; i < shotPutLogic.PlayerStates.Length; i++) {
                
                var athlete = new CharacterTypeB.DisciplineAthletes();
                // Scans the character's athletes for the shot put one; if several match, the last
                // wins, and if none matches, the default-constructed entry is used.
                for (var j = 0; j < shotPutLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++) {
                    if (shotPutLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is
                        Discipline.ShotPutDescription) {
                        athlete = shotPutLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                    }
                }
                GameObject athleteObject = Instantiate(athlete.AthletePrefab, AthleteAnchor.transform);
                Athletes[i] = athleteObject;
                //change player color on model
                var flag = shotPutLogic.PlayerStates[i].Description.Flag;

                Material teamColorMaterial;
                // Team1 to Team3 map to their own materials; any other flag falls back to Team4.
                switch (flag) {
                    case TeamFlag.Team1:
                        teamColorMaterial = Team1;
                        break;
                    case TeamFlag.Team2:
                        teamColorMaterial = Team2;
                        break;
                    case TeamFlag.Team3:
                        teamColorMaterial = Team3;
                        break;
                    default:
                        teamColorMaterial = Team4;
                        break;
                }

                var skinnedMeshRenderer = athleteObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null) {

                    // Renderer.materials returns a copy of the array, so slot 0 is replaced on the
                    // copy and the array is assigned back for the change to take effect.
                    Material[] mat = skinnedMeshRenderer.materials;
                    mat[0] = teamColorMaterial;
                    skinnedMeshRenderer.materials = mat;
                }
                
                // The Ball component is looked up on the model's root object and coloured by the
                // same flag as the material.
                var ballInHand = athleteObject.GetComponent<Ball>();
                ballInHand.SetColor(shotPutLogic.PlayerStates[i].Description.Flag);
            }

            // All models start hidden.
            for (var i = 0; i < Athletes.Length; i++) {
                Athletes[i].SetActive(false);
            }
            
            ThrowingUI.Athletes = Athletes;
        }

        /// <summary>
        /// Snapshot of the player states ordered by best attempt, longest first; the order is fixed
        /// when the model is constructed.
        /// </summary>
        private class BreakdownDataModel : ShotPutBreakdownUIController.IDataModel {
            private readonly GameLogicModeShotPut gameLogic;
            private GameLogicModeShotPut.ShotPutPlayerState[] sortedPlayers;

            public BreakdownDataModel(GameLogicModeShotPut gameLogic) {
                this.gameLogic = gameLogic;

                // determine sorted player array
                sortedPlayers = new GameLogicModeShotPut.ShotPutPlayerState[this.gameLogic.PlayerStates.Length];
                Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

                int[] bestDistanceArray = new int[sortedPlayers.Length];
                for (int p = 0; p < sortedPlayers.Length; p++) {
                    // Keys start at zero, so subtracting leaves the negated best attempt. Sorting
                    // these ascending orders players from longest to shortest: 1250 and 980 become
                    // -1250 and -980, which puts the 1250 player first.
                    bestDistanceArray[p] -= sortedPlayers[p].BestAttempt;
                }
                // Sorts the keys and reorders sortedPlayers in step with them.
                System.Array.Sort(bestDistanceArray, sortedPlayers);
            }


            public int PlayerCount => sortedPlayers.Length;

            public int GetPlayerBestDistanceInCentimeter(int index) {
                return sortedPlayers[index].BestAttempt;
            }
            
            public BaseGameLogicMode.PlayerDescription GetPlayerDescription (int index) {
                return sortedPlayers[index].Description;
            }


            /// <summary>
            /// Adds each player's best distance in centimetres in sorted order, using HighIsBest
            /// sorting.
            /// </summary>
            public DisciplineResult GetResult() {
                var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);
                
                for(int i = 0; i < sortedPlayers.Length; ++i) {
                    int score = GetPlayerBestDistanceInCentimeter(i);
           
                    result.AddPlayerScore(sortedPlayers[i].Description, score, false);
                }

                return result;
            }

            /// <summary>
            /// Builds a fresh DisciplineResult on every call and adds one to the Rank it reports
            /// for that player.
            /// </summary>
            public int GetRank(int index) {
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }
        }
    }
}
