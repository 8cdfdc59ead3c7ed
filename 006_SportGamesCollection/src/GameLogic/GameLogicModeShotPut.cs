/*
 * Runs a shot put contest of NumberOfAttempts rounds, and in each round every player throws once
 * in index order. A computer player's distance is generated from its ComputerStrength. A human
 * throw is handed to the ExecuteAttemptForPlayer listeners along with the player index and a
 * callback, and the coroutine polls each frame until that callback delivers a ThrowResult. After
 * each round, AfterAttemptForAllPlayers is signalled and awaited, and then every player's
 * attemptIndex advances. AllAttemptsCompleted is signalled once all rounds are done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeShotPut : BaseGameLogicMode
    {
        public class ThrowResult
        {
            public int DistanceInCentimeters;
        }

        [System.Serializable]
        public class PlayerEventWithThrowCallback : UnityEvent<System.Action<ThrowResult>, int> { }

        public class ShotPutPlayerState : PlayerState
        {
            /// <summary>
            /// A value of -1 in attempts marks a throw not yet taken. attemptIndex is the slot for
            /// the current round, and all players advance it together.
            /// </summary>
            public int[] attempts;
            public int attemptIndex;

            public ShotPutPlayerState(int numberOfAttempts)
            {
                attempts = new int[numberOfAttempts];
                for (int i = 0; i < attempts.Length; ++i)
                {
                    attempts[i] = -1;
                }
            }

            /// <summary>
            /// Because the result starts at 0, untaken (-1) slots never win, and a player with no
            /// throws reports 0.
            /// </summary>
            public int BestAttempt
            {
                get
                {
                    int result = 0;
                    for (int i = 0; i < attempts.Length; ++i)
                    {
                        result = System.Math.Max(result, attempts[i]);
                    }
                    return result;
                }
            }
        }

        private const int AttemptCount = 3;

        public PlayerEventWithThrowCallback ExecuteAttemptForPlayer = new PlayerEventWithThrowCallback();
        public GenericEventWithCallback AfterAttemptForAllPlayers = new GenericEventWithCallback();

        public GenericEventWithCallback AllAttemptsCompleted = new GenericEventWithCallback();

        public Transform PlayerCharacterSlot;

        public int NumberOfAttempts => AttemptCount;
        
        protected override BaseGameLogicMode.PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new ShotPutPlayerState(NumberOfAttempts)
            {
                Index = index,
                Description = playerDescription
            };
        }

        protected override void BeginGameImpl()
        {
            // Gameplay runs as a coroutine, so BeginGameImpl returns at once.
            StartCoroutine(Gameplay());
        }

        protected override IEnumerator InitializationImplementation()
        {
            for (int i = 0; i < PlayerStates.Length; ++i)
            {
                yield return null;
            }
        }

        IEnumerator Gameplay()
        {
            for (int attempt = 0; attempt < NumberOfAttempts; ++attempt)
            {
                for (int i = 0; i < PlayerStates.Length; ++i)
                {
                    ShotPutPlayerState playerState = PlayerStates[i] as ShotPutPlayerState;

                    if (playerState.Description.IsComputer)
                    {
                        // The computer distance is a strength-based mean plus a uniform spread.
                        // For example, at strength 0.5 the mean is lerp(1052, 2799) = 1925.5 and
                        // the spread is ±152.5, giving 1773 to 2078 cm. At strength 0 the range is
                        // 872 to 1232. At strength 1 it is 2674 to 2924, so the top of the range
                        // meets maxAchievableThrowCm exactly.
                        const int maxAchievableThrowCm = 2924;
                        const int minAchievableThrowCm = 180 + 872;
                        const int minRandomVariation = 180;
                        const int maxRandomVariation = 125;

                        float meanDistance = Mathf.Lerp(
                            minAchievableThrowCm, maxAchievableThrowCm - maxRandomVariation,
                            playerState.Description.ComputerStrength);

                        float randomVariationPosNeg = Mathf.Lerp(
                            minRandomVariation, maxRandomVariation,
                            playerState.Description.ComputerStrength);

                        int distance = Mathf.CeilToInt(Mathf.Lerp(
                            -randomVariationPosNeg, randomVariationPosNeg,
                            Random.value) + meanDistance);

                        // The clamp keeps the stored throw within 0 to 2924 cm.
                        int distanceCentimeters = Mathf.Clamp(
                            distance, 0,
                            maxAchievableThrowCm);

                        playerState.attempts[playerState.attemptIndex] = distanceCentimeters;
                    }
                    else
                    {
                        ThrowResult recordedResult = new ThrowResult();
                        bool confirmed = false;
                        // The callback captures recordedResult and confirmed. A listener may
                        // therefore call it immediately or on a later frame.
                        System.Action<ThrowResult> confirm = (ThrowResult result) => 
                        {
                            recordedResult = result;
                            confirmed = true;
                        };
                        ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
                        // The coroutine stays here until some listener calls confirm for this
                        // player.
                        while (!confirmed)
                        {
                            yield return null;
                        }

                        Debug.LogFormat("Throw result: {0}cm", recordedResult.DistanceInCentimeters);

                        playerState.attempts[playerState.attemptIndex] = recordedResult.DistanceInCentimeters;

                        // One extra frame passes after each human throw before the next player
                        // goes.
                        yield return null;
                    }
                }
                
                // The round's results are all stored before this signal, but attemptIndex still
                // points at the round just finished.
                yield return SignalAndWait(AfterAttemptForAllPlayers);

                for (int i = 0; i < PlayerStates.Length; ++i)
                {
                    ShotPutPlayerState playerState = PlayerStates[i] as ShotPutPlayerState;
                    // Indices advance only after the round signal has completed, so the next round
                    // writes to the next slot.
                    playerState.attemptIndex += 1;
                }
            }

            yield return SignalAndWait(AllAttemptsCompleted);
        }
    }
}
