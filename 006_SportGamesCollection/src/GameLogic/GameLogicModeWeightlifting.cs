/*
 * Runs a three-round weightlifting contest whose player order rotates from FirstPlayer. A computer
 * player starts with a random 100 to 149 kg and gains a strength-based increment each later round.
 * A human lift comes back through the ExecuteAttemptForPlayer callback, and only a heavier weight
 * raises BestLiftedWeight. In single player, reaching the configured record weight unlocks an
 * achievement. Each round ends by awaiting AttemptCompleted and advancing AttemptIndex, and
 * AllAttemptsCompleted follows the last round.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using System;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeWeightlifting : BaseGameLogicMode
    {
        public class LiftResult
        {
            public int WeightInKilograms;
        }

        [Serializable]
        public class PlayerEventWithLiftResultCallback : UnityEvent<System.Action<LiftResult>, int> { }

        public class WeightliftingPlayerState : PlayerState
        {
            public int LastChosenWeight;
            public int BestLiftedWeight;
            public int AttemptIndex;
        }

        public const int AttemptCount = 3;

        public PlayerEventWithLiftResultCallback ExecuteAttemptForPlayer = new PlayerEventWithLiftResultCallback();
        public GenericEventWithCallback AttemptCompleted = new GenericEventWithCallback();

        public GenericEventWithCallback AllAttemptsCompleted = new GenericEventWithCallback();

        public int NumberOfAttempts => AttemptCount;
        
        /// <summary>
        /// FirstPlayer is the index at which each round's order begins. For example, with four
        /// players and FirstPlayer 2 the order is 2, 3, 0, 1. C# % keeps the sign of the dividend,
        /// so the value is expected to be non-negative.
        /// </summary>
        public int FirstPlayer;

        protected override BaseGameLogicMode.PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new WeightliftingPlayerState()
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
                for (int offset = 0; offset < PlayerStates.Length; ++offset)
                {
                    int i = (offset + FirstPlayer) % PlayerStates.Length;
                    WeightliftingPlayerState playerState = PlayerStates[i] as WeightliftingPlayerState;

                    if (playerState.Description.IsComputer)
                    {
                        if (attempt == 0)
                        {
                            // Random.Range with integers excludes its upper bound, so the opening
                            // weight is 100 to 149 kg.
                            playerState.BestLiftedWeight = UnityEngine.Random.Range(100, 150);
                        }
                        else
                        {
                            // The increment bounds depend on strength. At strength 0 the computer
                            // adds 10 to 39 kg per round, and at strength 1 it adds 25 to 49 kg. A
                            // computer's weight therefore rises every round.
                            int minRandomIncrement = Mathf.CeilToInt(Mathf.Lerp(10, 25, playerState.Description.ComputerStrength));
                            int maxRandomIncrement = minRandomIncrement + Mathf.CeilToInt(Mathf.Lerp(30, 25, playerState.Description.ComputerStrength));
                            playerState.BestLiftedWeight += UnityEngine.Random.Range(minRandomIncrement, maxRandomIncrement);
                        }
                    }
                    else
                    {
                        bool confirmed = false;
                        LiftResult result = new LiftResult();
                        // The callback captures result and confirmed, so a listener may answer
                        // immediately or on a later frame.
                        System.Action<LiftResult> confirm = (LiftResult r) => {
                            result = r;
                            confirmed = true;
                        };
                        ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
                        while (!confirmed)
                        {
                            yield return null;
                        }

                        // Only a heavier lift improves the best weight, so a lighter report leaves
                        // it unchanged.
                        playerState.BestLiftedWeight = Mathf.Max(playerState.BestLiftedWeight, result.WeightInKilograms);

                        // The achievement test uses this attempt's reported weight rather than the
                        // running best, and it applies only in single player.
                        int theAchievementKilograms = ((CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_WeightliftingRecordKilograms);
                        if (result.WeightInKilograms >= theAchievementKilograms && PersistentApplicationManager.Instance.IsSingleplayer)
                        {
                            VALTERO.Achievements.Achievement achievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_WeightliftingRecord;
                            VALTERO.Achievements.Achievements.Instance.Unlock(achievement);
                        }

                        yield return null;
                    }
                }
                
                // AttemptCompleted is awaited once per round, after every player has lifted.
                yield return SignalAndWait(AttemptCompleted);

                for (int i = 0; i < PlayerStates.Length; ++i)
                {
                    WeightliftingPlayerState playerState = PlayerStates[i] as WeightliftingPlayerState;
                    // AttemptIndex advances for all players only after the round signal completes.
                    playerState.AttemptIndex += 1;
                }
            }

            yield return SignalAndWait(AllAttemptsCompleted);
        }
    }        
}
