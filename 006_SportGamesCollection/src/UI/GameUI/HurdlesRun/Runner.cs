/*
 * Simulates one hurdles athlete through repeated start rounds until its player state is
 * disqualified. Simulation runs as a coroutine on a MonoBehaviour supplied by the caller. Each
 * round it resets the state and waits for outside code to set ReadyForStart, OnYourMarks, Ready
 * and Go in turn, or Cancel. While a round runs, VelocitySyncRoutine places the carriage and
 * animates it from PlayerState. InputHandlingRoutine turns the subclass's button queries into
 * stamina, speed bonus, stumble and jump changes. After a finish or a cancel, both routines are
 * stopped, a slow-down, foul or stop sequence plays, and the loop starts over. Timing is counted
 * in fixed steps.
 */
using System;
using System.Collections;
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.GameLogicModeRunningHurdles;
using SportGamesCollection.GameLogic.Running;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Logging;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.HurdlesRun
{

    public abstract class Runner
    {
        protected ILogContext Log;

        [Serializable]
        public class SharedParameters
        {
            /// <summary>
            /// Hidden from the inspector. Its DistanceToCover scales race distance onto the
            /// physical lane length.
            /// </summary>
            [HideInInspector]
            public BaseGameLogicModeRunning GameLogic;
            public float StaminaReplenishRate;
            public float BaseVelocity;
            public float StaminaDepletionPerSpeedup;
            public float SpeedBonusPerSpeedup;
            public float SpeedBonusDurationPerSpeedup;
            public float MaximumSpeed;
            public float LowStaminaThreshold;
            public float LowStaminaSpeed;
            public float StumbleTime;
            public float StumbleVelocity;
            public float StaminaDepletionSpeed;
            public float SpeedBonusPerStamina;
            public float SpeedBonusDurationPerStamina;

        }

        public GameObject AthleteObject;
        public Animator AthleteAnimator;
        public Transform Carriage;
        public RunningLane Lane;
        public SharedParameters Parameters;

        /// <summary>
        /// Gives the two-argument generic UnityEvent a concrete type that OnGo can be created with.
        /// </summary>
        private class GoEvent : UnityEvent<Runner, float>
        {
        }

        public UnityEvent<Runner, float> OnGo = new GoEvent();
        public bool ReadyForStart;
        public bool OnYourMarks;
        public bool Ready;
        public bool Go;

        /// <summary>
        /// When set, CancelByPlayerIndex is compared with PlayerState.Index. A match plays this
        /// runner's foul; otherwise the runner stops in place.
        /// </summary>
        public bool Cancel;
        public int CancelByPlayerIndex;

        public bool IsReadyForStart;
        /// <summary>
        /// Counted down in VelocitySyncRoutine. While above zero, the target velocity is
        /// StumblingVelocity and sprint input is ignored.
        /// </summary>
        public float StumblingTimeLeft;
        public float StumblingVelocity;

        /// <summary>
        /// Added to BaseVelocity while SpeedBonusDuration is positive, and cleared to zero once the
        /// duration runs out.
        /// </summary>
        public float CurrentSpeedBonus;
        public float SpeedBonusDuration;
        /// <summary>
        /// isJumping is raised by the input routine. isJumpingBlocked is held for 0.5 s by
        /// BlockJumping so each jump triggers its animation once.
        /// </summary>
        private bool isJumping;
        private bool isJumpingBlocked;

        private MonoBehaviour coroutineContext;


        public Runner(RunningHurdlesPlayerState playerState)
        {
            Log = new LogContext("Runner[" + playerState.Index + "]");
            PlayerState = playerState;
        }

        public RunningHurdlesPlayerState PlayerState
        {
            get;
            private set;
        }

        /// <summary>
        /// Also clears the speed bonus, so a stumble throws away any speed that had been built up.
        /// </summary>
        public void Stumble(float time, float stumbleVelocity)
        {
            StumblingTimeLeft = time;
            StumblingVelocity = stumbleVelocity;
            CurrentSpeedBonus = 0;
            SpeedBonusDuration = 0;
        }

        public virtual IEnumerator Simulation(MonoBehaviour coroutineContext)
        {
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
            this.coroutineContext = coroutineContext;

            // Each pass is one start attempt: a finish or a cancel leads to another pass until
            // disqualification.
            while (!PlayerState.IsDisqualified)
            {
                Log.I("New round");
                OnYourMarks = false;
                Ready = false;
                Go = false;
                Cancel = false;
                CancelByPlayerIndex = -1;

                IsReadyForStart = true;
                StumblingTimeLeft = 0;
                StumblingVelocity = 0;
                PlayerState.Stamina = 1;
                PlayerState.Velocity = 0;
                PlayerState.InfoJump = RunningHurdlesPlayerState.JumpInfo.None;
                Log.I("Waiting for ready-for-start");
                while (!ReadyForStart)
                {
                    yield return waitForFixedUpdate;
                }

                // Consumes the signal so the next round waits for a fresh ReadyForStart.
                ReadyForStart = false;

                // Started before on-your-marks, so the carriage tracks PlayerState even in a round
                // that gets cancelled early.
                Coroutine velocitySyncRoutine = coroutineContext.StartCoroutine(VelocitySyncRoutine());
                Coroutine inputHandlingRoutine = null;

                AthleteObject.SetActive(true);
                AthleteAnimator.Rebind();
                AthleteAnimator.SetLayerWeight(AthleteAnimator.GetLayerIndex("HandoverBaton"), 0);
                AthleteAnimator.Update(Random.Range(0, 2.0f)); // randomize so maybe nobody is in sync

                Log.I("Waiting for on-your-marks");
                while (!OnYourMarks && !Cancel)
                {
                    yield return waitForFixedUpdate;
                }

                if (!Cancel)
                {
                    // Started only after on-your-marks. A press before Go ends its wait with a
                    // reaction time of 0, which rules out the perfect start.
                    inputHandlingRoutine = coroutineContext.StartCoroutine(InputHandlingRoutine());
                    AthleteAnimator.SetTrigger("OnYourMarks");
                    while (!Ready && !Cancel)
                    {
                        yield return waitForFixedUpdate;
                    }

                    if (!Cancel)
                    {
                        AthleteAnimator.SetTrigger("Ready");
                        while (!Go && !Cancel)
                        {
                            yield return waitForFixedUpdate;
                        }

                        if (!Cancel)
                        {




                            while (!PlayerState.Finished)
                            {
                                yield return waitForFixedUpdate;
                            }
                        }
                    }
                }

                if (velocitySyncRoutine != null)
                {
                    Log.I("Stopping velocity sync routine");
                    coroutineContext.StopCoroutine(velocitySyncRoutine);
                }

                if (inputHandlingRoutine != null)
                {
                    Log.I("Stopping input handling routine");
                    coroutineContext.StopCoroutine(inputHandlingRoutine);
                }

                IsReadyForStart = false;

                AthleteAnimator.SetBool("Stumbling", false);

                if (Cancel)
                {
                    if (CancelByPlayerIndex != PlayerState.Index)
                    {
                        Log.I("Round cancelled by someone other");
                        // For another player's foul, the runner waits a random 0.2–1.2 s, triggers
                        // Stop, then idles 3.2–4.8 s before the next round.
                        for (float waitFor = Random.Range(0.2f, 1.2f); (waitFor -= Time.fixedDeltaTime) > 0;)
                        {
                            yield return waitForFixedUpdate;
                        }
                        AthleteAnimator.SetTrigger("Stop");
                        for (float waitFor = Random.Range(3.2f, 4.8f); (waitFor -= Time.fixedDeltaTime) > 0;)
                        {
                            yield return waitForFixedUpdate;
                        }
                    }
                    else
                    {
                        Log.I("Round cancelled by me");
                        float t = 0;
                        float velocity = PlayerState.Velocity;
                        float distance = PlayerState.Distance;
                        float actualPhysicalLaneLength = Lane.Length;
                        AthleteAnimator.SetTrigger("Foul");
                        // t advances by the fixed step, so the Lerp takes velocity from its
                        // starting value down to 0 over one second.
                        while (t < 1)
                        {
                            AthleteAnimator.SetFloat("Velocity", velocity);
                            velocity = Mathf.Lerp(PlayerState.Velocity, 0, t);
                            distance += velocity * Time.fixedDeltaTime;
                            // Converts race distance into lane length. For example, 55 of 110 on a
                            // 200-unit lane gives a position 100 units along the lane.
                            Carriage.transform.position = Lane.LookupPosition(distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
                            Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));

                            t += Time.fixedDeltaTime;
                            yield return waitForFixedUpdate;
                        }

                        for (float waitFor = Random.Range(1.2f,1.8f); (waitFor -= Time.fixedDeltaTime) > 0;)
                        {
                            yield return waitForFixedUpdate;
                        }
                    }

                    Log.I("Cancel complete, could start over now");
                }
                else
                {
                    float t = 0;
                    float velocity = PlayerState.Velocity;
                    float actualPhysicalLaneLength = Lane.Length;
                    Vector3 direction = Carriage.transform.forward;
                    // Lerp clamps t at 1, so velocity reaches zero after one second. The loop
                    // still runs for three. The athlete object itself slides along the carriage's
                    // forward direction, not along the lane.
                    while (t < 3)
                    {
                        AthleteAnimator.SetFloat("Velocity", velocity);
                        velocity = Mathf.Lerp(PlayerState.Velocity, 0, t);
                        AthleteObject.transform.position += direction * velocity * Time.fixedDeltaTime;
                        t += Time.fixedDeltaTime;
                        yield return waitForFixedUpdate;
                    }
                }

                IsReadyForStart = true;
            }
        }

        private IEnumerator VelocitySyncRoutine()
        {
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
            Log.I("Velocity sync routine started");

            float actualPhysicalLaneLength = Lane.Length;
            while (true)
            {


                // Runs every fixed step: counts the stumble down, refills stamina, feeds the
                // animator, starts the jump animation and places the carriage from
                // PlayerState.Distance.
                if (StumblingTimeLeft > 0)
                    StumblingTimeLeft -= Time.fixedDeltaTime;


                // Refill happens even while sprinting, so the net drain per step is
                // StaminaDepletionSpeed minus StaminaReplenishRate, times the step.
                PlayerState.Stamina = Mathf.Clamp01(PlayerState.Stamina + Parameters.StaminaReplenishRate * Time.fixedDeltaTime);


                 AthleteAnimator.SetFloat("Velocity", StumblingTimeLeft > 0 ? StumblingVelocity : PlayerState.Velocity);
                 AthleteAnimator.SetBool("Stumbling", StumblingTimeLeft > 0);

                // Once blocked, isJumping stays true until BlockJumping clears it, which keeps the
                // Jump trigger from firing again during the same jump.
                if (isJumping && !isJumpingBlocked)
                {
                    coroutineContext.StartCoroutine(BlockJumping());
                    AthleteAnimator.SetTrigger("Jump");
                }

                Carriage.transform.position = Lane.LookupPosition(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
                Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));

                yield return waitForFixedUpdate;
            }
        }

        IEnumerator BlockJumping()
        {
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

            isJumpingBlocked = true;

            // Counts 0.5 s in fixed steps, then clears the local and player-state jump flags
            // together.
            for (float waitFor = 0.5f; (waitFor -= Time.fixedDeltaTime) > 0;)
            {
                yield return waitForFixedUpdate;
            }

            isJumpingBlocked = false;
            isJumping = false;
            PlayerState.IsJumping = false;
        }

        private IEnumerator InputHandlingRoutine()
        {
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

            Log.I("Input handling routine started");
            float reactionTime = 0;
            // The reaction time grows only on steps where Go is already set, so it measures time
            // from Go to the first press.
            while (!IsButtonPressed())
            {
                if (Go)
                {
                    reactionTime += Time.fixedDeltaTime;
                }
                yield return waitForFixedUpdate;
            }

            AthleteAnimator.SetTrigger("Go");

            yield return null;

            // Example: with a 0.02 s step, a press 10 steps after Go gives 0.2 s, which is a
            // perfect start unless the player has a false start.
            if (reactionTime > 0 && reactionTime < 0.25f && PlayerState.HasFalseStart == false)
            {
                AthleteAnimator.SetBool("Perfect", true);
                AthleteAnimator.SetTrigger("SpeedBoost");
            }

            while (true)
            {
                // Reset every step, and raised again only on steps where sprinting actually drains
                // stamina.
                PlayerState.IsBoosting = false;

                // A pending failure is consumed here: velocity drops to zero and a stumble of the
                // configured time and speed begins.
                if (PlayerState.HasFailed)
                {
                    PlayerState.Velocity = 0;
                    PlayerState.HasFailed = false;
                    Stumble(Parameters.StumbleTime, Parameters.StumbleVelocity);
                }
                else
                {
                    switch (PlayerState.InfoJump)
                    {
                        case RunningHurdlesPlayerState.JumpInfo.Perfect:
                            // A perfect hurdle adds StaminaDepletionPerSpeedup to stamina. A poor
                            // one subtracts it and also wipes the speed bonus.
                            PlayerState.Stamina = Mathf.Clamp01 (PlayerState.Stamina + Parameters.StaminaDepletionPerSpeedup);
                            AthleteAnimator.SetTrigger("SpeedBoost");
                            break;

                        case RunningHurdlesPlayerState.JumpInfo.Okay:

                            break;

                        case RunningHurdlesPlayerState.JumpInfo.Poor:
                            PlayerState.Stamina = Mathf.Clamp01(PlayerState.Stamina - Parameters.StaminaDepletionPerSpeedup);
                            CurrentSpeedBonus = 0;
                            SpeedBonusDuration = 0;

                            break;

                        case RunningHurdlesPlayerState.JumpInfo.Fail:

                            break;

                        case RunningHurdlesPlayerState.JumpInfo.None:

                            break;
                    }

                    // Cleared after handling, so each hurdle result is applied once.
                    PlayerState.InfoJump = RunningHurdlesPlayerState.JumpInfo.None;
                }

                // Sprinting needs the runner to be already moving and not stumbling. Velocity
                // first rises from zero through the MoveTowards step below.
                if (IsButtonPressed() && PlayerState.Velocity > 0f && StumblingTimeLeft <= 0)
                {
                    PlayerState.IsBoosting = true;

                    // Example: a depletion speed of 0.5 and a 0.02 s step cost 0.01 stamina per
                    // step. If stamina is 0.01 or less, it drops to 0 and a 2 s stumble at speed 2
                    // starts.
                    float depletion = Parameters.StaminaDepletionSpeed * Time.fixedDeltaTime;
                    if (PlayerState.Stamina > depletion)
                    {
                        PlayerState.Stamina -= depletion;
                        CurrentSpeedBonus += depletion * Parameters.SpeedBonusPerStamina;
                        SpeedBonusDuration += depletion * Parameters.SpeedBonusDurationPerStamina;
                    }
                    else
                    {
                        PlayerState.Stamina = 0;
                        CurrentSpeedBonus = 0;
                        SpeedBonusDuration = 0;
                        Stumble(2, 2);
                    }
                }

                // A press registers only while a jump is allowed and the previous jump's block has
                // expired. IsFirstFrameJumping is true only on a step where the press registers.
                if (IsSecondaryButtonPressed() && PlayerState.CanJump && !isJumpingBlocked)
                {
                    isJumping = true;
                    PlayerState.IsJumping = true;
                    PlayerState.IsFirstFrameJumping = true;
                }
                else
                {
                    PlayerState.IsFirstFrameJumping = false;
                }

                if (SpeedBonusDuration > 0)
                {
                    SpeedBonusDuration -= Time.fixedDeltaTime;
                }
                else
                {
                    CurrentSpeedBonus = 0;
                }

                // Stumbling takes priority over everything else. Low stamina caps speed only after
                // the bonus has expired. Otherwise base plus bonus is capped: base 8, bonus 3 and
                // maximum 10 give 10.
                float targetVelocity;
                if (StumblingTimeLeft > 0)
                {
                    targetVelocity = StumblingVelocity;
                }
                else if (SpeedBonusDuration <= 0 && PlayerState.Stamina < Parameters.LowStaminaThreshold)
                {
                    targetVelocity = Parameters.LowStaminaSpeed;
                }
                else
                {
                    targetVelocity = Mathf.Min(Parameters.MaximumSpeed, Parameters.BaseVelocity + CurrentSpeedBonus);
                }

                if (!PlayerState.HasFailed)
                {
                    // Velocity changes by at most 3 units per second each second: 0.06 per 0.02 s
                    // step.
                    PlayerState.Velocity =
                        Mathf.MoveTowards(PlayerState.Velocity, targetVelocity, Time.fixedDeltaTime * 3f);
                }

                yield return waitForFixedUpdate;
            }
        }

        /// <summary>
        /// Polled each fixed step by InputHandlingRoutine and implemented by the human and AI
        /// runners.
        /// </summary>
        protected abstract bool IsButtonPressed();
        protected abstract bool IsSecondaryButtonPressed();
        protected abstract bool IsReadyHeld();



    }

}
