/*
 * Drives one ski jumper through a run, from start countdown through inrun, take-off and flight to
 * landing, and turns that run into a score. The phase lives in the shared skier object, and both
 * Unity callbacks branch on it. Update handles input, animation, audio and scoring, while
 * FixedUpdate applies forces and advances countdowns. The trigger and collision callbacks move the
 * run into the jump and landing phases. A single currentCountdown is reused by each phase, and the
 * jump and flight multipliers and the distance are written into currentSkier.currentResult, then
 * combined into TotalPoints when the landing countdown ends.
 */
using System;
using UnityEngine;
using SportGamesCollection.GameLogic;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpPlayerControls : MonoBehaviour
    {
        [Tooltip("The countdown for choosing the wind direction in seconds.")]
        public float StartCountdown;
        [Tooltip("The countdown for choosing the push from bar strength in seconds.")]
        public float PushFromBarCountdown;
        [Rewired.ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
        public int StartId;
        [Rewired.ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
        public int SteerId;
        [Tooltip("The base speed for the inrun and the start base flight speed.")]
        public float InRunSpeed = 200.0f;
        [Tooltip("If the push strength is 1 this speed will be added to the InRunSpeed.")]
        public float PushAdditionalSpeed = 100.0f;
        [Tooltip("If the player pushes 'jump' this speed will be added fo the InRunSpeed. This speed will become the forward flight speed which falls down to zero over time in flight.")]
        public float JumpAdditionalSpeed = 200.0f;
        /// <summary>
        /// The effective upward force (actualUpWind) lies between this value and twice it,
        /// depending on wind rotation and strength.
        /// </summary>
        [Tooltip("The base force up. Depending on the wind direction the maximal strength is the base strength * 2.")]
        public float UpWindBaseStrenght = 100.0f;
        [Tooltip("The force down if the player chooses to land. The Character will loose height faster.")]
        public float GravityForLanding = 500.0f;
        public AudioSource JumpIceLaneAudioSource;
        public AudioSource JumpWindAudioSource;

        /// <summary>
        /// Cached once in Start. Update reads the phase through the static CurrentSkier on every
        /// frame, while the other methods use this cached reference.
        /// </summary>
        private SkiJumpCharReset.Skier currentSkier;
        /// <summary>
        /// Reused across phases: StartCountdown in PreStart, PushFromBarCountdown in Start, 3 or 1
        /// in flight and 2 after touchdown.
        /// </summary>
        private float currentCountdown;
        private Animator animator;
        private bool inJumpZone;
        private Rigidbody rb;
        private float currentForwardForce;
        /// <summary>
        /// Sideways lean in the range -1 to 1, set by steering and wind; a value beyond ±0.2 counts
        /// as being out of flight pose.
        /// </summary>
        private float leanValue;
        /// <summary>
        /// Holds the negated take-off z first, and LandingUpdate then replaces it with the distance
        /// flown.
        /// </summary>
        private float jumpDistance;
        private bool gotDistance;
        private float actualUpWind;
        /// <summary>
        /// Total time spent out of pose during one flight; it is not reset between gusts or when
        /// the lean recovers.
        /// </summary>
        private float outOfFlightPoseTime;
        private bool gotGoodLanding;
        private int windCount;
        /// <summary>
        /// One row per gust: column 0 is the gust's duration and column 1 its strength.
        /// </summary>
        private float[,] windLengthandStrengths;
        System.Random rnd;
        private bool inBetweenWinds;
        private float windCountdown;
        private int currentWindCount;
        private bool leftWind;
        private bool gotFoul;
        private bool isLanding;
        private float landingRotationSpeed;

        // Use this for initialization
        void Start()
        {
            currentSkier = SkiJumpCharReset.Skier.CurrentSkier;
            currentCountdown = StartCountdown;
            currentSkier.StartCountdown = currentCountdown;
            animator = GetComponent<Animator>();
            animator.SetTrigger("SkiJump");
            rb = GetComponent<Rigidbody>();
            // Only pitch rotation and movement along y and z are free, which keeps the jumper on
            // the ramp's plane.
            rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;

            rnd = new System.Random();

            // Called after rb is assigned, because ResetVariables switches the body to kinematic.
            ResetVariables();
        }

        /// <summary>
        /// Clears the per-jump flags and holds the body still until the push countdown ends. Wind
        /// data and the landing rotation speed are not reset here.
        /// </summary>
        public void ResetVariables()
        {
            currentCountdown = StartCountdown;
            rb.isKinematic = true;
            inJumpZone = false;
            leanValue = 0;
            gotDistance = false;
            outOfFlightPoseTime = 0;
            gotGoodLanding = false;
            gotFoul = false;
            isLanding = false;
        }

        void Update()
        {
            switch (SkiJumpCharReset.Skier.CurrentSkier.CurrentPhase)
            {
                case SkiJumpCharReset.Skier.Phases.PreStart:
                    PreStartUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Start:
                    StartUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Jump:
                    JumpUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.InFlight:
                    InFlightUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Landing:
                    LandingUpdate();
                    break;

                default:
                    break;
            }
        }

        private void PreStartUpdate()
        {
            if (!JumpWindAudioSource.isPlaying)
                JumpWindAudioSource.Play();
        }

        private void StartUpdate()
        {
            if (!JumpWindAudioSource.isPlaying)
                JumpWindAudioSource.Play();

            // StartFixedUpdate counts the push countdown down to zero. This frame-side check then
            // moves the run to InRun and grades the push strength: 0.8 or more is Perfect, 0.6
            // Good, 0.3 Okay and anything lower Poor.
            if (currentCountdown <= 0)
            {
                currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.InRun;
                currentSkier.ChangedPhase = true;
                animator.SetTrigger("Go");

                if (currentSkier.PushStrength >= 0.8f)
                {
                    animator.SetBool("Perfect", true);
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Perfect;
                }
                else if (currentSkier.PushStrength >= 0.6f)
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Good;
                else if (currentSkier.PushStrength >= 0.3f)
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Okay;
                else
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Poor;

                JumpIceLaneAudioSource.Play();
                JumpWindAudioSource.Stop();
            }
        }

        private void JumpUpdate()
        {
            // Ice-lane volume drops as speed rises; a speed of 200 gives a volume of 0.5.
            JumpIceLaneAudioSource.volume = 100 / rb.velocity.magnitude;
            if (currentSkier.Player.GetButtonUp(StartId))
            {
                // Calling the fixed-step handler directly scores the take-off in the same frame
                // the release is detected, before the phase switches to InFlight.
                JumpFixedUpdate();
                currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.InFlight;
                currentSkier.ChangedPhase = true;
                animator.SetTrigger("Jump");
                if (animator.GetBool("Perfect"))
                    animator.SetBool("Perfect", false);
                JumpIceLaneAudioSource.Stop();
            }
        }

        private void InFlightUpdate()
        {
            if (JumpIceLaneAudioSource.isPlaying)
                JumpIceLaneAudioSource.Stop();

            if (!gotFoul)
            {
                // Releasing the button once landing is allowed clears the lean flags.
                // InFlightFixedUpdate also sees that release and starts the landing.
                if ((currentSkier.Player.GetButtonUp(StartId)) && currentSkier.EnableLanding && !isLanding)
                {
                    if (currentSkier.PushLeftInFlight)
                        currentSkier.PushLeftInFlight = false;
                    if (currentSkier.PushRightInFlight)
                        currentSkier.PushRightInFlight = false;
                    if (animator.GetBool("PushDirectionLeft"))
                        animator.SetBool("PushDirectionLeft", false);
                    if (animator.GetBool("PushDirectionRight"))
                        animator.SetBool("PushDirectionRight", false);
                }
                else if (!isLanding)
                {
                    // Steering shifts the lean by deltaTime per second of input. It can overshoot
                    // ±1 by one frame's step before it is clamped on the next frame.
                    if (currentSkier.Player.GetAxis(SteerId) > 0)
                    {
                        if (leanValue < 1)
                            leanValue += Time.deltaTime;
                        else
                            leanValue = 1f;

                        animator.SetFloat("Horizontal", leanValue);
                    }
                    else if (currentSkier.Player.GetAxis(SteerId) < 0)
                    {
                        if (leanValue > -1)
                            leanValue -= Time.deltaTime;
                        else
                            leanValue = -1f;

                        animator.SetFloat("Horizontal", leanValue);
                    }
                }

                // Gusts alternate with quiet gaps until windCount gusts have blown. Each flight
                // starts in a gap, because JumpFixedUpdate sets inBetweenWinds.
                if ((currentWindCount < windCount) && !isLanding)
                {
                    if (!inBetweenWinds)
                    {
                        if (leftWind)
                        {
                            // A gust pushes the lean at strength times 0.01 per second. A stored
                            // strength of 30 moves it 0.3 per second, against which the player has
                            // to steer.
                            if (leanValue < 1)
                                leanValue += Time.deltaTime * windLengthandStrengths[currentWindCount, 1] * 0.01f;
                            else
                                leanValue = 1f;
                        }
                        else
                        {
                            if (leanValue > -1)
                                leanValue -= Time.deltaTime * windLengthandStrengths[currentWindCount, 1] * 0.01f;
                            else
                                leanValue = -1f;
                        }

                        animator.SetFloat("Horizontal", leanValue);

                        if (windCountdown > 0)
                            windCountdown -= Time.deltaTime;
                        else
                        {
                            // Tenths of a second: with minimum 2 and maximum 5, Next(20, 50)
                            // yields 20 to 49, giving a gap of 2.0 to 4.9 seconds.
                            windCountdown = rnd.Next(currentSkier.MinTimeBetweenWinds * 10, currentSkier.MaxTimeBetweenWinds * 10);
                            windCountdown = windCountdown / 10;
                            currentWindCount++;
                            inBetweenWinds = true;
                        }
                    }
                    else
                    {
                        if (windCountdown > 0)
                            windCountdown -= Time.deltaTime;
                        else
                        {
                            // The stored length is used directly as the gust's countdown in
                            // seconds, and the gust's direction is a 50/50 draw.
                            windCountdown = windLengthandStrengths[currentWindCount, 0];
                            inBetweenWinds = false;
                            if (rnd.Next(0, 100) < 50)
                                leftWind = true;
                            else
                                leftWind = false;
                        }
                    }
                }

                if (isLanding)
                {
                    // Once landing has started, the lean is held at zero, so no further
                    // out-of-pose time builds up.
                    leanValue = 0;
                }

                // A lean beyond ±0.2 adds to the total out-of-pose time, and going past
                // TimeTillFoul makes the jump a foul. A positive lean sets PushRightInFlight along
                // with the PushDirectionLeft animator flag, and a negative lean sets the reverse
                // pair.
                if ((leanValue > 0.2f) || (leanValue < -0.2f))
                {
                    outOfFlightPoseTime += Time.deltaTime;
                    if (outOfFlightPoseTime > currentSkier.TimeTillFoul)
                    {
                        gotFoul = true;
                    }
                    else
                    {
                        if (leanValue > 0f)
                        {
                            currentSkier.PushRightInFlight = true;
                            animator.SetBool("PushDirectionLeft", true);
                        }
                        else
                        {
                            currentSkier.PushLeftInFlight = true;
                            animator.SetBool("PushDirectionRight", true);
                        }
                    }
                }
                else
                {
                    if (currentSkier.PushLeftInFlight)
                        currentSkier.PushLeftInFlight = false;
                    if (currentSkier.PushRightInFlight)
                        currentSkier.PushRightInFlight = false;
                    if (animator.GetBool("PushDirectionLeft"))
                        animator.SetBool("PushDirectionLeft", false);
                    if (animator.GetBool("PushDirectionRight"))
                        animator.SetBool("PushDirectionRight", false);
                }
            }
            else
            {
                // After a foul the Fail trigger is set again on every frame until the phase leaves
                // InFlight.
                animator.SetTrigger("Fail");
            }
        }

        private void LandingUpdate()
        {
            // gotDistance makes the scoring block run only on the first Landing frame.
            if (!gotDistance)
            {
                if (currentSkier.PushLeftInFlight)
                    currentSkier.PushLeftInFlight = false;
                if (currentSkier.PushRightInFlight)
                    currentSkier.PushRightInFlight = false;

                // Landing minus take-off along negated z. A take-off at 97 and a touchdown at z =
                // -182 give 182 - 97 = 85.
                jumpDistance = (transform.position.z * -1f) - jumpDistance;

                currentSkier.currentResult.Distance = jumpDistance;

                if (!gotFoul)
                {
                    // Bands are multiples of OutOfFlightPoseTimeDiff, and a landing started with
                    // the button lifts the grade one step. With a diff of 0.5 and 0.8 s out of
                    // pose the second band applies: 1.2 with a button landing, otherwise 0.8.
                    // Beyond three bands the result is always 0.5.
                    if (outOfFlightPoseTime <= currentSkier.OutOfFlightPoseTimeDiff)
                    {
                        if (gotGoodLanding)
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Perfect;
                            currentSkier.currentResult.FlightMultiplicator = 1.5f;
                        }
                        else
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Good;
                            currentSkier.currentResult.FlightMultiplicator = 1.2f;
                        }
                    }
                    else if (outOfFlightPoseTime <= (currentSkier.OutOfFlightPoseTimeDiff * 2f))
                    {
                        if (gotGoodLanding)
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Good;
                            currentSkier.currentResult.FlightMultiplicator = 1.2f;
                        }
                        else
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Okay;
                            currentSkier.currentResult.FlightMultiplicator = 0.8f;
                        }
                    }
                    else if (outOfFlightPoseTime <= (currentSkier.OutOfFlightPoseTimeDiff * 3f))
                    {
                        if (gotGoodLanding)
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Okay;
                            currentSkier.currentResult.FlightMultiplicator = 0.8f;
                        }
                        else
                        {
                            currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Poor;
                            currentSkier.currentResult.FlightMultiplicator = 0.5f;
                        }
                    }
                    else
                    {
                        currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Poor;
                        currentSkier.currentResult.FlightMultiplicator = 0.5f;
                    }
                }
                else
                {
                    // A foul sets only this flag, and FlightMultiplicator is not written.
                    currentSkier.Foul = true;
                }

                gotDistance = true;
            }

            // Dropping FreezeRotationX, which was set at take-off, lets the body pitch freely
            // again on the ground.
            rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;

            if (currentCountdown <= 0)
            {
                // Score is distance × jump multiplier × flight multiplier, for example 85 × 1.2 ×
                // 0.8 = 81.6. It is computed once the two-second landing countdown set in
                // LandingPreperations has run out.
                currentSkier.currentResult.TotalPoints = currentSkier.currentResult.Distance;
                currentSkier.currentResult.TotalPoints = (currentSkier.currentResult.TotalPoints * currentSkier.currentResult.JumpMultiplicator);
                currentSkier.currentResult.TotalPoints = (currentSkier.currentResult.TotalPoints * currentSkier.currentResult.FlightMultiplicator);
                currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.Finish;
                currentSkier.ChangedPhase = true;
            }
            else
            {
                currentCountdown -= Time.deltaTime;
            }
        }

        void FixedUpdate()
        {
            switch (currentSkier.CurrentPhase)
            {
                case SkiJumpCharReset.Skier.Phases.PreStart:
                    PreStartFixedUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Start:
                    StartFixedUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.InRun:
                    InRunFixedUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Jump:
                    JumpFixedUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.InFlight:
                    InFlightFixedUpdate();
                    break;
                case SkiJumpCharReset.Skier.Phases.Landing:
                    break;
                // The None phase keeps the jumper reset and kinematic on every physics step until
                // a new run starts.
                case SkiJumpCharReset.Skier.Phases.None:
                    ResetVariables();
                    break;

                default:
                    break;
            }
        }

        private void PreStartFixedUpdate()
        {
            // Publishes the remaining time so other code can display it.
            currentSkier.StartCountdown = currentCountdown;

            // Releasing the start button skips the rest of the countdown.
            if (currentSkier.Player.GetButtonUp(StartId))
            {
                currentCountdown = 0;
            }
            else
            {
                currentCountdown -= Time.deltaTime;
            }

            if (currentCountdown <= 0)
            {
                currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.Start;
                currentSkier.ChangedPhase = true;
                currentCountdown = PushFromBarCountdown;
                // Gusts are rolled here, once per run, before the flight.
                SetWindForFlight();
            }
        }

        private void StartFixedUpdate()
        {
            if (currentSkier.Player.GetButtonUp(StartId))
            {
                currentCountdown = 0;
            }
            else
            {
                currentCountdown -= Time.deltaTime;
            }

            if (currentCountdown <= 0)
            {
                // Takes the absolute wind rotation and inverts it, so a rotation of -0.25 becomes
                // 0.75. The upward force is the base plus the base × that value × the strength
                // ratio, which reaches twice the base when both are 1.
                if (currentSkier.WindRotation < 0f)
                    currentSkier.WindRotation *= -1f;

                currentSkier.WindRotation = 1f - currentSkier.WindRotation;
                actualUpWind = UpWindBaseStrenght + (UpWindBaseStrenght * currentSkier.WindRotation * (currentSkier.WindStrenght / currentSkier.WindMaxStrength));
                // The body becomes dynamic only now, so the jumper stays in place during the
                // countdowns.
                rb.isKinematic = false;
                // With the defaults and a push strength of 0.7 this gives 200 + 100 × 0.7 = 270.
                currentForwardForce = InRunSpeed + (PushAdditionalSpeed * currentSkier.PushStrength);
            }
        }

        private void InRunFixedUpdate()
        {
            // A constant push along the jumper's forward axis on every physics step until a jump
            // zone trigger is entered.
            rb.AddForce(transform.forward * currentForwardForce);

            if (inJumpZone)
            {
                currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.Jump;
                currentSkier.ChangedPhase = true;
            }
        }

        private void JumpFixedUpdate()
        {
            if (currentSkier.Player.GetButtonUp(StartId))
            {
                //Freeze for Pose!
                rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX;
                // Freezing pitch holds the flight pose. The countdown of 3 runs only while flying
                // without a landing in progress.
                currentCountdown = 3;
                currentForwardForce = InRunSpeed + JumpAdditionalSpeed;

                jumpDistance = transform.position.z * -1f;

                if (currentSkier.EndOfRampZ < 0)
                    currentSkier.EndOfRampZ *= -1;

                // Distance between the ramp end and the take-off point; the closer the take-off is
                // to the ramp end, the better. With EndOfRampZ 100, a take-off at z = -97 and
                // JumpCommentDiff 2, the gap is 3, which is at most 4, giving Good and a
                // multiplier of 1.2.
                float midfield = currentSkier.EndOfRampZ - jumpDistance;

                if (midfield <= currentSkier.JumpCommentDiff)
                {
                    currentSkier.currentResult.JumpMultiplicator = 1.5f;
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Perfect;
                }
                else if (midfield <= (currentSkier.JumpCommentDiff * 2f))
                {
                    currentSkier.currentResult.JumpMultiplicator = 1.2f;
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Good;
                }
                else if (midfield <= (currentSkier.JumpCommentDiff * 3f))
                {
                    currentSkier.currentResult.JumpMultiplicator = 0.8f;
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Okay;
                }
                else
                {
                    currentSkier.currentResult.JumpMultiplicator = 0.5f;
                    currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Poor;
                }

                // Starts the flight with a gap of random length, expressed in tenths of a second
                // as in the flight update.
                windCountdown = rnd.Next(currentSkier.MinTimeBetweenWinds * 10, currentSkier.MaxTimeBetweenWinds * 10);
                windCountdown = windCountdown / 10;
                currentWindCount = 0;
                inBetweenWinds = true;
            }
            else
            {
                // Until the button is released inside the zone, the forward force falls back to
                // the plain inrun value.
                currentForwardForce = InRunSpeed;
            }
        }

        private void InFlightFixedUpdate()
        {
            if (!gotFoul)
            {
                // Starting the landing before touchdown counts as a good landing.
                if (currentSkier.Player.GetButtonUp(StartId) && currentSkier.EnableLanding && !isLanding)
                {
                    animator.SetTrigger("ButtonPressedForLanding");
                    gotGoodLanding = true;
                    isLanding = true;
                }

                if (isLanding)
                {
                    // Extra downward force makes the jumper lose height faster.
                    rb.AddForce(transform.up * -GravityForLanding);
                    // The rotation speed ramps toward -1 degree per physics step, changing by 2
                    // per second.
                    if (landingRotationSpeed > -1)
                    {
                        landingRotationSpeed -= Time.deltaTime * 2;
                        if (landingRotationSpeed < -1)
                        {
                            landingRotationSpeed = -1;
                        }
                    }
                    // Euler x reads 0 to 360, so pitch is adjusted only while it lies between -30
                    // and 0 degrees. Below -20 the speed eases back toward zero so the rotation
                    // comes to rest.
                    if (transform.localRotation.eulerAngles.x > 340)
                    {
                        transform.Rotate(Vector3.right, landingRotationSpeed, Space.World);
                    }
                    else if (transform.localRotation.eulerAngles.x > 330)
                    {
                        if(landingRotationSpeed < 0)
                        {
                            landingRotationSpeed += Time.deltaTime * 2;
                            if (landingRotationSpeed > 0)
                            {
                                landingRotationSpeed = 0;
                            }
                        }
                        transform.Rotate(Vector3.right, landingRotationSpeed, Space.World);
                    }
                }
                else
                {
                    // Publishes the current height for other code to read.
                    currentSkier.CurrentHeight = transform.position.y;
                    rb.AddForce(transform.forward * currentForwardForce);
                    // Forward force decays by 100 per second. The default 400 reaches zero after
                    // about 4 s, and it may dip below zero for one step before it is clamped.
                    if (currentForwardForce <= 0)
                    {
                        currentForwardForce = 0;
                    }
                    else
                    {
                        currentForwardForce -= Time.deltaTime * 100;
                    }

                    if (currentCountdown > 0)
                    {
                        currentCountdown -= Time.deltaTime;
                    }
                }
            }
            else
            {
                rb.AddForce(transform.up * -GravityForLanding);
            }

            // Reports the absolute lean, from 0 to 1, for the failure gauge.
            if (leanValue < 0)
                currentSkier.FailingValueForUI = leanValue * -1f;
            else
                currentSkier.FailingValueForUI = leanValue;

            // The wind's upward force is applied in every case, including while landing and after
            // a foul.
            rb.AddForce(transform.up * actualUpWind);
        }

        private void SetWindForFlight()
        {
            // Next(0, 40) gives 0 to 39, and integer division by 10 maps this to 0 to 3 gusts with
            // equal odds, so 27 gives 2 gusts.
            windCount = rnd.Next(0, 40);
            if (windCount > 0)
            {
                windCount = windCount / 10;
                windLengthandStrengths = new float[windCount, 2];
                for (int i = 0; i < windCount; i++)
                {
                    // Both values use the same tenfold integer scale, so a range of 2 to 5 yields
                    // 20 to 49.
                    windLengthandStrengths[i, 0] = rnd.Next(currentSkier.WindMinLength * 10, currentSkier.WindMaxLength * 10);
                    windLengthandStrengths[i, 1] = rnd.Next(currentSkier.WindMinStrength * 10, currentSkier.WindMaxStrength * 10);
                }
            }
            inBetweenWinds = false;
        }

        private void LandingPreperations()
        {
            // Acts only during flight, so a later floor or ramp contact does not restart the
            // landing.
            if (currentSkier.CurrentPhase == SkiJumpCharReset.Skier.Phases.InFlight)
            {
                if (!gotFoul)
                {
                    currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.Landing;
                    currentSkier.ChangedPhase = true;
                    // Without an earlier button press the landing is played as a bad landing.
                    if (!isLanding)
                    {
                        animator.SetTrigger("ButtonPressedForLanding");
                        animator.SetTrigger("BadLanding");
                    }
                    else
                    {
                        animator.SetTrigger("GoodLanding");
                    }
                    // Starts the two-second countdown after which LandingUpdate writes the final
                    // score.
                    currentCountdown = 2;
                }
                else
                {
                    currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.Landing;
                    currentSkier.ChangedPhase = true;
                    animator.SetTrigger("Fail");
                    animator.SetTrigger("BadLanding");
                    currentCountdown = 2;
                }

            }
        }

        public void OnTriggerEnter(Collider col)
        {
            // A floor hit ends the flight. Entering the landing area's trigger allows the landing
            // button to be used. The zones SkiJumpZone01 to SkiJumpZone03 mark where take-off may
            // happen.
            if (col.name == "Floor")
                LandingPreperations();
            else if ((col.gameObject.transform.parent.name == "SkiRamp01TriggerLand") && !currentSkier.EnableLanding)
                currentSkier.EnableLanding = true;
            else
            {
                for (int i = 1; i < 4; i++)
                {
                    if (col.name == "SkiJumpZone0" + i.ToString())
                    {
                        inJumpZone = true;
                    }
                }
            }
        }

        public void OnTriggerExit(Collider col)
        {
            for (int i = 1; i < 4; i++)
            {
                if (col.name == "SkiJumpZone0" + i.ToString())
                {
                    // Leaving a jump zone without releasing the button forces the flight to begin.
                    // It gets the Poor multiplier of 0.5 and a one-second countdown instead of
                    // three.
                    if (currentSkier.CurrentPhase == SkiJumpCharReset.Skier.Phases.Jump)
                    {
                        jumpDistance = transform.position.z * -1f;
                        inJumpZone = false;
                        currentSkier.CurrentPhase = SkiJumpCharReset.Skier.Phases.InFlight;
                        currentSkier.ChangedPhase = true;
                        animator.SetTrigger("Jump");
                        //Freeze for Pose!
                        rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX;
                        currentCountdown = 1;
                        currentSkier.currentResult.JumpMultiplicator = 0.5f;
                        currentSkier.CurrentStartComment = SkiJumpCharReset.Skier.StartComment.Poor;
                    }
                }
            }
        }

        /// <summary>
        /// Touching the ramp body during flight also counts as a landing.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            if (collision.collider.name == "SkiRamp01")
            {
                LandingPreperations();
            }
        }
    }
}
