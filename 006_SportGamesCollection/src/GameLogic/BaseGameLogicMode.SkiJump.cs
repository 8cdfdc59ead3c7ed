/*
 * Runs a ski jump contest as a coroutine: each player jumps once per round for two rounds, and
 * points are stored per attempt and summed per player. Computer players get fixed values at once.
 * Human turns fade the screen, show the athlete picked by the player's Flag and reset the shared
 * skier, then hand control to ExecutePreStartPhaseForPlayer and ExecuteRaceForPlayer handlers
 * through a confirm callback. The outcome is read from SkiJumpCharReset.Skier.CurrentSkier, and
 * events raised through SignalAndWait mark the end of each turn, round and contest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI.SkiJump;

namespace SportGamesCollection.GameLogic
{
    public abstract class BaseGameLogicModeSkiJump : BaseGameLogicMode
    {
        /// <summary>
        /// True only when every entry in PlayerStates has Finished set, and true when there are no
        /// players; each entry must be a SkiJumpPlayerState or the cast throws.
        /// </summary>
        public bool AllPlayersFinished
        {
            get
            {
                for (int i = 0; i < PlayerStates.Length; i++)
                {
                    var playerState = (SkiJumpPlayerState)PlayerStates[i];
                    if (!playerState.Finished)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Fixed at 2; it sizes PointsPerAttempt in each player state and bounds the round loop in
        /// Gameplay.
        /// </summary>
        public int NumberOfAttempts
        {
            get { return 2; }
        }

        /// <summary>
        /// Handlers receive a callback that they call with their RaceResult to let Gameplay
        /// continue, plus the index of the player whose turn it is.
        /// </summary>
        [Serializable]
        public class PlayerEventWithRaceResultCallback
            : UnityEvent<Action<RaceResult>, int>
        {
        }
        /// <summary>
        /// OnEarlyStart is the only event not created here.
        /// </summary>
        protected BaseGameLogicModeSkiJump()
        {
            OnCountdownAtGO = new GenericEvent();
            ExecutePreStartPhaseForPlayer = new PlayerEventWithRaceResultCallback();
            ExecuteRaceForPlayer = new PlayerEventWithRaceResultCallback();
            AfterAttemptForAllPlayers = new GenericEventWithCallback();
            AfterAttemptForOnePlayer = new GenericEventWithCallback();
            AllAttemptsCompleted = new GenericEventWithCallback();
        }

        public PlayerEventWithCallback OnEarlyStart;

        public GenericEvent OnCountdownAtGO;

        public PlayerEventWithRaceResultCallback ExecutePreStartPhaseForPlayer;
        public PlayerEventWithRaceResultCallback ExecuteRaceForPlayer;

        public GenericEventWithCallback AfterAttemptForAllPlayers;
        public GenericEventWithCallback AfterAttemptForOnePlayer;
        public GenericEventWithCallback AllAttemptsCompleted;

        /// <summary>
        /// AttemptIndex selects the PointsPerAttempt slot being filled and advances for all players
        /// together after each round; TotalPoints sums the Result of each scored attempt.
        /// </summary>
        public class SkiJumpPlayerState : PlayerState
        {
            public float Distance;
            public bool Finished;
            public bool Foul;
            public float TotalPoints;
            public int AttemptIndex;
            public PointsCalc[] PointsPerAttempt;

            /// <summary>
            /// Every field of every slot starts at -1, which tells an unwritten slot apart from a
            /// foul or skipped attempt, both of which Gameplay fills with 0.
            /// </summary>
            public SkiJumpPlayerState(int numberOfAttempts)
            {
                PointsPerAttempt = new PointsCalc[numberOfAttempts];
                for (int i = 0; i < PointsPerAttempt.Length; i++)
                {
                    PointsPerAttempt[i].Distance = -1f;
                    PointsPerAttempt[i].JumpMultiplicator = -1f;
                    PointsPerAttempt[i].FlightMultiplicator = -1f;
                    PointsPerAttempt[i].Result = -1f;
                }
            }
            public struct PointsCalc
            {
                public float Distance;
                public float JumpMultiplicator;
                public float FlightMultiplicator;
                public float Result;
            }
        }

        public class RaceResult
        {
            public float Points;
        }
        private int currentPlayer = 0;
        public GameObject[] Athletes;

        protected override PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new SkiJumpPlayerState(NumberOfAttempts)
            {
                Index = index,
                Description = playerDescription,
                Distance = 10.0f,
                Finished = false
            };
        }
        /// <summary>
        /// Waits one frame per player, so four players spend four frames here.
        /// </summary>
        protected override IEnumerator InitializationImplementation()
        {
            for (var i = 0; i < PlayerStates.Length; i++)
            {
                yield return null;
            }
        }

        protected override void BeginGameImpl()
        {
            StartCoroutine(Gameplay());
        }

        private IEnumerator Gameplay()
        {
            if (SkiJumpCharReset.Skier.CurrentSkier != null)
            {
                SkiJumpCharReset.Skier.CurrentSkier.ResetPlayer = true;
            }

            // Rounds form the outer loop and players the inner one, so two players jump in the
            // order P0, P1, P0, P1.
            for (int attempt = 0; attempt < NumberOfAttempts; attempt++)
            {
                for (int i = 0; i < PlayerStates.Length; i++)
                {
                    var playerState = (SkiJumpPlayerState)PlayerStates[i];
                    playerState.Finished = false;

                    // A foul in an earlier round excludes the player from later rounds; the else
                    // branch records 0 for those attempts.
                    if (!playerState.Foul)
                    {
                        var recordedResult = new RaceResult();
                        var confirmed = false;

                        // Handlers call this to release the waits below; the flag is created once
                        // per turn and is not cleared between the pre-start and race steps.
                        Action<RaceResult> confirm = (result) =>
                        {
                            recordedResult = result;
                            confirmed = true;
                        };

                        // Computer players do not jump: each attempt records 100 distance,
                        // multipliers of 1 and 100 points, so two rounds give 200 TotalPoints.
                        if (playerState.Description.IsComputer)
                        {
                            playerState.PointsPerAttempt[playerState.AttemptIndex].Distance = 100f;
                            playerState.PointsPerAttempt[playerState.AttemptIndex].JumpMultiplicator = 1f;
                            playerState.PointsPerAttempt[playerState.AttemptIndex].FlightMultiplicator = 1f;
                            playerState.PointsPerAttempt[playerState.AttemptIndex].Result = 100f;
                            playerState.TotalPoints += playerState.PointsPerAttempt[playerState.AttemptIndex].Result;
                        }
                        else
                        {
                            yield return ScreenFader.WaitForFadeOut("Fade");

                            // Flag values 0 to 3 activate the matching Athletes entry; any other
                            // value activates none, and no entry is deactivated here.
                            if (PlayerStates[i].Description.Flag == 0)
                            {
                                Athletes[0].SetActive(true);
                            }
                            else if (PlayerStates[i].Description.Flag == 1)
                            {
                                Athletes[1].SetActive(true);
                            }
                            else if (PlayerStates[i].Description.Flag == 2)
                            {
                                Athletes[2].SetActive(true);
                            }
                            else if (PlayerStates[i].Description.Flag == 3)
                            {
                                Athletes[3].SetActive(true);
                            }
                            // Every athlete, active or not, returns to its local origin, restarts
                            // the sitting clip from time 0 and has its jump triggers cleared, so
                            // no trigger left from the previous turn fires at the start of this
                            // one.
                            foreach (var v in Athletes)
                            {
                                v.transform.localPosition = new Vector3(0, 0, 0);
                                v.transform.localRotation = new Quaternion(0, 0, 0, 0);
                                v.GetComponent<Animator>().Play("Anim_SkiSit01", -1, 0);
                                v.GetComponent<Animator>().ResetTrigger("Go");
                                v.GetComponent<Animator>().ResetTrigger("Jump");
                                v.GetComponent<Animator>().ResetTrigger("Fail");
                                v.GetComponent<Animator>().ResetTrigger("BadLanding");
                                v.GetComponent<Animator>().ResetTrigger("GoodLanding");
                                v.GetComponent<Animator>().ResetTrigger("ButtonPressedForLanding");
                                v.GetComponent<Animator>().SetFloat("Horizontal", 0);
                            }
                            SkiJumpCharReset.Skier.CurrentSkier.ResetPlayer = true;
                            yield return new WaitForSeconds(1);
                            // One second after the reset the skier is put into PreStart, and
                            // ChangedPhase marks that change for the skier code.
                            SkiJumpCharReset.Skier.CurrentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.PreStart;
                            SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = true;
                            yield return ScreenFader.WaitForFadeIn("Fade");
                            SkiJumpCharReset.Skier.CurrentSkier.FindPlayerControls(playerState);
                            ExecutePreStartPhaseForPlayer.Invoke(confirm, playerState.Index);
                            // Yields a frame at a time until a pre-start handler calls confirm;
                            // with no handler attached the turn never continues.
                            while (!confirmed)
                            {
                                yield return null;
                            }

                            // Since confirmed is already true from the pre-start step, the inner
                            // wait passes at once and the race event is raised again each frame
                            // until the skier reports Finished.
                            while (!playerState.Finished)
                            {
                                ExecuteRaceForPlayer.Invoke(confirm, playerState.Index);

                                while (!confirmed)
                                {
                                    yield return null;
                                }

                                if (SkiJumpCharReset.Skier.CurrentSkier.Finished)
                                {
                                    playerState.Finished = true;

                                }

                                if (playerState.Finished)
                                {
                                    // A foul stores 0 in every field of the attempt and sets Foul,
                                    // which skips the player in later rounds; TotalPoints keeps
                                    // what earlier attempts added.
                                    if (SkiJumpCharReset.Skier.CurrentSkier.Foul)
                                    {
                                        playerState.Foul = SkiJumpCharReset.Skier.CurrentSkier.Foul;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].Distance = 0;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].JumpMultiplicator = 0;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].FlightMultiplicator = 0;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].Result = 0;
                                    }
                                    else
                                    {
                                        // A clean jump copies the skier's current result into the
                                        // slot and adds its TotalPoints, e.g. 95.5 then 102 gives
                                        // a total of 197.5.
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].Distance = SkiJumpCharReset.Skier.CurrentSkier.currentResult.Distance;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].JumpMultiplicator = SkiJumpCharReset.Skier.CurrentSkier.currentResult.JumpMultiplicator;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].FlightMultiplicator = SkiJumpCharReset.Skier.CurrentSkier.currentResult.FlightMultiplicator;
                                        playerState.PointsPerAttempt[playerState.AttemptIndex].Result = SkiJumpCharReset.Skier.CurrentSkier.currentResult.TotalPoints;
                                        playerState.TotalPoints += playerState.PointsPerAttempt[playerState.AttemptIndex].Result;
                                    }

                                    // Raised once per finished human turn; computer turns and
                                    // skipped players do not raise it.
                                    yield return SignalAndWait(AfterAttemptForOnePlayer);
                                }
                                yield return null;
                            }
                        }
                    }
                    else
                    {
                        playerState.PointsPerAttempt[playerState.AttemptIndex].Distance = 0f;
                        playerState.PointsPerAttempt[playerState.AttemptIndex].JumpMultiplicator = 0f;
                        playerState.PointsPerAttempt[playerState.AttemptIndex].FlightMultiplicator = 0f;
                        playerState.PointsPerAttempt[playerState.AttemptIndex].Result = 0f;
                    }
                }

                // Raised after all players in the round, before AttemptIndex advances, so
                // listeners still find the new results at the current AttemptIndex.
                yield return SignalAndWait(AfterAttemptForAllPlayers);
                // Every player advances, computers and fouled players included, so all indices
                // stay equal and end at NumberOfAttempts after the last round.
                for (int i = 0; i < PlayerStates.Length; i++)
                {
                    (PlayerStates[i] as SkiJumpPlayerState).AttemptIndex += 1;
                }
            }
            yield return SignalAndWait(AllAttemptsCompleted);
        }
    }
}
