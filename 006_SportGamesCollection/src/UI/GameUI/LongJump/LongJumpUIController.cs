/*
 * Connects the long-jump game logic to its UI. On Start it checks that the active game mode is
 * long jump and subscribes to three of its events. Each event is answered by a coroutine that
 * calls the supplied continuation once its UI finishes. Attempts are run by
 * LongJumpJumpingUIController. After each round and at the end, a breakdown is shown from a data
 * model that orders players by best attempt. The final ordering becomes the discipline result.
 * InitPlayer spawns one team-colored athlete per player, shares them with the jumping UI, and
 * keeps them hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 649

namespace SportGamesCollection.UI.GameUI.LongJump
{
    public class LongJumpUIController : DisciplineUIController
    {
        /// <summary>
        /// Snapshot of the player ranking at construction time; later attempts are not reflected,
        /// so a new instance is made for each breakdown.
        /// </summary>
        private class BreakdownDataModel : LongJumpBreakdownUIController.IDataModel
        {
            private readonly GameLogicModeLongJump gameLogic;

            private GameLogicModeLongJump.LongJumpPlayerState[] sortedPlayers;


            public BreakdownDataModel(GameLogicModeLongJump gameLogic)
            {
                this.gameLogic = gameLogic;

                // why sorting by negative best throw? simple: List only provides a forward
                // sorted list. Players with best throw (in meters) are better.
                // that means, forward sorting yields the reverse order we would want.
                // so to avoid calling List.Reverse() or similar, we simply sort by the
                // negated negative distance.
                sortedPlayers = new GameLogicModeLongJump.LongJumpPlayerState[gameLogic.PlayerStates.Length];
                Array.Copy(gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);
                int[] sortKeys = new int[sortedPlayers.Length];
                for (int i = 0; i < sortedPlayers.Length; i++)
                {
                    // Keys start at 0, so this stores the negated best attempt.
                    sortKeys[i] -= sortedPlayers[i].BestAttempt;
                }

                // Array.Sort is not stable, so players with equal best attempts may come out in
                // either order.
                Array.Sort(sortKeys, sortedPlayers);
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
            /// Builds a new high-is-best result on each call, with every player's best distance in
            /// centimeters.
            /// </summary>
            public DisciplineResult GetResult()
            {
                DisciplineResult result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);
                for (int i = 0; i < sortedPlayers.Length; i++)
                {
                    int distanceInCentimeter = GetPlayerBestDistanceInCentimeter(i);
                    result.AddPlayerScore(sortedPlayers[i].Description, distanceInCentimeter, false);
                }

                return result;
            }

            /// <summary>
            /// Adds one to the rank that the result reports. The whole result is rebuilt per call,
            /// so ranking every row costs one build each.
            /// </summary>
            public int GetRank(int index)
            {
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }
        }

        GameLogicModeLongJump longJumpLogic;

        public LongJumpJumpingUIController ThrowingUI;

        public LongJumpBreakdownUIController BreakdownUI;

        public LongJumpStartInformationUIController StartInformationUI;

        public GameObject AthleteAnchor;
        private GameObject[] athletes;


        void Start()
        {
            // Fails early, since every handler below casts to the long-jump mode.
            if (!(BaseGameLogicMode.Instance is GameLogicModeLongJump))
            {
                throw new Exception(string.Format(
                    "LongJumpUIController can not be responsible for a non-longjump game logic {0}!",
                    BaseGameLogicMode.Instance.GetType()));
            }

            longJumpLogic = BaseGameLogicMode.Instance as GameLogicModeLongJump;

            longJumpLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            longJumpLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            longJumpLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);

            StartCoroutine(Introduction());
        }

        private void OnAllAttemptsFinished(Action @continue)
        {
            // NOTE: At the moment we don't have a concept of
            // "after last attempt for all players" so "all attempts
            // finished" is used instead. OnBeforeEnd() might be the
            // better event to listen to.
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        /// <summary>
        /// Pause stays blocked only while the breakdown is shown. The main player is popped before
        /// the discipline is finished with the sorted result.
        /// </summary>
        private IEnumerator BreakdownCoroutine(Action @continue)
        {
            IsPauseBlocked = true;
            BreakdownDataModel breakDown = new BreakdownDataModel(longJumpLogic);

            yield return BreakdownUI.Show(breakDown);
            IsPauseBlocked = false;
            UIInputController.Instance.PopMainPlayer();

            List<BaseGameLogicMode.PlayerDescription> sortedPlayerList =
                new List<BaseGameLogicMode.PlayerDescription>();

            for (int i = 0; i < breakDown.PlayerCount; i++)
            {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }


            FinishDiscipline(breakDown.GetResult());
        }

        private void OnBeginAttemptForPlayer(Action<GameLogicModeLongJump.JumpResult> @continue, int playerIndex)
        {
            StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
        }

        private IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeLongJump.JumpResult> @continue,
            int playerIndex)
        {
            // The start banner runs in parallel rather than being awaited, so it overlaps the jump
            // coroutine's opening fade.
            GameLogicModeLongJump.LongJumpPlayerState jtps =
                longJumpLogic.PlayerStates[playerIndex] as GameLogicModeLongJump.LongJumpPlayerState;
            SetActivePlayerUIIcons(playerIndex);
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, longJumpLogic.NumberOfAttempts,
                jtps.Description));
            GameLogicModeLongJump.JumpResult result = new GameLogicModeLongJump.JumpResult()
            {
                DistanceInCentimeters = 100
            };
            // The jumping coroutine writes the final distance into result, which is passed on only
            // after it fully ends.
            yield return ThrowingUI.Show(longJumpLogic, jtps, result);


            @continue(result);
        }

        private void OnAfterAttemptForAllPlayers(Action callback)
        {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        private IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
        {
            IsPauseBlocked = true;
            yield return BreakdownUI.Show(new BreakdownDataModel(longJumpLogic));
            IsPauseBlocked = false;

            callback();
        }

        protected override void InitPlayer()
        {
            // One athlete per player state, in the same order, so index i belongs to
            // PlayerStates[i].
            athletes = new GameObject[longJumpLogic.PlayerStates.Length];

            for (int i = 0; i < longJumpLogic.PlayerStates.Length; i++)
            {
                SportGamesCollection.Character.CharacterTypeB.DisciplineAthletes athlete =
                    new SportGamesCollection.Character.CharacterTypeB.DisciplineAthletes();

                // If several entries describe long jump, the last match wins; earlier ones are
                // overwritten.
                for (int h = 0;
                    h < longJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length;
                    h++)
                {
                    if (longJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[h].Discipline is
                        LongJumpDescription)
                    {
                        athlete =
                            longJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[h];
                    }
                }

                GameObject Char = Instantiate(athlete.AthletePrefab, AthleteAnchor.transform);
                athletes[i] = Char;

                Material mat;
                // Team1 to Team3 get their own material, and any other flag falls back to Team4.
                switch (longJumpLogic.PlayerStates[i].Description.Flag)
                {
                    case TeamFlag.Team1:
                        mat = Team1;
                        break;
                    case TeamFlag.Team2:
                        mat = Team2;
                        break;
                    case TeamFlag.Team3:
                        mat = Team3;
                        break;
                    default:
                        mat = Team4;
                        break;
                }

                SkinnedMeshRenderer meshRenderer = Char.GetComponentInChildren<SkinnedMeshRenderer>();
                if (meshRenderer != null)
                {
                    // Renderer.materials returns a copy, so the edited array must be assigned
                    // back. Only the first slot is replaced.
                    Material[] newMats = meshRenderer.materials;
                    newMats[0] = mat;
                    meshRenderer.materials = newMats;
                }
            }

            // Hidden until the jumping UI activates the current player's athlete for an attempt.
            for (int i = 0; i < athletes.Length; i++)
            {
                athletes[i].SetActive(false);
            }

            ThrowingUI.Athletes = athletes;
        }
    }
}
