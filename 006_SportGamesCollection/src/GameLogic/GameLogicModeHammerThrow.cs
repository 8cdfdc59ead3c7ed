/*
 * Runs a hammer throw competition as a coroutine of three rounds, in which every player makes one
 * attempt in order. Computer attempts are generated instantly from ComputerStrength. Human
 * attempts come back through ExecuteAttemptForPlayer's callback, which the coroutine polls each
 * frame. After each round AfterAttemptForAllPlayers is signalled before every attemptIndex
 * advances together, and AllAttemptsCompleted follows the last round.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeHammerThrow : BaseGameLogicMode
    {
        public class ThrowResult
        {
            public int DistanceInCentimeters;
        }

        [Serializable]
        public class PlayerEventWithThrowCallback : UnityEvent<Action<ThrowResult>, int>
        {
        }

        public class HammerThrowPlayerState : PlayerState
        {
            /// <summary>
            /// Distance in centimetres for each attempt; -1 marks an attempt not yet made.
            /// </summary>
            public int[] attempts;
            public int attemptIndex;
            /// <summary>
            /// Starts from 0 so unmade -1 attempts never win; a player with no attempts yet gets 0.
            /// </summary>
            public int BestAttempt
            {
                get
                {
                    int best = 0;
                    for (int i = 0; i < attempts.Length; i++)
                        best = Math.Max(best, attempts[i]);
                    return best;
                }
            }

            public HammerThrowPlayerState(int numberOfAttempts)
            {
                attempts = new int[numberOfAttempts];
                for (var i = 0; i < attempts.Length; i++)
                    attempts[i] = -1;
            }
        }

        private const int AttemptCount = 3;
        public Transform PlayerCharacterSlot;

        public PlayerEventWithThrowCallback ExecuteAttemptForPlayer = new PlayerEventWithThrowCallback();
        public GenericEventWithCallback AfterAttemptForAllPlayers = new GenericEventWithCallback();
        public GenericEventWithCallback AllAttemptsCompleted = new GenericEventWithCallback();

        public int NumberOfAttempts
        {
            get { return AttemptCount; }
        }

        protected override PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            var state = new HammerThrowPlayerState(NumberOfAttempts);
            state.Index = index;
            state.Description = playerDescription;

            return state;
        }

        protected override void BeginGameImpl()
        {
            StartCoroutine(Gameplay());
        }

        /// <summary>
        /// Only yields one frame per player; nothing is set up.
        /// </summary>
        protected override IEnumerator InitializationImplementation()
        {
            for (var i = 0; i < PlayerStates.Length; i++)
            {
                yield return null;
            }
        }

        private IEnumerator Gameplay()
        {
            for (var i = 0; i < NumberOfAttempts; i++)
            {
                for (var index = 0; index < PlayerStates.Length; index++)
                {
                    var playerState = (HammerThrowPlayerState)PlayerStates[index];
                    if (playerState.Description.IsComputer)
                    {
                        var best = 8524;
                        var worst = 5072;
                        var strengthPenalty = 180;
                        var minDifferenceToChampion = 125;
                        // The mean moves from 5252 at strength 0 to 8399 at strength 1, and the
                        // spread narrows from 180 to 125. At strength 0.5 the mean is 6825.5 and
                        // the spread 152.5, so after CeilToInt attempts fall between 6673 and
                        // 6978.
                        var meanDistance = Mathf.Lerp(worst + strengthPenalty, best - minDifferenceToChampion,
                            playerState.Description.ComputerStrength);
                        var spread = Mathf.Lerp(strengthPenalty, minDifferenceToChampion,
                            playerState.Description.ComputerStrength);
                        var attempt = Mathf.CeilToInt(Mathf.Lerp(-spread, spread, UnityEngine.Random.value) + meanDistance);
                        // Clamped to 0..best, so no computer throw exceeds 8524.
                        playerState.attempts[playerState.attemptIndex] = Mathf.Clamp(attempt, 0, best);
                    }
                    else
                    {
                        var recordedResult = new ThrowResult();
                        var confirmed = false;
                        Action<ThrowResult> confirm = result =>
                        {
                            recordedResult = result;
                            confirmed = true;
                        };
                        // A listener must call the callback with a result, otherwise the coroutine
                        // keeps waiting.
                        ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
                        while (!confirmed)
                            yield return null;

                        Debug.LogFormat("Throw result: {0}cm", recordedResult.DistanceInCentimeters);

                        playerState.attempts[playerState.attemptIndex] = recordedResult.DistanceInCentimeters;

                        yield return null;
                    }
                }

                // attemptIndex advances only after this signal, so its listeners still see the
                // round that just finished.
                yield return SignalAndWait(AfterAttemptForAllPlayers);

                for (var x = 0; x < PlayerStates.Length; x++)
                {
                    var playerState = (HammerThrowPlayerState)PlayerStates[x];
                    playerState.attemptIndex++;
                }
            }

            yield return SignalAndWait(AllAttemptsCompleted);
        }
    }
}
