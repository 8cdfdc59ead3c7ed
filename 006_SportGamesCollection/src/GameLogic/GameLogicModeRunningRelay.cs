/*
 * Runs the relay start sequence with false-start detection on top of the shared running logic.
 * After two seconds there are two timed phases, started by OnOnYourMarks and OnReady, each lasting
 * a random 2 to 3 seconds. In each phase, any runner who is not disqualified and has a positive
 * Velocity is marked as a false start. That runner's index is then signalled through OnFalseStart
 * and awaited, and the routine ends early with CancelAttempt set. OnGo is raised only when both
 * phases pass without a false start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using SportGamesCollection.GameLogic.Running;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeRunningRelay : BaseGameLogicModeRunning
    {
        public class RunningRelayPlayerState : BaseGameLogicModeRunning.BaseRunningPlayerState
        {
            public bool Ready;
            public float Stamina;
            public bool IsInRunnerSwitching;
        }

        public float RelayDistance;
        public BaseGameLogicMode.GenericEvent OnOnYourMarks;
        public BaseGameLogicMode.GenericEvent OnReady;
        public BaseGameLogicMode.GenericEvent OnGo;
        public BaseGameLogicMode.PlayerEventWithCallback OnFalseStart;

        public RunningLane[] Lanes;

        protected override BaseGameLogicMode.PlayerState CreateState(int index, BaseGameLogicMode.PlayerDescription playerDescription)
        {
            return new RunningRelayPlayerState()
            {
                Index = index,
                Description = playerDescription,
            };
        }
        protected override IEnumerator InitializationImplementation()
        {
            yield return base.InitializationImplementation();

            // After the base initialization, this waits one frame per player.
            for (int i = 0; i < PlayerStates.Length; ++i)
            {
                yield return null;
            }
        }

        protected override PreStartOperation PreStartPhase()
        {
            // CancelAttempt starts false, and only a detected false start sets it.
            var preStart = new PreStartOperation() { CancelAttempt = false };
            preStart.Routine = PreStartPhaseRoutine(preStart);
            return preStart;
        }

        IEnumerator PreStartPhaseRoutine(PreStartOperation op)
        {
            yield return new WaitForSeconds(2f);
            OnOnYourMarks.Invoke();
            {
                // This phase counts down by Time.deltaTime, so the check runs once per rendered
                // frame rather than per physics step.
                float waitTime = UnityEngine.Random.Range(2f, 3f);
                while (waitTime > 0f)
                {
                    waitTime -= Time.deltaTime;
                    for (int i = 0; i < PlayerStates.Length; ++i)
                    {
                        // The pattern match skips slots that are not running states, and it also
                        // skips disqualified runners.
                        if (!(PlayerStates[i] is BaseRunningPlayerState playerState) || playerState.IsDisqualified) continue;

                        // Any positive velocity counts as a false start. Because the routine ends
                        // at once, only the first offending player in index order is penalised per
                        // start.
                        if (playerState.Velocity > 0)
                        {
                            playerState.HasFalseStart = true;
                            playerState.FalseStartCount += 1;
                            // The coroutine waits on SignalAndWait for the OnFalseStart listeners
                            // before it marks the start as cancelled.
                            yield return BaseGameLogicMode.SignalAndWait(OnFalseStart, i);
                            op.CancelAttempt = true;
                            yield break;
                        }
                    }
                    yield return null;
                }
            }
            OnReady.Invoke();

            {
                // The second phase repeats the same random-length false-start check after OnReady.
                float waitTime = UnityEngine.Random.Range(2f, 3f);
                while (waitTime > 0f)
                {
                    waitTime -= Time.deltaTime;
                    for (int i = 0; i < PlayerStates.Length; ++i)
                    {
                        if (!(PlayerStates[i] is BaseRunningPlayerState playerState) || playerState.IsDisqualified) continue;

                        if (playerState.Velocity > 0)
                        {
                            playerState.HasFalseStart = true;
                            playerState.FalseStartCount += 1;
                            yield return BaseGameLogicMode.SignalAndWait(OnFalseStart, i);
                            op.CancelAttempt = true;
                            yield break;
                        }
                    }
                    yield return null;
                }
            }

            // This is reached only when neither phase found a moving runner.
            OnGo.Invoke();
        }

        bool AreAllPlayersReady()
        {
            for (int i = 0; i < PlayerStates.Length; ++i)
            {
                if (!(PlayerStates[i] as RunningRelayPlayerState).Ready)
                {
                    return false;
                }
            }
            return true;
        }
    }

}
