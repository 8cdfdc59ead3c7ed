/*
 * Moves a physics-driven skier down a gated track and keeps the shared race state in
 * SkiingCharReset.Skier.CurrentSkier up to date. Update runs the countdown and start, handles the
 * gate results that OnTriggerEnter recorded, and drives the animator. FixedUpdate applies thrust,
 * braking, steering, extra gravity, and stumble or crash handling. The Anim methods repeat the
 * branches of their physics partners but only write animator values, using duckValue and leanValue
 * as the physics step left them. Collision callbacks match collider names to set ground, deep snow
 * and crash flags. ResetVariables restores the pre-start state.
 */
using Rewired;
using SportGamesCollection.RewiredConsts;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Skiing
{
	/// <summary>
	/// Input is read through the Rewired player on the current skier. The four ids below pick the
	/// actions for leaving the start box, steering, accelerating and braking.
	/// </summary>
	public class DownhillPlayerControls : MonoBehaviour
	{
        [Rewired.ActionIdProperty(typeof(Action))]
        public int StartFromBoxId;
        [Rewired.ActionIdProperty(typeof(Action))]
        public int SteerId;
        [Rewired.ActionIdProperty(typeof(Action))]
        public int AccelerateDId;
        [Rewired.ActionIdProperty(typeof(Action))]
        public int BrakeId;

        Animator animator;
        Rigidbody rb;
        SkiingCharReset.Skier currentSkier;
        GameObject currentGate;

        readonly Rewired.Player player;
        bool isOnGround = true;
        bool isStarted = false;
        bool gotReady = false;
        bool gotGO = false;
        bool isCollided = false;
        bool inDeepSnow = false;
        bool hasFinished = false;
        bool showFinishSequence = false;

        /// <summary>
        /// Seconds after a crash before the body is frozen by making it kinematic.
        /// </summary>
        float colisionTimer = 1f;
        /// <summary>
        /// Seconds that a gate-collision stumble keeps drag at 2 before the normal drag returns.
        /// </summary>
        float stumbleTimer = 0.5f;
        /// <summary>
        /// Crouch amount from -1 to 1. Positive is the tuck used above skate speed and negative is
        /// the braking stance. It feeds the animator's Vertical value and scales the steering turn.
        /// </summary>
        float duckValue = 0;
        /// <summary>
        /// Seconds left in the start countdown. The three, two, one and go flags are raised as it
        /// drops below 3, 2, 1 and 0.
        /// </summary>
        float countdown = 3f;
        /// <summary>
        /// After GO it measures how long the skier waits before releasing the start button. After a
        /// perfect start it is reused to time the boost.
        /// </summary>
        float startTimer = 0f;
        float normalDrag;
        /// <summary>
        /// Lean from -1 to 1, sent as the animator's Horizontal value. FinishSequence also uses its
        /// sign to choose which way to turn.
        /// </summary>
        float leanValue = 0f;
        bool stumble = false;
        /// <summary>
        /// Steering brake factor computed in SteerBehaviour and reused in the same call to shape
        /// the turn.
        /// </summary>
        float tmpRotationPercent;
        float tmpAngle;
        float speedInKmH;
        /// <summary>
        /// Seconds spent off the ground. At 1 or more, FixedUpdate and Update stop applying player
        /// controls.
        /// </summary>
        float airTime;
        /// <summary>
        /// OnTriggerEnter raises it and Update clears it, so gate outcomes are handled in Update
        /// rather than inside the physics callback.
        /// </summary>
        int triggerCount = 0;
        /// <summary>
        /// Up to this speed, holding accelerate adds skate thrust; above it the skier tucks and
        /// gets duckThrust instead.
        /// </summary>
        public float maxSkateSpeed;
        public float brakeStrength;
        public float steerThrust;
        public float skateThrust;
        public float duckThrust;
        public float normalForwardThrust;
        /// <summary>
        /// Extra downward force along the skier's local up axis, applied every physics step while
        /// airborne and not in deep snow.
        /// </summary>
        public float gravityForce = 500f;
        /// <summary>
        /// Percent weights for the steering brake in SteerBehaviour. The second one is used while
        /// accelerating above maxSkateSpeed.
        /// </summary>
        public float steerBrakeEffect = 50f;
        public float steerAccBrakeEffect = 25f;
        [Tooltip("Divides the speed for UI and skating.")]
        public float SpeedDivider = 1f;
        [Tooltip("Time till the lift animation starts.")]
        public float AirTimeForAnim = 0.5f;
        [Tooltip("Minimal speed needed to get a collision with the side fences.")]
        public float MinSpeedForCollision = 10f;
        [Tooltip("The time difference between the start comments in seconds.")]
        public float StartCommentTimeDiff = 0.5f;
        [Tooltip("The time the start boost is active in seconds.")]
        public float PerfectStartBoostDuration = 2f;
        [Tooltip("The thrust the player gets for a perfect start.")]
        public float PerfectSpeedBoost = 1000;
        /// <summary>
        /// Set by a perfect start. While it is true, FixedUpdate pushes forward with
        /// PerfectSpeedBoost and Update raises the Vertical blend.
        /// </summary>
        bool startBoost = false;
        bool gotThree = false;
        bool gotTwo = false;
        bool gotOne = false;


        /// <summary>
        /// The body stays kinematic until the skier leaves the start box. The drag read here is the
        /// value every drag reset goes back to.
        /// </summary>
        void Start()
        {
            gotGO = false;
            rb = GetComponent<Rigidbody>();
            animator = GetComponent<Animator>();

            animator.SetTrigger("SlalomDownhill");

            rb.isKinematic = true;
            normalDrag = rb.drag;
            currentSkier = SkiingCharReset.Skier.CurrentSkier;
        }

        /// <summary>
        /// Physics side of the run. Time.deltaTime here returns the fixed time step.
        /// </summary>
        void FixedUpdate()
        {
            if (hasFinished)
            {
                currentSkier.Finished = true;
            }

            // A crash marks the run as a foul and also ends it.
            if (isCollided)
            {
                currentSkier.Foul = true;
                currentSkier.Finished = true;
            }

            // gotReady stays set even if Ready is cleared later; only ResetVariables clears it.
            if (currentSkier.Ready)
            {
                gotReady = true;
            }

            // Converts m/s to km/h: 10 m/s gives 10 * 3600 / 1000 = 36 km/h, and with SpeedDivider
            // 2 the skier shows 18.
            speedInKmH = (rb.velocity.magnitude * 60 * 60 / 1000f);

            currentSkier.CurrentSpeed = speedInKmH / SpeedDivider;

            // A drag of -1 is taken as a request to go back to the drag read in Start.
            if (rb.drag == -1)
            {
                rb.drag = normalDrag;
            }

            //Skiing
            if (gotReady && !showFinishSequence && !isCollided && isStarted)
            {
                // The boost timer runs at twice the step time, so a PerfectStartBoostDuration of 2
                // gives about one second of extra forward force.
                if (startBoost)
                {
                    startTimer += Time.deltaTime * 2;
                    rb.AddForce(transform.forward * PerfectSpeedBoost);
                    if (startTimer > PerfectStartBoostDuration)
                    {
                        startBoost = false;
                    }
                }

                // Forward thrust applies unless brake is held alone; holding brake together with
                // accelerate still pushes forward.
                if (!currentSkier.Player.GetButton(BrakeId))
                {
                    rb.AddForce(transform.forward * normalForwardThrust);
                }
                else if (currentSkier.Player.GetButton(AccelerateDId))
                    rb.AddForce(transform.forward * normalForwardThrust);

                //In chase of a space bug
                if (rb.drag == 2f && !stumble)
                {
                    // Controls sets drag to 2 later in this same step while braking. This reset
                    // therefore makes braking drag last only while brake is held, and a gate
                    // stumble keeps its own drag.
                    rb.drag = normalDrag;
                }

                // MidAir runs first so that airTime is up to date when deciding whether controls
                // apply.
                MidAir();

                if (airTime < 1)
                    Controls();

                if (stumble)
                {
                    // Stumble drag lasts 0.5 s of physics time. Then the drag read in Start
                    // returns and the timer is set back to 0.5.
                    stumbleTimer -= Time.deltaTime;
                    if (stumbleTimer <= 0)
                    {
                        rb.drag = normalDrag;
                        stumbleTimer = 0.5f;
                        stumble = false;
                    }
                }
            }

            if (isCollided)
            {
                // Runs on every step after a crash. The Collide trigger is set again each time,
                // and after one second the body is frozen.
                colisionTimer -= Time.deltaTime;
                animator.SetBool("Skate", false);
                animator.SetTrigger("Collide");
                if (colisionTimer <= 0)
                {
                    rb.isKinematic = true;
                }
            }
        }

        /// <summary>
        /// Gate results recorded by trigger callbacks are handled first, once per frame, however
        /// many triggers fired.
        /// </summary>
        void Update()
        {
            if (triggerCount > 0)
            {
                triggerCount = 0;
                CheckForTriggerEvents();
            }

            // Unlike the FixedUpdate block, this one also runs before the start, because the
            // countdown lives here.
            if (gotReady && !showFinishSequence && !isCollided)
            {
                //Start Sequence
                if (!isStarted)
                {
                    StartSequence();
                }
                else
                {
                    //Animate Stumble to Go Transition
                    if (startBoost)
                    {
                        // Vertical blends up to 1 during the boost and back down to 0 after it, at
                        // one unit per second.
                        if (animator.GetFloat("Vertical") < 1)
                            animator.SetFloat("Vertical", animator.GetFloat("Vertical") + Time.deltaTime);
                    }
                    else if (animator.GetFloat("Vertical") > 0)
                    {
                        animator.SetFloat("Vertical", animator.GetFloat("Vertical") - Time.deltaTime);
                        if (animator.GetFloat("Vertical") < 0)
                            animator.SetFloat("Vertical", 0);
                    }

                    // If the animator is still in the start idle state after the skier has
                    // started, Go is triggered again.
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Anim_SkiStartIdle01"))
                    {
                        animator.SetTrigger("Go");
                    }

                    // Animation-only mirrors of MidAir and Controls, so the pose follows the
                    // physics values between fixed steps.
                    MidAirAnim();

                    if (airTime < 1)
                        ControlsAnim();
                }
            }

            if (showFinishSequence)
            {
                FinishSequence();
            }
        }

        /// <summary>
        /// Before GO it runs the countdown; after GO it rates the start by how long the skier waits
        /// to release the button. With StartCommentTimeDiff 0.5, a release within 0.5 s is Perfect,
        /// within 1 s Good, within 1.5 s Okay, and later Poor.
        /// </summary>
        void StartSequence()
        {
            if (gotGO)
            {
                currentSkier.OpenGate = true;
                // The start happens when the button is released, not when it is pressed.
                if (currentSkier.Player.GetButtonUp(StartFromBoxId))
                {
                    rb.isKinematic = false;
                    isStarted = true;
                    if (startTimer <= StartCommentTimeDiff)
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Perfect;
                        animator.SetBool("Perfect", true);
                        // Zeroed so that FixedUpdate can reuse startTimer to time the boost.
                        startTimer = 0;
                        startBoost = true;
                    }
                    else if (startTimer <= StartCommentTimeDiff * 2f)
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Good;
                    }
                    else if (startTimer <= StartCommentTimeDiff * 3f)
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Okay;
                    }
                    else
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Poor;
                    }
                    animator.SetTrigger("Go");
                }
                else
                {
                    startTimer += Time.deltaTime;
                }
            }
            else
            {
                countdown -= Time.deltaTime;
                //Get Countdown Values
                if (countdown < 0 && !gotGO)
                {
                    currentSkier.Go = true;
                    gotGO = true;
                }
                else if (countdown < 1 && !gotOne)
                {
                    currentSkier.One = true;
                    gotOne = true;
                }
                else if (countdown < 2 && !gotTwo)
                {
                    currentSkier.Two = true;
                    gotTwo = true;
                }
                else if (!gotThree)
                {
                    currentSkier.Three = true;
                    gotThree = true;
                }

                // Releasing the start button before GO only plays a stumble; the skier stays in
                // the box.
                if (currentSkier.Player.GetButtonUp(StartFromBoxId))
                {
                    animator.SetTrigger("Stumble");
                }
            }
        }

        /// <summary>
        /// Runs every frame after the finish gate. While the body still moves, the skier turns
        /// toward its lean side, with lean growing to 0.6, and drag rises until speed drops to 3
        /// km/h, when the body becomes kinematic. The lean then eases back to 0, and on reaching
        /// exactly 0 the run is marked finished and Finish fires.
        /// </summary>
        void FinishSequence()
        {
            if (!currentSkier.StopTimer)
            {
                currentSkier.StopTimer = true;
            }

            if (!hasFinished)
            {
                //Kinematic after finish to disable collision
                if (!rb.isKinematic)
                {
                    // The sign of leanValue picks the turn side: zero or positive lean turns one
                    // way, negative lean the other.
                    if (leanValue >= 0)
                    {
                        if (leanValue < 0.6f)
                        {
                            leanValue += Time.deltaTime;
                        }
                        else if (leanValue > 0.6f)
                        {
                            leanValue = 0.6f;
                        }

                        tmpAngle = Vector3.Angle(transform.forward, rb.velocity);

                        // The 1 degree per frame turn stops once the facing is 90 degrees or more
                        // away from the direction of travel.
                        if (tmpAngle < 90)
                        {
                            transform.Rotate(Vector3.up, 1f, Space.World);
                        }

                        if (speedInKmH > 3f)
                        {
                            // Drag grows with the lean: at leanValue 0.6 and a 0.02 s frame it
                            // rises by 0.024 per frame.
                            rb.drag += Time.deltaTime * leanValue * 2f;
                        }
                        else
                        {
                            rb.isKinematic = true;
                        }
                    }
                    else
                    {
                        if (leanValue > -0.6f)
                        {
                            leanValue -= Time.deltaTime;
                        }
                        else if (leanValue < -0.6f)
                        {
                            leanValue = -0.6f;
                        }

                        tmpAngle = Vector3.Angle(transform.forward, rb.velocity);

                        if (tmpAngle < 90)
                        {
                            transform.Rotate(Vector3.up, -1f, Space.World);
                        }

                        if (speedInKmH > 3f)
                        {
                            rb.drag += Time.deltaTime * -leanValue * 2f;
                        }
                        else
                        {
                            rb.isKinematic = true;
                        }
                    }

                    if (duckValue > 0)
                    {
                        duckValue -= Time.deltaTime;
                    }
                    else if (duckValue < 0)
                    {
                        duckValue = 0;
                    }

                    animator.SetFloat("Vertical", duckValue);
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    // A positive lean steps down toward 0; if it steps below 0, it is snapped to
                    // exactly 0 on the next frame so the check below can match it.
                    if (leanValue > 0)
                    {
                        leanValue -= Time.deltaTime;
                    }
                    else if (leanValue < 0)
                    {
                        leanValue = 0;
                    }

                    animator.SetFloat("Horizontal", leanValue);
                }

                if (leanValue == 0 && !hasFinished)
                {
                    hasFinished = true;
                    animator.SetTrigger("Finish");
                }
            }
        }

        /// <summary>
        /// Applies player input for one physics step: steering first, then accelerate, brake or
        /// coasting, in that priority. Accelerating tucks above maxSkateSpeed, with duckValue
        /// rising to 1 at 2 per second. Braking lowers duckValue to -1 and sets drag to 2. With
        /// neither button held, duckValue returns to 0 at 2 per second.
        /// </summary>
        void Controls()
        {
            SteerBehaviour();

            //Acceleration
            if (currentSkier.Player.GetButton(AccelerateDId))
            {
                if (rb.velocity.magnitude < maxSkateSpeed)
                {
                    animator.SetBool("Skate", true);
                    rb.AddForce(transform.forward * skateThrust);
                }
                else
                {
                    animator.SetBool("Skate", false);
                    if (duckValue < 1)
                    {
                        duckValue += Time.deltaTime * 2;
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        duckValue = 1;
                        animator.SetFloat("Vertical", 1);
                    }
                    rb.AddForce(transform.forward * duckThrust);
                }
            }
            //Brake
            else if (currentSkier.Player.GetButton(BrakeId))
            {
                animator.SetBool("Skate", false);

                if (duckValue > -1)
                {
                    duckValue -= Time.deltaTime * 2;
                    animator.SetFloat("Vertical", duckValue);
                }
                else
                {
                    duckValue = -1;
                    animator.SetFloat("Vertical", -1);
                }
                if (rb.drag != 2)
                {
                    rb.drag = 2;
                }
            }
            //Normal Skiing
            else
            {
                animator.SetBool("Skate", false);

                if (duckValue > 0)
                {
                    if (duckValue > 0)
                    {
                        duckValue -= Time.deltaTime * 2;
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        animator.SetFloat("Vertical", 0);
                    }

                    // The clamp keeps the decay from overshooting past 0.
                    if (duckValue < 0)
                        duckValue = 0;
                }
                else if (duckValue < 0)
                {
                    if (duckValue < 0)
                    {
                        duckValue += Time.deltaTime * 2;
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        animator.SetFloat("Vertical", 0);
                    }

                    if (duckValue > 0)
                        duckValue = 0;
                }
            }
        }

        /// <summary>
        /// Follows the same branch choice as Controls but only writes animator values; it changes
        /// no duckValue and applies no force.
        /// </summary>
        void ControlsAnim()
        {
            SteerBehaviourAnim();

            //Acceleration
            if (currentSkier.Player.GetButton(AccelerateDId))
            {
                if (rb.velocity.magnitude < maxSkateSpeed)
                {
                    animator.SetBool("Skate", true);
                }
                else
                {
                    animator.SetBool("Skate", false);

                    if (duckValue < 1)
                    {
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        animator.SetFloat("Vertical", 1);
                    }
                }
            }
            //Brake
            else if (currentSkier.Player.GetButton(BrakeId))
            {
                animator.SetBool("Skate", false);

                if (duckValue > -1)
                {
                    animator.SetFloat("Vertical", duckValue);
                }
                else
                {
                    animator.SetFloat("Vertical", -1);
                }
            }
            //Normal Skiing
            else
            {
                animator.SetBool("Skate", false);

                if (duckValue > 0)
                {
                    if (duckValue > 0)
                    {
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        animator.SetFloat("Vertical", 0);
                    }
                }
                else if (duckValue < 0)
                {
                    if (duckValue < 0)
                    {
                        animator.SetFloat("Vertical", duckValue);
                    }
                    else
                    {
                        animator.SetFloat("Vertical", 0);
                    }
                }
            }
        }

        /// <summary>
        /// First applies a force against the velocity that grows with the angle between facing and
        /// travel. With steerBrakeEffect 50 and a 30 degree angle, the factor is 50 / 100 * 30 /
        /// 100 = 0.15, so the force is -velocity * 0.15 * normalForwardThrust. It then turns the
        /// skier and updates the lean from the steer axis.
        /// </summary>
        void SteerBehaviour()
        {
            tmpAngle = Vector3.Angle(transform.forward, rb.velocity);

            // Accelerating above maxSkateSpeed in km/h switches the weight to steerAccBrakeEffect.
            if (currentSkier.Player.GetButton(AccelerateDId) && speedInKmH > maxSkateSpeed)
            {
                tmpRotationPercent = steerAccBrakeEffect / 100 * tmpAngle;
                tmpRotationPercent = tmpRotationPercent / 100;

                rb.AddForce(-rb.velocity * tmpRotationPercent * normalForwardThrust);
            }
            else
            {
                tmpRotationPercent = steerBrakeEffect / 100 * tmpAngle;
                tmpRotationPercent = tmpRotationPercent / 100;

                rb.AddForce(-rb.velocity * tmpRotationPercent * normalForwardThrust);
            }

            //Steering
            //Left
            if (currentSkier.Player.GetAxis(SteerId) < 0)
            {
                // Lean moves toward -1 at one unit per second and is clamped at -1.
                if (leanValue > -1)
                {
                    leanValue -= Time.deltaTime;
                    animator.SetFloat("Horizontal", leanValue);
                    if (leanValue < -1)
                        leanValue = -1;
                }
                else
                {
                    animator.SetFloat("Horizontal", -1);
                }

                // The turn rate depends on the mode. Accelerating above skate speed turns a fixed
                // 0.25 degrees per step, with thrust. Braking below 100 km/h turns (-1 +
                // duckValue) scaled by speed / 100, so a full brake stance at 50 km/h gives -1
                // degree. Otherwise the turn is -1 + duckValue plus a counter term, so duckValue 0
                // with factor 0.15 gives -0.7 degrees.
                if (currentSkier.Player.GetButton(AccelerateDId) && rb.velocity.magnitude > maxSkateSpeed)
                {
                    transform.Rotate(Vector3.up, -0.25f, Space.World);
                    rb.AddForce(transform.forward * steerThrust);
                }
                else if (currentSkier.Player.GetButton(BrakeId))
                {
                    if (speedInKmH < 100)
                    {
                        transform.Rotate(Vector3.up, (-1 + duckValue) * speedInKmH / 100, Space.World);
                    }
                    else
                        transform.Rotate(Vector3.up, -1 + duckValue, Space.World);
                }
                else
                {
                    transform.Rotate(Vector3.up, -1 + duckValue + ((1 + duckValue) * tmpRotationPercent * 2), Space.World);
                    rb.AddForce(transform.forward * steerThrust);
                }
            }
            //Right
            else if (currentSkier.Player.GetAxis(SteerId) > 0)
            {
                if (leanValue < 1)
                {
                    leanValue += Time.deltaTime;
                    animator.SetFloat("Horizontal", leanValue);
                    if (leanValue > 1)
                        leanValue = 1;
                }
                else
                {
                    animator.SetFloat("Horizontal", 1);
                }

                // Mirror of the left branch with the signs flipped.
                if (currentSkier.Player.GetButton(AccelerateDId) && rb.velocity.magnitude > maxSkateSpeed)
                {
                    transform.Rotate(Vector3.up, 0.25f, Space.World);
                    rb.AddForce(transform.forward * steerThrust);
                }
                else if (currentSkier.Player.GetButton(BrakeId))
                {
                    if (speedInKmH < 100)
                    {
                        transform.Rotate(Vector3.up, (1 - duckValue) * speedInKmH / 100, Space.World);
                    }
                    else
                        transform.Rotate(Vector3.up, 1 - duckValue, Space.World);
                }
                else
                {
                    transform.Rotate(Vector3.up, 1 - duckValue - ((1 + duckValue) * tmpRotationPercent * 2), Space.World);
                    rb.AddForce(transform.forward * steerThrust);
                }
            }
            else if (leanValue > 0)
            {
                // With no steer input, lean returns to 0 at two units per second and is clamped so
                // it does not cross zero.
                leanValue -= Time.deltaTime * 2;

                if (leanValue < 0)
                    leanValue = 0;

                animator.SetFloat("Horizontal", leanValue);
            }
            else if (leanValue < 0)
            {
                leanValue += Time.deltaTime * 2;

                if (leanValue > 0)
                    leanValue = 0;

                animator.SetFloat("Horizontal", leanValue);
            }
        }

        /// <summary>
        /// Sends leanValue to the animator as SteerBehaviour left it, with no force or rotation.
        /// </summary>
        void SteerBehaviourAnim()
        {
            if (currentSkier.Player.GetAxis(SteerId) < 0)
            {
                if (leanValue > -1)
                {
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", -1);
                }
            }
            else if (currentSkier.Player.GetAxis(SteerId) > 0)
            {
                if (leanValue < 1)
                {
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", 1);
                }
            }
            else if (leanValue > 0)
            {
                animator.SetFloat("Horizontal", leanValue);
            }
            else if (leanValue < 0)
            {
                animator.SetFloat("Horizontal", leanValue);
            }
        }

        /// <summary>
        /// In deep snow off the ground, no extra gravity is added and airTime is neither counted
        /// nor reset.
        /// </summary>
        void MidAir()
        {
            if (!isOnGround && !inDeepSnow)
            {
                rb.AddForce(transform.up * -gravityForce);
                rb.constraints = RigidbodyConstraints.FreezeRotationZ;
                rb.constraints = RigidbodyConstraints.FreezeRotationX;
                airTime += Time.deltaTime;
            }
            if (isOnGround)
            {
                rb.constraints = RigidbodyConstraints.None;
                rb.constraints = RigidbodyConstraints.FreezeRotationY;
                airTime = 0;
            }

            // While airborne, the tuck relaxes toward 0 at one unit per second.
            if (airTime > 0 && duckValue > 0)
            {
                duckValue -= Time.deltaTime;
                if (duckValue < 0)
                {
                    duckValue = 0;
                }
            }
        }

        /// <summary>
        /// The Lift pose starts only after AirTimeForAnim seconds in the air, so short hops keep
        /// the skiing pose.
        /// </summary>
        void MidAirAnim()
        {
            if (!isOnGround && !inDeepSnow && airTime > AirTimeForAnim)
            {
                animator.SetBool("Lift", true);
            }
            if (isOnGround)
            {
                animator.SetBool("Lift", false);
            }

            if (airTime > 0 && duckValue > 0)
            {
                animator.SetFloat("Vertical", duckValue);
            }
        }

        /// <summary>
        /// Returns to the pre-start state: countdown at 3, flags and timers cleared, rotation
        /// reset, and a kinematic body with normal drag. It uses the rigidbody cached in Start, so
        /// Start must have run first.
        /// </summary>
        public void ResetVariables()
        {
            isStarted = false;
            gotReady = false;
            gotGO = false;
            countdown = 3f;
            gotThree = false;
            gotTwo = false;
            gotOne = false;
            isOnGround = true;
            isCollided = false;
            colisionTimer = 1f;
            duckValue = 0;
            hasFinished = false;
            startTimer = 0;
            transform.localRotation = Quaternion.identity;
            leanValue = 0;
            stumble = false;
            stumbleTimer = 0.5f;
            inDeepSnow = false;
            rb.drag = normalDrag;
            rb.isKinematic = true;
            showFinishSequence = false;
            startBoost = false;
        }

        /// <summary>
        /// Plays the gate animation for the latest outcome, checked in this order: passed with a
        /// hit, hit with a miss, hit only, passed only, missed. Every branch removes the gate from
        /// NotPassedGates, so OnTriggerEnter ignores that gate's other colliders afterwards. The
        /// right-hit animation plays only when GateHitRight is set.
        /// </summary>
        void CheckForTriggerEvents()
        {
            if (currentSkier.GatePassed && currentSkier.GateHit && !currentSkier.GateMissed || currentSkier.GateHitAndPassed && !currentSkier.GateMissed)
            {
                if (currentSkier.GateHitRight)
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GatePassedHitRight");
                }
                else
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GatePassedHitLeft");
                }

                RemoveGateNameFromList();
            }
            else if (currentSkier.GateHit && currentSkier.GateMissed)
            {
                if (currentSkier.GateHitRight)
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GateHitRight");
                }
                else
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GateHitLeft");
                }

                RemoveGateNameFromList();
            }
            else if (currentSkier.GateHit)
            {
                if (currentSkier.GateHitRight)
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GateHitRight");
                }
                else
                {
                    currentGate.GetComponentInParent<Animator>().SetTrigger("GateHitLeft");
                }

                RemoveGateNameFromList();
            }
            else if (currentSkier.GatePassed)
            {
                currentGate.GetComponentInParent<Animator>().SetTrigger("GatePassed");

                RemoveGateNameFromList();
            }
            else if (currentSkier.GateMissed)
            {
                RemoveGateNameFromList();
            }
        }

        /// <summary>
        /// Matches the name of currentGate's parent. Stopping right after Remove avoids enumerating
        /// a collection that has just been changed.
        /// </summary>
        void RemoveGateNameFromList()
        {
            foreach (var item in SkiingCharReset.Skier.CurrentSkier.NotPassedGates)
            {
                if (currentGate.gameObject.transform.parent.name == item)
                {
                    SkiingCharReset.Skier.CurrentSkier.NotPassedGates.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Unity also sends trigger callbacks to disabled components, so the enabled check keeps an
        /// inactive controller from reacting. Only colliders whose parent name is still in
        /// NotPassedGates count, so the finish gate must be listed there too.
        /// </summary>
        public void OnTriggerEnter(Collider col)
        {
            bool isTrigger = false;
            if (GetComponent<DownhillPlayerControls>().enabled)
            {
                foreach (var gate in SkiingCharReset.Skier.CurrentSkier.NotPassedGates)
                {
                    if (col.gameObject.transform.parent.name == gate)
                    {
                        isTrigger = true;
                        break;
                    }
                }
                if (isTrigger)
                {
                    switch (col.name)
                    {
                        // A pass counts only if the gate was not already missed.
                        case "GateTrigger":
                            triggerCount++;
                            if (!currentSkier.GateMissed)
                            {
                                currentGate = col.gameObject;
                                currentSkier.GatePassed = true;
                                currentSkier.PassedGates++;
                            }
                            break;
                        case "GateCollisionLeft":
                            triggerCount++;
                            animator.SetTrigger("Stumble");
                            currentGate = col.gameObject;
                            currentSkier.GateHit = true;
                            currentSkier.GateHitLeft = true;
                            // FixedUpdate keeps this drag of 2 until stumbleTimer runs out.
                            rb.drag = 2f;
                            stumble = true;
                            break;
                        case "GateCollisionRight":
                            triggerCount++;
                            animator.SetTrigger("Stumble");
                            currentGate = col.gameObject;
                            currentSkier.GateHit = true;
                            currentSkier.GateHitRight = true;
                            rb.drag = 2f;
                            stumble = true;
                            break;
                        case "GateMissTrigger":
                            triggerCount++;
                            // A miss counts only if the gate was not passed first, and it still
                            // increments PassedGates.
                            if (!currentSkier.GatePassed)
                            {
                                currentSkier.PassedGates++;
                                currentSkier.GateMissed = true;
                                currentGate = col.gameObject;
                            }
                            break;
                        case "FinishGateTrigger":
                            triggerCount++;
                            // Ends input handling in Update and FixedUpdate and starts
                            // FinishSequence on the next Update.
                            showFinishSequence = true;
                            currentSkier.StopTimer = true;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Track pieces are matched by name with suffixes 01 to 05. Terrain is a crash, the track
        /// surface means ground contact, and its Sides part means deep snow with drag 1.5. A side
        /// fence crashes the skier only above MinSpeedForCollision, compared with the undivided
        /// km/h speed.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            if (GetComponent<DownhillPlayerControls>().enabled)
            {
                for (int i = 1; i < 6; i++)
                {
                    if (collision.collider.name == "TerrainDownhillTrack0" + i.ToString())
                    {
                        isCollided = true;
                    }
                    if (collision.collider.name == "DownhillTrack0" + i.ToString())
                    {
                        isOnGround = true;
                    }
                    if (collision.collider.name == "DownhillTrack0" + i.ToString() + "Sides")
                    {
                        animator.SetBool("OutsideOfTrack", true);
                            inDeepSnow = true;
                            rb.drag = 1.5f;
                        }
                        if (collision.collider.name == "SideFence0" + i.ToString() + "R" 
                            || collision.collider.name == "SideFence0" + i.ToString() + "L")
                        {
                            if (speedInKmH > MinSpeedForCollision)
                            {
                                isCollided = true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Leaving the Sides restores normal drag. Leaving the track surface marks the skier as
            /// airborne, which MidAir turns into extra gravity and air time.
            /// </summary>
            public void OnCollisionExit(Collision collision)
            {
                if (GetComponent<DownhillPlayerControls>().enabled)
                {
                    for (int i = 1; i < 6; i++)
                    {
                        if (collision.collider.name == "DownhillTrack0" + i.ToString() + "Sides")
                        {
                            animator.SetBool("OutsideOfTrack", false);
                            inDeepSnow = false;
                            rb.drag = normalDrag;
                        }
                        if (collision.collider.name == "DownhillTrack0" + i.ToString())
                        {
                            isOnGround = false;
                        }
                    }
                }
            }
        }
    }
