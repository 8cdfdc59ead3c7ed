/*
 * Runs the start countdown for a long-distance running race on top of the shared running logic.
 * PreStartPhase returns a PreStartOperation whose Routine is the countdown coroutine. That
 * coroutine waits two seconds and raises OnReady. It then blocks until every player state has its
 * Ready flag set, counts down a random 3 to 5 seconds while reporting the remaining fraction
 * through OnUpdateWaitTime, and raises OnGo. CancelAttempt is left false throughout.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeRunningLongDistance : BaseGameLogicModeRunning
    {
        /// <summary>
        /// Ready gates the countdown through AreAllPlayersReady, and nothing in this class sets it.
        /// </summary>
        public class LongDistancePlayerState: BaseGameLogicModeRunning.BaseRunningPlayerState
        {
            public bool Ready;
            public float Stamina;
            public bool IsBoosting;
        }

        [System.Serializable]
        public class WaitTimeUpdateEvent : UnityEvent<float> { }

        public BaseGameLogicMode.GenericEvent OnReady;
        public BaseGameLogicMode.GenericEvent OnGo;
        public WaitTimeUpdateEvent OnUpdateWaitTime;

        protected override BaseGameLogicMode.PlayerState CreateState(int index, BaseGameLogicMode.PlayerDescription playerDescription)
        {
            return new LongDistancePlayerState()
                {
                    Index = index, Description = playerDescription
                };
        }

        protected override System.Collections.IEnumerator InitializationImplementation()
        {
            yield return base.InitializationImplementation();

            // After the base initialization, this waits one frame per player.
            for (int i = 0; i < PlayerStates.Length; ++i)
            {
                yield return null;
            }
        }

        protected override BaseGameLogicModeRunning.PreStartOperation PreStartPhase()
        {
            var preStart = new BaseGameLogicModeRunning.PreStartOperation() { CancelAttempt = false };
            preStart.Routine = PreStartPhaseRoutine(preStart);
            return preStart;
        }

        System.Collections.IEnumerator PreStartPhaseRoutine(BaseGameLogicModeRunning.PreStartOperation op)
        {
            yield return new WaitForSeconds(2f);
            OnReady.Invoke();
            // This loop has no time limit, so the countdown starts only once every state reports
            // Ready.
            while(!AreAllPlayersReady())
            {
                yield return null;
            }

            float waitTime = UnityEngine.Random.Range(3.0f, 5.0f);
            float timeout = 0f;
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
            while (timeout < waitTime)
            {
                // Time advances by fixedDeltaTime per physics step, so the reported value falls
                // from just under 1 toward 0. For example, with waitTime 4 and a step of 0.02, the
                // first report is 0.995. The last report, made after timeout reaches waitTime, is
                // at or just below 0.
                timeout += Time.fixedDeltaTime;
                OnUpdateWaitTime.Invoke(1f - timeout / waitTime);
                yield return waitForFixedUpdate;
            }
            OnGo.Invoke();
        }

        bool AreAllPlayersReady()
        {
            for (int i = 0; i < PlayerStates.Length; ++i)
            {
                // The cast relies on CreateState having produced a LongDistancePlayerState for
                // every slot.
                if (!(PlayerStates[i] as LongDistancePlayerState).Ready)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
