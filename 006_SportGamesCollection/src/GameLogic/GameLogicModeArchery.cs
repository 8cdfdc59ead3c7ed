/*
 * Runs an archery match as a coroutine: three sets of three arrows, each player shooting a full
 * set in turn before the next player begins. Human players are driven through UnityEvents that
 * receive a callback, and the coroutine polls a flag once per frame until a listener calls it, so
 * every listener must eventually call back. Computer players get a whole set sampled at once by
 * ArcheryCPUAI. After all players finish a set, SetCompleted is signalled and every setIndex
 * advances together; AllSetsCompleted follows the last set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Tools;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeArchery : BaseGameLogicMode
    {
        public class ArrowResult
        {
            public int Score;
        }

        /// <summary>
        /// The listener receives the callback that takes the arrow's result, plus the player index.
        /// </summary>
        [Serializable]
        public class PlayerEventWithArrowCallback : UnityEvent<Action<ArrowResult>, int>
        {
        }

        public class ArcheryPlayerState : PlayerState
        {
            public SetResult[] sets;
            public int setIndex;

            public ArcheryPlayerState(int numberOfSets, int numberOfArrows)
            {
                sets = new SetResult[numberOfSets];
                for (var i = 0; i < sets.Length; i++)
                    sets[i] = new SetResult(numberOfArrows);
            }

            public class SetResult
            {
                /// <summary>
                /// Unshot arrows hold -1, and PointSum adds them as they are, so a fresh
                /// three-arrow set sums to -3.
                /// </summary>
                public int[] shotPoints;
                /// <summary>
                /// The next arrow slot to fill; reaching shotPoints.Length means the set is
                /// complete.
                /// </summary>
                public int shotIndex;

                public SetResult(int numberOfArrows)
                {
                    shotPoints = new int[numberOfArrows];
                    for (var i = 0; i < shotPoints.Length; i++)
                        shotPoints[i] = -1;
                }

                public int PointSum
                {
                    get
                    {
                        var s = 0;
                        for (var i = 0; i < shotPoints.Length; i++)
                            s += shotPoints[i];
                        return s;
                    }
                }
            }
        }

        private const int SetCount = 3;
        private const int ArrowCountPerSet = 3;

        public Transform PlayerCharacterSlot;

        public PlayerEventWithCallback BeginSetForPlayer = new PlayerEventWithCallback();
        public PlayerEventWithCallback CompletedSetForPlayer = new PlayerEventWithCallback();
        public PlayerEventWithArrowCallback BeginArrowForPlayer = new PlayerEventWithArrowCallback();


        public GenericEventWithCallback SetCompleted = new GenericEventWithCallback();
        public GenericEventWithCallback AllSetsCompleted = new GenericEventWithCallback();

        public int NumberOfSets
        {
            get { return SetCount; }
        }

        public int NumberOfArrows
        {
            get { return ArrowCountPerSet; }
        }

        protected override PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            var state = new ArcheryPlayerState(NumberOfSets, NumberOfArrows);
            state.Index = index;
            state.Description = playerDescription;

            return state;
        }

        protected override void BeginGameImpl()
        {
            StartCoroutine(Gameplay());
        }

        /// <summary>
        /// Only yields one frame per player; no per-player setup happens here.
        /// </summary>
        protected override IEnumerator InitializationImplementation()
        {
            for (var i = 0; i < PlayerStates.Length; i++)
            {
                yield return null;
            }
        }

        public class ArcheryCPUAI
        {
            public ArcheryCPUAI()
            {
                
            }
            
            /// <summary>
            /// Builds an inverted parabola over scores: 1 at the peak, falling to 0 at a distance
            /// of width. Strength 0 gives peak 5 and width 1.5, so only 4, 5 and 6 get weight (4
            /// and 6 about 0.56); strength 1 gives peak 10 and width 2.5, weighting 8, 9 and 10.
            /// Mathf.Lerp clamps strength to the 0..1 range.
            /// </summary>
            static float ProbabilityToScoreForComputerPlayer(float computerStrength, int score)
            {
                var peak = Mathf.Lerp(10 - 5, 10, computerStrength);
                var width = Mathf.Lerp(2.5f - 1, 2.5f, computerStrength);

                return Mathf.Max(0, -Mathf.Pow((score - peak) * (1f / width), 2) + 1);
            }

            /// <summary>
            /// Weights each score from 0 to 10 once, then draws every arrow independently from the
            /// same list, overwriting the -1 placeholders.
            /// </summary>
            public void SampleSet(float strength, int[] set)
            {
                var probabilityHelper = new ProbabilityHelper(UnityPRNGAdapter.Instance);

                var list = new ProbabilityHelper.WeightedSampleList<int>();

                for (var i = 0; i <= 10; i++)
                    list.Add(ProbabilityToScoreForComputerPlayer(strength, i), i);

                for (var i = 0; i < set.Length; i++)
                {
                    set[i] = probabilityHelper.Sample(list);
                }
            }
        }

        private IEnumerator Gameplay()
        {
            for (var i = 0; i < NumberOfSets; i++)
            {
                for (var index = 0; index < PlayerStates.Length; index++)
                {
                    var playerState = (ArcheryPlayerState) PlayerStates[index];

                    if (playerState.Description.IsComputer)
                    {
                        new ArcheryCPUAI().SampleSet(playerState.Description.ComputerStrength,
                            playerState.sets[playerState.setIndex].shotPoints);
                        // Marks the set as full, so its state matches a human's completed set.
                        playerState.sets[playerState.setIndex].shotIndex = NumberOfArrows;
                    }
                    else
                    {
                        {
                            var confirmed = false;
                            Action confirm = () => { confirmed = true; };
                            // Waits for a listener to acknowledge the start of the set before any
                            // arrow is requested.
                            BeginSetForPlayer.Invoke(confirm, playerState.Index);
                            while (!confirmed)
                                yield return null;
                        }

                        for (var o = 0; o < NumberOfArrows; o++)
                        {
                            var result = new ArrowResult {Score = 0};
                            var gotResult = false;
                            Action<ArrowResult> arrowShot = x =>
                            {
                                result = x;
                                gotResult = true;
                            };
                            BeginArrowForPlayer.Invoke(arrowShot, playerState.Index);

                            while (!gotResult)
                                yield return null;

                            // Arrow results are stored in shooting order at the running shotIndex
                            // of the current set.
                            playerState.sets[playerState.setIndex].shotPoints[
                                playerState.sets[playerState.setIndex].shotIndex] = result.Score;
                            playerState.sets[playerState.setIndex].shotIndex++;

                            yield return null;
                        }

                        {
                            var confirmed = false;
                            Action confirm = () => { confirmed = true; };
                            CompletedSetForPlayer.Invoke(confirm, playerState.Index);
                            while (!confirmed)
                                yield return null;
                        }

                        yield return null;
                    }
                }

                // setIndex advances only after this signal completes, so SetCompleted listeners
                // still see the set that just finished.
                yield return SignalAndWait(SetCompleted);

                for (var x = 0; x < PlayerStates.Length; x++)
                {
                    var playerState = (ArcheryPlayerState) PlayerStates[x];
                    playerState.setIndex++;
                }
            }

            yield return SignalAndWait(AllSetsCompleted);
        }
    }
}
