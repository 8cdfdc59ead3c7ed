/*
 * This is the abstract base for jump contests scored by height, and subclasses supply the attempt
 * count and the achievable height range. The Gameplay coroutine runs NumberOfAttempts rounds with
 * every player in index order. A computer player picks a height through AIHeightChooser, rounded
 * to even centimetres, and clears it with ProbabilityOfClearingHeight or records a foul as 0. A
 * human attempt is delegated to ExecuteAttemptForPlayer listeners through a callback that the
 * coroutine polls each frame. After each round, AfterAttemptForAllPlayers is awaited and the
 * attempt indices advance; after the last round, AllAttemptsCompleted is signalled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
    public abstract class GameLogicModeVerticalJump : BaseGameLogicMode
    {
        public class JumpResult
        {
            public int HeightInCentimeters;
        }

        [System.Serializable]
        public class PlayerEventWithJumpResultCallback : UnityEvent<System.Action<JumpResult>, int> { }

        public class VerticalJumpPlayerState : PlayerState
        {
            /// <summary>
            /// -1 => Attempt has not yet been taken
            /// 0 => Attempt was a foul
            /// </summary>
            public int[] attempts;
            /// <summary>
            /// attemptIndex is the slot written in the current round, and every player advances it
            /// together after each round.
            /// </summary>
            public int attemptIndex;
            public int LargestAttemptedHeightInCentimeters;

            public VerticalJumpPlayerState(int numberOfAttempts)
            {
                attempts = new int[numberOfAttempts];
                for (int i = 0; i < attempts.Length; ++i)
                {
                    attempts[i] = -1;
                }
            }

            /// <summary>
            /// This returns the first index holding the strictly greatest positive height, so ties
            /// keep the earlier attempt. If nothing is positive, it returns 0. For example,
            /// attempts {-1, -1, -1} give index 0.
            /// </summary>
            public int BestAttemptIndex
            {
                get
                {
                    int bestHeight = 0;
                    int bestHeightIdx = 0;
                    for (int i = 0; i < attempts.Length; ++i)
                    {
                        if (attempts[i] > bestHeight)
                        {
                            bestHeightIdx = i;
                            bestHeight = attempts[i];
                        }
                    }
                    return bestHeightIdx;
                }
            }

            /// <summary>
            /// Only entries equal to 0 count as fouls, so untaken (-1) slots are ignored.
            /// </summary>
            public int Fouls
            {
                get
                {
                    int fouls = 0;
                    for (int i = 0; i < attempts.Length; ++i)
                    {
                        if(attempts[i] == 0)
                        {
                            fouls++;
                        }
                    }
                    return fouls;
                }
            }

            /// <summary>
            /// Before any clearance this is attempts[0], which may be -1 (untaken) or 0 (foul). A
            /// computer's first round therefore passes -1 as bestAttempt.
            /// </summary>
            public int BestAttempt
            {
                get
                {
                    return attempts[BestAttemptIndex];
                }
            }
        }

        public PlayerEventWithJumpResultCallback ExecuteAttemptForPlayer = new PlayerEventWithJumpResultCallback();
        public GenericEventWithCallback AfterAttemptForAllPlayers = new GenericEventWithCallback();

        public GenericEventWithCallback AllAttemptsCompleted = new GenericEventWithCallback();

        public abstract int NumberOfAttempts { get; }

        public abstract int MinAchievableHeight { get; }

        public abstract int MaxAchievableHeight { get; }

        protected override BaseGameLogicMode.PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new VerticalJumpPlayerState(NumberOfAttempts)
            {
                Index = index,
                Description = playerDescription
            };
        }

        protected override void BeginGameImpl()
        {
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
                    VerticalJumpPlayerState playerState = PlayerStates[i] as VerticalJumpPlayerState;

                    if (playerState.Description.IsComputer)
                    {
                        int bestAttempt = playerState.BestAttempt;
                        // The individualism value is the fractional part of a product of the
                        // player index and instance id. It lies strictly between -1 and 1, is 0
                        // for player 0, and stays the same for a given player in every round.
                        int newAttempt = AIHeightChooser.ChooseHeight(VALTERO.Tools.UnityPRNGAdapter.Instance,
                            bestAttempt, (float)(i * GetInstanceID() * 267.431 % 1.0),
                            playerState.Description.ComputerStrength, attempt, NumberOfAttempts,
                            MinAchievableHeight, MaxAchievableHeight);

                        // This keeps recorded heights in even centimetres by rounding an odd value
                        // down.
                        if (newAttempt % 2 != 0)
                        {
                            newAttempt -= 1;
                        }

                        float probabilityOfClearingHeight = AIHeightChooser.ProbabilityOfClearingHeight(
                            MinAchievableHeight, MaxAchievableHeight, playerState.Description.ComputerStrength, newAttempt);

                        // Random.value is compared inclusively, so a probability of 1 always
                        // clears.
                        if (Random.value <= probabilityOfClearingHeight)
                        {
                            playerState.attempts[playerState.attemptIndex] = newAttempt;
                        }
                        else
                        {
                            // A failed clearance is stored as 0, which Fouls counts.
                            playerState.attempts[playerState.attemptIndex] = 0;
                        }
                    }
                    else
                    {
                        JumpResult recordedResult = new JumpResult();
                        bool confirmed = false;
                        System.Action<JumpResult> confirm = (JumpResult result) => {
                            recordedResult = result;
                            confirmed = true;
                        };
                        ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
                        while(!confirmed)
                        {
                            yield return null;
                        }

                        Debug.LogFormat("Jump result: {0}cm", recordedResult.HeightInCentimeters);

                        // A human result is stored as given, so a listener reporting 0 records a
                        // foul.
                        playerState.attempts[playerState.attemptIndex] = recordedResult.HeightInCentimeters;
                        
                        yield return null;
                    }
                }
                
                yield return SignalAndWait(AfterAttemptForAllPlayers);

                for (int i = 0; i < PlayerStates.Length; ++i)
                {
                    VerticalJumpPlayerState playerState = PlayerStates[i] as VerticalJumpPlayerState;
                    playerState.attemptIndex += 1;
                }
            }

            yield return SignalAndWait(AllAttemptsCompleted);
        }

        public class AIHeightChooser
        {
            /// <summary>
            /// This is the lowest height the computer aims for. It moves from the minimum toward
            /// the point a quarter of the way up the range as strength rises. For example, with min
            /// 100, max 250 and strength 0.5, the result is lerp(100, 137.5, 0.5) = 118.75.
            /// </summary>
            static float GetMinHeight(int minAchievableHeight, int maxAchievableHeight, float strength)
            {
                return Mathf.Lerp(minAchievableHeight, Mathf.Lerp(minAchievableHeight, maxAchievableHeight, 0.25f), strength);
            }

            public static float ProbabilityOfClearingHeight(
                int minAchievableHeight,
                int maxAchievableHeight,
                float cpuStrength,
                int height)
            {
                // InverseLerp clamps x to 0..1. Heights at or below the minimum therefore always
                // clear, and heights at or above the maximum never do.
                float x = Mathf.InverseLerp(minAchievableHeight, maxAchievableHeight, height);
                // The exponent runs from 4.7 at strength 0 to 20 at strength 1, because the inner
                // lerp maps strength to 0.1..1. For example, at x = 0.5 the chance is about 0.96
                // at strength 0 and about 0.999999 at strength 1.
                float exponent = Mathf.Lerp(
                    3.0f, 20.0f,
                    Mathf.Lerp(0.1f, 1.0f, cpuStrength)
                );
                return - Mathf.Pow(x, exponent) + 1.0f;
            }

            public static int ChooseHeight(
                VALTERO.Tools.IRandomNumberGenerator prng,
                int bestAttempt, float individualism, float strength, 
                int attemptNr, int totalAttempts,
                int minAchievableHeight, int maxAchievableHeight)
            {
                // This factor is 0 in the first round and grows toward 1 in later rounds. For
                // example, in round 1 of 3 with individualism 0 it is (1/3)^0.2, about 0.80.
                // Mathf.Lerp clamps its t, so a negative individualism uses the exponent 0.2.
                float individualismFactor = Mathf.Pow((float)attemptNr / (float)totalAttempts, Mathf.Lerp(0.2f, 0.5f, individualism));

                // safetyTarget is the success probability a candidate must exceed to count as
                // safe. It falls from 0.9 for weak computers to 0.5 for strong ones, so stronger
                // players accept riskier heights.
                float safetyTarget = Mathf.Lerp(0.9f, 0.5f, strength);

                // The upper bound of the search moves from the minimum target height toward the
                // maximum as the rounds progress.
                float minTarget = Mathf.Lerp(GetMinHeight(minAchievableHeight, maxAchievableHeight, strength), maxAchievableHeight, individualismFactor);
                float range = minTarget - Mathf.Max(GetMinHeight(minAchievableHeight, maxAchievableHeight, strength), (float)bestAttempt);

                // rangeOffset equals max(minimum target height, bestAttempt). Candidates therefore
                // start at the better of the target floor and the current best.
                float rangeOffset = minTarget - range;

                float maxProb = -Mathf.Infinity;
                int maxHeight = 0;

                for (int i = 0; i < 20; ++i)
                {
                    // The random offset is drawn between a strength-scaled fraction of the range
                    // and at least one centimetre above that, and is then clamped into 0..range.
                    float rangeOffsetRandomMin = Mathf.Lerp(0.25f, 0.75f, strength) * range;
                    float rangeOffsetRandomMax = Mathf.Max(Mathf.Lerp(range * 0.25f, range, strength), rangeOffsetRandomMin + 1.0f);

                    float rangeOffsetRandom = prng.Range(rangeOffsetRandomMin, rangeOffsetRandomMax);

                    // The candidate is rounded to a whole centimetre and bumped up to the next
                    // even value if it is odd.
                    int currentAttempt = Mathf.RoundToInt(rangeOffset + Mathf.Clamp(rangeOffsetRandom, 0.0f, range));

                    if(currentAttempt % 2 != 0)
                    {
                        currentAttempt += 1;
                    }

                    float probabilityOfSuccess = ProbabilityOfClearingHeight(minAchievableHeight, maxAchievableHeight, strength, currentAttempt);

                    // Across the 20 samples, this keeps the highest candidate whose probability
                    // exceeds safetyTarget. Until such a candidate appears, it keeps the most
                    // probable candidate. Once a safe candidate has been found, maxProb stays
                    // above safetyTarget, so an unsafe candidate can no longer replace it.
                    if(probabilityOfSuccess > safetyTarget)
                    {
                        maxHeight = maxProb > safetyTarget ? Mathf.Max(maxHeight, currentAttempt) : currentAttempt;
                        maxProb = probabilityOfSuccess;
                    }
                    else
                    {
                        if(maxProb < probabilityOfSuccess)
                        {
                            maxProb = probabilityOfSuccess;
                            maxHeight = currentAttempt;
                        }
                    }
                }

                // maxProb starts at negative infinity, so the first sample always sets maxHeight.
                return maxHeight;
            }
        }

    }
}
