/*
 * Runs a two-round skiing race as a coroutine, storing each player's time per attempt in seconds
 * and summing it. Computer players receive a random time at once. Human turns fade out, show the
 * athlete matching the player's Flag and reset every athlete's animator and, through the abstract
 * ResetPlayerControlVariables, its control state, then drive the run through
 * ExecutePreStartPhaseForPlayer and ExecuteRaceForPlayer. The loop polls
 * SkiingCharReset.Skier.CurrentSkier for Go, StopTimer, Finished and Foul, and takes the time from
 * the RaceResult last passed to the confirm callback. Events raised through SignalAndWait mark the
 * end of each turn, each round and the race.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI.Skiing;

namespace SportGamesCollection.GameLogic
{
    public abstract class BaseGameLogicModeSkiing : BaseGameLogicMode
    {
        /// <summary>
        /// Fixed at 2; sizes TimePerAttempt in each player state and bounds the round loop.
        /// </summary>
        public int NumberOfAttempts
        {
            get { return 2; }
        }
        [Serializable]
        public class PlayerEventWithRaceResultCallback
            : UnityEvent<Action<RaceResult>, int>
        {
        }

        protected BaseGameLogicModeSkiing()
        {
            OnCountdownAtGO = new GenericEvent();
            ExecutePreStartPhaseForPlayer = new PlayerEventWithRaceResultCallback();
            ExecuteRaceForPlayer = new PlayerEventWithRaceResultCallback();
            AfterAttemptForAllPlayers = new GenericEventWithCallback();
            AfterAttemptForOnePlayer = new GenericEventWithCallback();
            AllAttemptsCompleted = new GenericEventWithCallback();
        }
        
        /// <summary>
        /// Skeleton Event. Called at Start of "GO"
        /// </summary>
        public GenericEvent OnCountdownAtGO;

        public PlayerEventWithRaceResultCallback ExecutePreStartPhaseForPlayer;
        public PlayerEventWithRaceResultCallback ExecuteRaceForPlayer;

        public GenericEventWithCallback AfterAttemptForAllPlayers;
        public GenericEventWithCallback AfterAttemptForOnePlayer;
        public GenericEventWithCallback AllAttemptsCompleted;

        /// <summary>
        /// FinalTimeSeconds is the running sum of TimePerAttempt and is reset to 0 on
        /// disqualification; AttemptIndex advances for all players together after each round.
        /// </summary>
        public class SkiingPlayerState : PlayerState
        {
            public bool HasEarlyStart;
            public float Velocity;
            public float Distance;
            public bool Disqualified;
            public bool Finished;
            public float FinalTimeSeconds;
            public int AttemptIndex;
            public float[] TimePerAttempt;

            /// <summary>
            /// Slots start at -1, so an attempt not yet run differs from a disqualified or skipped
            /// one, which stores 0.
            /// </summary>
            public SkiingPlayerState(int numberOfAttempts)
            {
                TimePerAttempt = new float[numberOfAttempts];
                for (int i = 0; i < TimePerAttempt.Length; i++)
                {
                    TimePerAttempt[i] = -1f;
                }
            }
        }

        public class RaceResult
        {
            /// <summary>
            /// The loop divides this by 100 and adds it to seconds, so a handler
            /// must report hundredths, e.g. 8534 for 85.34 s.
            /// </summary>
            public float TimeInHundredthSeconds;
        }

        private int currentPlayer = 0;
        public GameObject[] Athletes;

        private System.Random rnd = new System.Random();

        /// <summary>
        /// Called for every athlete in each human turn; an exception is logged and the reset moves
        /// on to the next athlete.
        /// </summary>
        protected abstract void ResetPlayerControlVariables(GameObject a);

        protected override PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new SkiingPlayerState(NumberOfAttempts)
            {
                Index = index,
                Description = playerDescription,
                HasEarlyStart = false,
                Velocity = 0,
                Distance = 10.0f,
                Disqualified = false,
                Finished = false,
                FinalTimeSeconds = 0
            };
        }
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
            // The shared skier is reset once before the first round.
            SkiingCharReset.Skier.CurrentSkier.ResetPlayer = true;

            for (int attempt = 0; attempt < NumberOfAttempts; attempt++)
            {
                for (int i = 0; i < PlayerStates.Length; i++)
                {
                    var playerState = (SkiingPlayerState)PlayerStates[i];
                    // Cleared per turn because the race loop below runs until Finished turns true
                    // again.
                    playerState.Velocity = 0.0f;
                    playerState.Finished = false;

                    // A disqualified player is skipped in every later round and gets 0 for those
                    // attempts.
                    if (!playerState.Disqualified)
                    {
                        var recordedResult = new RaceResult();
                        var confirmed = false;

                        // Stores the handler's RaceResult, which is read once the run is finished.
                        Action<RaceResult> confirm = (result) =>
                        {
                            recordedResult = result;
                            confirmed = true;
                        };
                        if (playerState.Description.IsComputer)
                        {
                            // Next excludes its upper bound, so the value is 7000 to 11999
                            // hundredths, which becomes 70.00 to 119.99 s after the division by
                            // 100.
                            float timerComputer = rnd.Next(7000, 12000);
                            playerState.TimePerAttempt[playerState.AttemptIndex] = Mathf.RoundToInt(timerComputer);
                            playerState.TimePerAttempt[playerState.AttemptIndex] /= 100;
                            playerState.FinalTimeSeconds += playerState.TimePerAttempt[playerState.AttemptIndex];
                        }
                        else
                        {
                            yield return ScreenFader.WaitForFadeOut("Fade");

                            // Flag values 0 to 3 activate the matching Athletes entry; any other
                            // value activates none.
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
                            // Every athlete is reset, active or not: back to its local origin,
                            // idle start clip from time 0, triggers and bools cleared.
                            foreach (var v in Athletes)
                            {
                                v.transform.localPosition = new Vector3(0, 0, 0);
                                v.GetComponent<Animator>().Play("Anim_SkiStartIdle01", -1, 0);
                                v.GetComponent<Animator>().ResetTrigger("Collide");
                                v.GetComponent<Animator>().ResetTrigger("Go");
                                v.GetComponent<Animator>().ResetTrigger("Stumble");
                                v.GetComponent<Animator>().ResetTrigger("Finish");
                                v.GetComponent<Animator>().SetBool("Perfect", false);
                                v.GetComponent<Animator>().SetBool("Skate", false);
                                v.GetComponent<Animator>().SetBool("OutsideOfTrack", false);
                                v.GetComponent<Animator>().SetBool("Lift", false);
                                v.GetComponent<Animator>().SetFloat("Vertical", 0);
                                v.GetComponent<Animator>().SetFloat("Horizontal", 0);
                                // A failure in one athlete's control reset is only logged, so the
                                // remaining athletes are still reset and the turn goes on.
                                try
                                {
                                    ResetPlayerControlVariables(v);
                                }
                                catch (Exception e)
                                {
                                    Debug.Log(e.Message);
                                }
                            }
                            SkiingCharReset.Skier.CurrentSkier.ResetPlayer = true;

                            yield return new WaitForSeconds(1);
                            // Set one second after the reset, while the screen is still faded out.
                            SkiingCharReset.Skier.CurrentSkier.Ready = true;

                            yield return ScreenFader.WaitForFadeIn("Fade");
                            SkiingCharReset.Skier.CurrentSkier.FindPlayerControls(playerState);
                            ExecutePreStartPhaseForPlayer.Invoke(confirm, playerState.Index);
                            // Waits for a pre-start handler to call confirm; without one the turn
                            // never continues.
                            while (!confirmed)
                            {
                                yield return null;
                            }

                            while (!playerState.Finished)
                            {
                                // While the skier reports Go, OnCountdownAtGO is raised on every
                                // pass of this loop, once per frame rather than once.
                                if (SkiingCharReset.Skier.CurrentSkier.Go == true)
                                {
                                    OnCountdownAtGO.Invoke();
                                }

                                // The race event is raised only while the timer runs, and
                                // afterwards the loop just polls; confirmed is already true from
                                // the pre-start step, so the inner wait passes at once.
                                if (SkiingCharReset.Skier.CurrentSkier.StopTimer == false)
                                {
                                    ExecuteRaceForPlayer.Invoke(confirm, playerState.Index);

                                    while (!confirmed)
                                    {
                                        yield return null;
                                    }
                                }
                                if (SkiingCharReset.Skier.CurrentSkier.Finished == true)
                                {
                                    playerState.Finished = true;

                                }

                                // A run is scored only when the player is Finished and the timer
                                // is stopped; until both hold, the loop keeps polling each frame.
                                if (playerState.Finished && SkiingCharReset.Skier.CurrentSkier.StopTimer)
                                {
                                    // A foul zeroes this attempt and the whole FinalTimeSeconds
                                    // and disqualifies the player for later rounds.
                                    if (SkiingCharReset.Skier.CurrentSkier.Foul)
                                    {
                                        playerState.TimePerAttempt[playerState.AttemptIndex] = 0;
                                        playerState.FinalTimeSeconds = 0;
                                        playerState.Disqualified = true;
                                    }
                                    else
                                    {
                                        // Uses the last RaceResult passed to confirm: 8534.4
                                        // rounds to 8534, and dividing by 100 gives 85.34 s, which
                                        // is added to FinalTimeSeconds.
                                        playerState.TimePerAttempt[playerState.AttemptIndex] = Mathf.RoundToInt(recordedResult.TimeInHundredthSeconds);
                                        playerState.TimePerAttempt[playerState.AttemptIndex] /= 100;
                                        playerState.FinalTimeSeconds += playerState.TimePerAttempt[playerState.AttemptIndex];
                                    }
                                    // Raised once per finished human run.
                                    yield return SignalAndWait(AfterAttemptForOnePlayer);
                                }
                                yield return null;
                            }
                        }
                    }
                    else
                    {
                        playerState.TimePerAttempt[playerState.AttemptIndex] = 0f;
                    }
                }

                // Raised after all players in the round, before AttemptIndex advances.
                yield return SignalAndWait(AfterAttemptForAllPlayers);
                // All indices advance together and end at NumberOfAttempts after the last round.
                for (int i = 0; i < PlayerStates.Length; i++)
                {
                    (PlayerStates[i] as SkiingPlayerState).AttemptIndex += 1;
                }
            }
            yield return SignalAndWait(AllAttemptsCompleted);
        }
    }
}
