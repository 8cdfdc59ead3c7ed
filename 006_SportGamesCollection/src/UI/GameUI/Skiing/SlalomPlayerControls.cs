/*
 * Drives one slalom skier through a run: a countdown and reaction-timed start, physics-driven
 * descent with steering and skating, gate scoring, and a braking finish. Update is the hub. Each
 * frame it polls the shared skier record, runs the start sequence until the start button is
 * released, then applies thrust, air handling and controls, and finally the collision and finish
 * handling. Unity's physics callbacks only set flags such as triggerCount, isOnGround, inDeepSnow,
 * isCollided and showFinishSequence, which Update acts on in a later frame. Results such as speed,
 * start comment, foul and finish are written back to currentSkier, and ResetVariables must be
 * called before the component is reused for another run.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using SportGamesCollection;


namespace SportGamesCollection.UI.GameUI.Skiing
{
    /// <summary>
    /// Start needs a Rigidbody and an Animator on the same GameObject, and every other method
    /// relies on the references it caches.
    /// </summary>
    public class SlalomPlayerControls : MonoBehaviour
    {
        #region private
        /// <summary>
        /// OnCollisionEnter sets this when the skier touches a track piece and OnCollisionExit
        /// clears it; MidAir reads it to choose between airborne and grounded handling.
        /// </summary>
        bool isOnGround = true;
        Animator animator;
        Rigidbody rb;
        /// <summary>
        /// Counts down from 1 second once isCollided is set; at zero the rigidbody turns kinematic,
        /// which freezes the skier.
        /// </summary>
        float colisionTimer = 1.0f;
        /// <summary>
        /// Length in seconds of the extra drag after hitting a gate pole; Update restores it to 0.5
        /// when the penalty ends.
        /// </summary>
        float stumbleTimer = 0.5f;
        /// <summary>
        /// Start overwrites this with the rigidbody's configured drag, and every temporary drag
        /// change (deep snow, stumble, finish braking) returns to it.
        /// </summary>
        float normalDrag = 0.5f;
        /// <summary>
        /// Seconds left in the start countdown; StartSequence announces three, two, one and go as
        /// it falls below 3, 2, 1 and 0.
        /// </summary>
        float countdown = 3.0f;
        

        /// <summary>
        /// Captured once in Start; all input is read through its Player, and all race state is
        /// exchanged through it.
        /// </summary>
        private SkiingCharReset.Skier currentSkier;
        private UnityEngine.GameObject currentGate;
        private readonly Player player = null;
        /// <summary>
        /// gotReady latches once currentSkier.Ready is seen, and only ResetVariables clears it
        /// again.
        /// </summary>
        private bool isStarted, gotReady, gotGO, isCollided, inDeepSnow, hasFinished, showFinishSequence;
        /// <summary>
        /// startTimer first measures the time from "go" until the start button is released, then is
        /// zeroed and reused to time the perfect-start boost. leanValue is the signed lean sent to
        /// the animator's "Horizontal" float, and the leanLeft branches of the steering methods
        /// drive it negative.
        /// </summary>
        private float startTimer, leanValue;
        private bool stumble;
        private float tmpRotationPercent, tmpAngle;
        /// <summary>
        /// Rigidbody speed converted from metres per second, refreshed at the top of every Update.
        /// </summary>
        private float speedInKmH;
        /// <summary>
        /// Seconds spent airborne; at one second or more Update stops calling Controls, so the
        /// skier cannot steer or skate in long jumps.
        /// </summary>
        private float airTime;
        /// <summary>
        /// Degrees per frame passed to Transform.Rotate; the steering methods ramp it toward their
        /// limits at 4 per second.
        /// </summary>
        private float currentRotationSpeed;
        /// <summary>
        /// Incremented by OnTriggerEnter for each gate or finish trigger entered since the last
        /// Update; any non-zero value makes Update run one CheckForTriggerEvents pass.
        /// </summary>
        private int triggerCount;
        private bool startBoost;
        /// <summary>
        /// Each flag makes sure its countdown announcement is raised only once per run.
        /// </summary>
        private bool gotThree, gotTwo, gotOne;
        /// <summary>
        /// Recomputed every frame by SteerBehaviourSwitch; it becomes true only while
        /// SteerBehaviour3 is used.
        /// </summary>
        private bool playCarvingSound;
        #endregion
        #region public

        /// <summary>
        /// Only one of these plays at a time; PlayCarvingSound picks one at random and
        /// UpdateCarvingSound fades all of them in or out.
        /// </summary>
        public AudioSource[] CarveAudioSources;

        /// <summary>
        /// Rewired action ids; the inspector lists the action constants for selection.
        /// </summary>
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int StartId;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int SteerId;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int CarveLeftId;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int CarveRightId;

        [Tooltip("The time difference between the start comments in seconds.")]
        public float StartCommentTimeDiff = 0.5f;
        [Tooltip("The time the start boost is active in seconds.")]
        public float PerfectStartBoostDuration = 2.0f;
        [Tooltip("The maximal speed (in KmH) until the player can't use skate anymore.")]
        public float MaxSkateSpeed = 10.0f;
        [Tooltip("The thrust the player gets to the left/right if he steers.")]
        public float SteerThrust = 300.0f;
        [Tooltip("The thrust the player gets while skating.")]
        public float SkateThrust = 300.0f;
        [Tooltip("The thrust the player gets for a perfect start.")]
        public float PerfectSpeedBoost = 1000.0f;
        [Tooltip("The normal thrust, which is always active.")]
        public float NormalForwardThrust = 1500.0f;
        [Tooltip("The Force to the ground to tweak the air behaviour.")]
        public float GravityForce = 500.0f;
        [Tooltip("The brake effect the player gets while steering.")]
        public float SteerBrakeEffect = 25.0f;
        [Tooltip("Minimal speed needed to get a collision with the side fences.")]
        public float MinSpeedForCollision = 10.0f;
        /// <summary>
        /// Only the speed written to currentSkier.CurrentSpeed is divided; the skate and fence
        /// checks compare the undivided speedInKmH.
        /// </summary>
        [Tooltip("Divides the speed for UI and skating.")]
        public float SpeedDivider = 1.0f;

        [Tooltip("Time till the lift animation starts.")]
        public float AirTimeForAnim = 0.5f;

        /// <summary>
        /// Behaviour 1 is chosen when a carve button is held while the steer axis is neutral or
        /// points the other way.
        /// </summary>
        [Tooltip("The maximal value for the lean animation during steer behaviour 1 (Shoulder Buttons only)")]
        public float LeanValMax1 = 0.2f;
        [Tooltip("The maximal rotation speed during steer behaviour 1 (Shoulder Buttons only)")]
        public float RotationSpeedSteer1 = 0.25f;

        /// <summary>
        /// Behaviour 2 is chosen when only the steer axis is used.
        /// </summary>
        [Tooltip("The maximal value for the lean animation during steer behaviour 2 (Control Axis only)")]
        public float LeanValMax2 = 0.4f;
        [Tooltip("The maximal rotation speed during steer behaviour 2 (Control Axis only)")]
        public float RotationSpeedSteer2 = 0.5f;

        /// <summary>
        /// Behaviour 3 is chosen when a carve button and the steer axis point the same way; only
        /// this behaviour plays the carving sound.
        /// </summary>
        [Tooltip("The maximal value for the lean animation during steer behaviour 3 (Shoulder Buttons + Control Axis)")]
        public float LeanValMax3 = 1.0f;
        [Tooltip("The maximal rotaion speed during steer behaviour 3 (Shoulder Buttons + Control Axis)")]
        public float RotationSpeedSteer3 = 1.0f;
        #endregion

        // Start is called before the first frame update
        void Start()
        {
            gotGO = false;
            rb = GetComponent<Rigidbody>();
            animator = GetComponent<Animator>();
            animator.SetTrigger("SlalomDownhill");
            // The skier stays kinematic, unmoved by physics, until StartSequence sees the start
            // button released after "go".
            rb.isKinematic = true;
            // This read must happen after GetComponent above, because drag resets elsewhere depend
            // on it.
            normalDrag = rb.drag;
            currentSkier = SkiingCharReset.Skier.CurrentSkier;
        }

        // Update is called once per frame
        void Update()
        {
            // Runs before every other check, so sounds keep fading even before the start and after
            // a crash.
            UpdateCarvingSound();
            
            // These flags are copied to the shared record every frame; a collision counts as both
            // a foul and a finish.
            if (hasFinished)
            {
                currentSkier.Finished = true;
            }

            if (isCollided)
            {
                currentSkier.Foul = true;
                currentSkier.Finished = true;
            }

            if (currentSkier.Ready)
            {
                gotReady = true;
            }

            // Multiplying by 3600/1000 equals multiplying by 3.6, so a velocity of 5 m/s gives 18
            // km/h.
            speedInKmH = rb.velocity.magnitude * 60.0f * 60.0f / 1000.0f;
            currentSkier.CurrentSpeed = (speedInKmH / SpeedDivider);
            
            // A drag of -1 is treated as a signal to restore the normal drag.
            if (rb.drag == -1.0f)
            {
                rb.drag = normalDrag;
            }

            // The counter is cleared before handling, so several triggers entered in the same
            // frame are evaluated together once, using the latest currentGate and the combined
            // flags.
            if (triggerCount > 0)
            {
                triggerCount = 0;
                CheckForTriggerEvents();                
            }

            // Driving logic runs only after the record reports ready, and stops for good once the
            // finish trigger or a collision occurs.
            if (gotReady && !showFinishSequence && !isCollided)
            {
                if (!isStarted)
                {
                    StartSequence();                   
                }
                else
                {
                    if (startBoost)
                    {
                        // During the boost, startTimer counts the boost time, a constant extra
                        // forward force is added, and the animator's "Vertical" rises at 1 per
                        // second until it reaches about 0.5.
                        startTimer += Time.deltaTime;
                        rb.AddForce(this.transform.forward * PerfectSpeedBoost);
                                               
                        if (animator.GetFloat("Vertical") < 0.5f) animator.SetFloat("Vertical", animator.GetFloat("Vertical") + Time.deltaTime);

                        // The boost ends after PerfectStartBoostDuration seconds; after that, the
                        // branch below lowers "Vertical" back to 0 at the same rate.
                        if (startTimer > PerfectStartBoostDuration)
                        {
                            startBoost = false;                            
                        }                        
                    }
                    else if (animator.GetFloat("Vertical") > 0)
                    {
                        animator.SetFloat("Vertical", animator.GetFloat("Vertical") - Time.deltaTime);
                        if (animator.GetFloat("Vertical") < 0)
                        {
                            animator.SetFloat("Vertical", 0);
                        }
                    }


                    // A base forward force is always applied, but carving lowers it by
                    // SteerThrust; with the defaults that is 1500 - 300 = 1200.
                    if (currentSkier.Player.GetButton(CarveLeftId) || currentSkier.Player.GetButton(CarveRightId))
                    {                                                
                        rb.AddForce(this.transform.forward * (NormalForwardThrust - SteerThrust));
                    }
                    else
                    {                        
                        rb.AddForce(this.transform.forward * NormalForwardThrust);
                    }

                    // If the animator is still in the start idle state after the run has begun,
                    // "Go" is fired again so the skier leaves it.
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Anim_SkiStartIdle01"))
                    {
                        animator.SetTrigger("Go");
                    }

                    // A drag of exactly 2 is the stumble penalty set by OnTriggerEnter; it is
                    // restored as soon as no stumble is active.
                    if (rb.drag == 2.0f && stumble == false)
                    {
                        rb.drag = normalDrag;
                    }

                    // MidAir runs before the airTime check so the check sees this frame's ground
                    // state.
                    MidAir();

                    if (airTime < 1.0f)
                    {
                        Controls();
                    }

                    // An X Euler angle in the range (180, 356] is treated as facing the wrong way
                    // and ends the run as a collision; for example, 350 triggers it, while 358 or
                    // 10 do not.
                    if (this.transform.localRotation.eulerAngles.x <= 356)
                    {
                        if (this.transform.localRotation.eulerAngles.x > 180)
                        {
                            Debug.Log("WRONG DIRECTION!!!!!!!!!!!!!!");
                            Debug.Log("Rotation X: " + this.transform.localRotation.eulerAngles.x);
                            isCollided = true;
                        }
                    }

                    // These are the same conditions under which Controls gives real skate thrust,
                    // so the accelerate prompt appears only when skating helps.
                    if (speedInKmH < MaxSkateSpeed || inDeepSnow)
                    {
                        currentSkier.ShowAccButton = true;
                    }
                    else
                    {
                        currentSkier.ShowAccButton = false;
                    }
                }
            }


            // The stumble penalty counts down even outside the driving block; after 0.5 seconds
            // the normal drag returns and the timer is rearmed.
            if (stumble == true)
            {
                stumbleTimer -= Time.deltaTime;
                if (stumbleTimer <= 0.0f)
                {
                    rb.drag = normalDrag;
                    stumbleTimer = 0.5f;
                    stumble = false;
                }
            }

            // After a collision, skating is switched off and "Collide" is fired every frame; after
            // colisionTimer runs out the body turns kinematic and stops.
            if (isCollided)
            {
                colisionTimer -= Time.deltaTime;
                animator.SetBool("Skate", false);
                animator.SetTrigger("Collide");
                if (colisionTimer <= 0.0f)
                {
                    rb.isKinematic = true;
                }
            }

            // Runs every frame after the finish trigger until FinishSequence sets hasFinished.
            if (showFinishSequence)
            {
                FinishSequence();
            }


        }

        void StartSequence()
        {
            // Before "go", this branch runs the countdown; after "go", it measures how long the
            // player takes to release the start button.
            if (gotGO)
            {
                currentSkier.OpenGate = true;
                // Releasing the button starts the run. With the default 0.5-second step, a release
                // within 0.5 s of "go" is Perfect, within 1.0 s is Good, within 1.5 s is Okay, and
                // anything later is Poor; for example, 0.8 s gives Good.
                if (currentSkier.Player.GetButtonUp(StartId))
                {
                    rb.isKinematic = false;
                    isStarted = true;

                    if (startTimer <= StartCommentTimeDiff)
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Perfect;
                        animator.SetBool("Perfect", true);
                        // Only a perfect start zeroes the timer and enables the boost, because
                        // startTimer is reused to time the boost in Update.
                        startTimer = 0.0f;
                        startBoost = true;
                    }
                    else if (startTimer <= StartCommentTimeDiff * 2)
                    {
                        currentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.Good;
                    }
                    else if (startTimer <= StartCommentTimeDiff * 3)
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
                // The chain raises at most one announcement per frame: Three on the first frame,
                // Two below 2, One below 1, and Go below 0.
                countdown -= Time.deltaTime;

                if (countdown < 0.0f && !gotGO)
                {
                    currentSkier.Go = true;
                    gotGO = true;
                }
                else if (countdown < 1.0f && !gotOne)
                {
                    currentSkier.One = true;
                    gotOne = true;
                }
                else if (countdown < 2.0f && !gotTwo)
                {
                    currentSkier.Two = true;
                    gotTwo = true;
                }
                else if (!gotThree)
                {
                    currentSkier.Three = true;
                    gotThree = true;
                }

                // Releasing the button before "go" only plays the stumble animation; it does not
                // start the run.
                if (currentSkier.Player.GetButtonUp(StartId))
                {
                    animator.SetTrigger("Stumble");
                }
            }
        }

        void FinishSequence()
        {
            if (!currentSkier.StopTimer)
            {
                currentSkier.StopTimer = true;
            }

            // While the body still moves, the skier turns sideways and brakes; once it is
            // kinematic, the lean blends back to zero, and the run counts as finished only when
            // the lean is exactly 0.
            if (hasFinished == false)
            {
                if (rb.isKinematic == false)
                {
                    // If left lean value is positive, we lean left, else lean right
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

                        // Rotate the player forward again
                        // If the direction of the velocity is not the same as the forward direction of the player we rotate the player until it is
                        tmpAngle = Vector3.Angle(this.transform.forward, rb.velocity);
                        if (tmpAngle < 90)
                        {
                            // The turn is one degree per frame around world up, and it continues
                            // while facing and velocity are less than 90 degrees apart.
                            this.transform.Rotate(Vector3.up, 1.0f, Space.World);
                        }

                        // We decrease the velocity if the speed of the player is more than 3km/h, so the player does not leave the slidingpiste and start the jump animation.
                        // If the speed is less than 3km/h we set isKinematic to true so the physics simulation stops.
                        if (speedInKmH > 3)
                        {
                            // At full lean 0.6 and 60 frames per second, drag rises by about
                            // 0.0167 × 0.6 × 2 ≈ 0.02 per frame, or about 1.2 per second.
                            rb.drag += Time.deltaTime * leanValue * 2;
                        }
                        else
                        {
                            rb.isKinematic = true;
                        }
                    }
                    else
                    {
                        // This mirrors the branch above for a negative lean, with the clamp at
                        // -0.6 and the turn in the opposite direction.
                        if (leanValue > -0.6f)
                        {
                            leanValue -= Time.deltaTime;
                        }
                        else if (leanValue < -0.6f)
                        {
                            leanValue = -0.6f;
                        }

                        // Rotate the player forward again
                        // If the direction of the velocity is not the same as the forward direction of the player we rotate the player until it is
                        tmpAngle = Vector3.Angle(this.transform.forward, rb.velocity);
                        if (tmpAngle < 90)
                        {
                            this.transform.Rotate(Vector3.up, -1.0f, Space.World);
                        }

                        // We decrease the velocity if the speed of the player is more than 3km/h, so the player does not leave the slidingpiste and start the jump animation.
                        // If the speed is less than 3km/h we set isKinematic to true so the physics simulation stops.
                        if (speedInKmH > 3)
                        {
                            // The lean is negative here, so it is negated to keep the drag
                            // increase positive.
                            rb.drag += Time.deltaTime * -leanValue * 2;
                        }
                        else
                        {
                            rb.isKinematic = true;
                        }
                    }

                    animator.SetFloat("Horizontal", leanValue);                    
                }
                else
                {
                    // If left lean value is positive, we blend to neutral
                    if (leanValue > 0)
                    {
                        leanValue -= Time.deltaTime;

                        // We blend the lean values until the skier is in neutral position
                        if (leanValue < 0)
                        {
                            leanValue = 0;
                        }
                    }
                    else if (leanValue < 0)
                    {
                        leanValue += Time.deltaTime;

                        // We blend the lean values until skier is in neutral position
                        if (leanValue > 0)
                        {
                            leanValue = 0;
                        }
                    }

                    animator.SetFloat("Horizontal", leanValue);
                }

                // This check is reached on every call, but in practice it fires only after the
                // blend-back branch clamps the lean to zero.
                if (leanValue == 0)
                {
                    hasFinished = true;
                    animator.SetTrigger("Finish");
                }
            }
        }

        void Controls()
        {
            // Steering runs first, every frame, whether or not the skier is skating.
            SteerBehaviourSwitch();

            // Skating needs the start button held with neither carve button. On the track it gives
            // full SkateThrust only below MaxSkateSpeed; in deep snow it gives half thrust at any
            // speed.
            if (currentSkier.Player.GetButton(StartId) && !currentSkier.Player.GetButton(CarveLeftId) && !currentSkier.Player.GetButton(CarveRightId))
            {

                if (speedInKmH < MaxSkateSpeed && inDeepSnow == false)
                {

                    animator.SetBool("Skate", true);
                    rb.AddForce(this.transform.forward * SkateThrust);
                }
                else if (inDeepSnow == true)
                {
                    animator.SetBool("Skate", true);
                    rb.AddForce(this.transform.forward * SkateThrust * 0.5f);
                }
                else
                {
                    animator.SetBool("Skate", false);
                }

            }
            else
            {
                animator.SetBool("Skate", false);
            }
        }

        /// <summary>
        /// Returns true if any carving source is playing; for an empty array, it returns false.
        /// </summary>
        bool IsPlayingCarvingSound()
        {
            bool result = false;

            for (int i = 0; i < CarveAudioSources.Length; ++i)
            {
                if (CarveAudioSources[i].isPlaying)
                {
                    result = true;
                    break;
                }
            }
            return result;
            
        }

        /// <summary>
        /// Starts a new sound only when none is playing. Range with int bounds excludes the upper
        /// bound, so the index lies between 0 and Length - 1, and the array is expected to hold at
        /// least one source. Setting the volume to zero lets UpdateCarvingSound fade it in.
        /// </summary>
        void PlayCarvingSound()
        {
            if (!IsPlayingCarvingSound())
            {
                int randomSound = UnityEngine.Random.Range(0, CarveAudioSources.Length);

                CarveAudioSources[randomSound].Play();
                CarveAudioSources[randomSound].volume = 0.0f;
            }
            
        }

        /// <summary>
        /// Volumes rise or fall by 1 per second. Unity clamps AudioSource.volume to 0..1, so fading
        /// down reaches exactly 0, and the source is then stopped.
        /// </summary>
        void UpdateCarvingSound()
        {
            if (playCarvingSound && !hasFinished && !isCollided)
            {
                PlayCarvingSound();
                for (int i = 0; i < CarveAudioSources.Length; ++i)
                {
                    CarveAudioSources[i].volume += Time.deltaTime;
                }

            }
            else
            {
                for (int i = 0; i < CarveAudioSources.Length; ++i)
                {
                    CarveAudioSources[i].volume -= Time.deltaTime;
                    if (CarveAudioSources[i].volume == 0.0f && CarveAudioSources[i].isPlaying)
                    {                        
                            CarveAudioSources[i].Stop();                        
                    }
                }
            }
        }

        /// <summary>
        /// Picks one of the three steering behaviours from the carve buttons and the steer axis,
        /// after first applying a brake that grows with how far the skier faces away from its
        /// motion.
        /// </summary>
        void SteerBehaviourSwitch()
        {
            playCarvingSound = false;

            // The brake force is the velocity times SteerBrakeEffect/100 × angle/100 ×
            // NormalForwardThrust, in the opposite direction. With the defaults and a 20-degree
            // angle, 0.25 × 20 / 100 = 0.05, so at 10 m/s the opposing force is 0.05 × 1500 × 10 =
            // 750.
            tmpAngle = Vector3.Angle(this.transform.forward, rb.velocity);
            tmpRotationPercent = SteerBrakeEffect / 100.0f * tmpAngle;
            tmpRotationPercent /= 100.0f;
            rb.AddForce(rb.velocity * tmpRotationPercent * NormalForwardThrust * -1.0f);

            // Carve buttons take priority over the axis; if both carve buttons are held, only the
            // left one is considered.
            if (currentSkier.Player.GetButton(CarveLeftId))
            {
                if (currentSkier.Player.GetAxis(SteerId) >= 0)
                {
                    SteerBehaviour1(true);
                }
                else if (currentSkier.Player.GetAxis(SteerId) < 0)
                {
                    SteerBehaviour3(true);
                    playCarvingSound = true;
                }
            }
            else if (currentSkier.Player.GetButton(CarveRightId))
            {
                if (currentSkier.Player.GetAxis(SteerId) <= 0)
                {
                    SteerBehaviour1(false);
                }
                else if (currentSkier.Player.GetAxis(SteerId) > 0)
                {
                    SteerBehaviour3(false);
                    playCarvingSound = true;
                }
            }
            else if (currentSkier.Player.GetAxis(SteerId) < 0)
            {
                SteerBehaviour2(true);
            }
            else if (currentSkier.Player.GetAxis(SteerId) > 0)
            {
                SteerBehaviour2(false);
            }
            else
            {
                // With no steering input, the lean relaxes toward zero at 2 per second and is
                // clamped so it does not cross zero.
                if (leanValue > 0)
                {
                    leanValue -= Time.deltaTime * 2;
                    if (leanValue < 0)
                    {
                        leanValue = 0;
                    }
                    animator.SetFloat("Horizontal", leanValue);
                }
                else if(leanValue < 0)
                {
                    leanValue += Time.deltaTime * 2;
                    if (leanValue > 0)
                    {
                        leanValue = 0;
                    }
                    animator.SetFloat("Horizontal", leanValue);
                }
            }
        }

        void MidAir()
        {
            // In deep snow this extra downforce is skipped even when the skier is not on the
            // track.
            if (!isOnGround && !inDeepSnow)
            {
                // This pushes along the skier's own down direction, so jumps come down faster than
                // physics alone would bring them.
                rb.AddForce(this.transform.up * -GravityForce);
                // Each assignment replaces the last, so while airborne only X rotation is frozen.
                rb.constraints = RigidbodyConstraints.FreezeRotationZ;
                rb.constraints = RigidbodyConstraints.FreezeRotationX;
                airTime += Time.deltaTime;

                // "Lift" starts only after AirTimeForAnim seconds in the air, so short hops don't
                // trigger it.
                if (airTime > AirTimeForAnim)
                {
                    animator.SetBool("Lift", true);
                }
            }

            if (isOnGround) // If we get back to the ground we reset some variables.
            {
                // The second assignment replaces the first, so on the ground only Y rotation stays
                // frozen.
                rb.constraints = RigidbodyConstraints.None;
                rb.constraints = RigidbodyConstraints.FreezeRotationY;
                animator.SetBool("Lift", false);
                airTime = 0.0f;
            }
        }

        #region Functions

        /// <summary>
        /// Public entry point for starting another run. It uses rb, so Start must already have run,
        /// and it leaves the body kinematic with gotReady cleared, so Update waits for
        /// currentSkier.Ready again.
        /// </summary>
        public void ResetVariables()
        {
            isStarted = false;
            gotReady = false;
            gotThree = false;
            gotTwo = false;
            gotOne = false;
            gotGO = false;
            countdown = 3.0f;
            isOnGround = true;
            isCollided = false;
            colisionTimer = 1.0f;
            hasFinished = false;
            startTimer = 0.0f;
            this.transform.localRotation = Quaternion.identity;
            leanValue = 0.0f;
            stumble = false;
            stumbleTimer = 0.5f;
            inDeepSnow = false;
            rb.drag = normalDrag;
            rb.isKinematic = true;
            showFinishSequence = false;
            startBoost = false;
            playCarvingSound = false;
        }

        /// <summary>
        /// Carve button with the axis neutral or opposed: a slow turn with a small lean. The turn
        /// speed ramps toward ±RotationSpeedSteer1 at 4 per second, the lean moves toward
        /// ±LeanValMax1 at 0.5 per second, and a full SteerThrust pushes sideways.
        /// </summary>
        private void SteerBehaviour1(bool leanLeft)
        {
            if (leanLeft)
            {
                // From zero, the default limit of 0.25 degrees per frame is reached after 0.0625
                // seconds.
                if (currentRotationSpeed > -RotationSpeedSteer1) currentRotationSpeed -= Time.deltaTime * 4;
                if (currentRotationSpeed < -RotationSpeedSteer1) currentRotationSpeed = -RotationSpeedSteer1;


                if (leanValue > -LeanValMax1)
                {
                    leanValue -= Time.deltaTime / 2;
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", -LeanValMax1);
                }

                // This pulls back a lean left larger by a wider behaviour. For example, at -1.0
                // the block above sends -0.2, but this block then sends the recovering value,
                // which rises by 0.5 per second until clamped at -0.2.
                if (leanValue < -LeanValMax1)
                {
                    leanValue += Time.deltaTime / 2;
                    if (leanValue > -LeanValMax1) leanValue = -LeanValMax1;
                    animator.SetFloat("Horizontal", leanValue);
                }

                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                rb.AddForce(this.transform.right * -SteerThrust);
            }
            else
            {
                if (currentRotationSpeed < RotationSpeedSteer1) currentRotationSpeed += Time.deltaTime * 4;
                if (currentRotationSpeed > RotationSpeedSteer1) currentRotationSpeed = RotationSpeedSteer1;


                if (leanValue < LeanValMax1)
                {
                    leanValue += Time.deltaTime / 2;
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", LeanValMax1);
                }

                if (leanValue > LeanValMax1)
                {
                    leanValue -= Time.deltaTime / 2;
                    if (leanValue < LeanValMax1) leanValue = LeanValMax1;
                    animator.SetFloat("Horizontal", leanValue);
                }

                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                rb.AddForce(this.transform.right * SteerThrust);
            }
        }

        /// <summary>
        /// Axis-only steering uses the same pattern as SteerBehaviour1 with the second set of
        /// limits. Here the lean changes by 1 per second to the left and 2 per second to the right.
        /// </summary>
        private void SteerBehaviour2(bool leanLeft)
        {
            if (leanLeft)
            {
                if (currentRotationSpeed > -RotationSpeedSteer2) currentRotationSpeed -= Time.deltaTime * 4;
                if (currentRotationSpeed < -RotationSpeedSteer2) currentRotationSpeed = -RotationSpeedSteer2;


                if (leanValue > -LeanValMax2)
                {
                    leanValue -= Time.deltaTime;
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", -LeanValMax2);
                }

                if (leanValue < -LeanValMax2)
                {
                    leanValue += Time.deltaTime;
                    if (leanValue > -LeanValMax2) leanValue = -LeanValMax2;
                    animator.SetFloat("Horizontal", leanValue);
                }

                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                rb.AddForce(this.transform.right * -SteerThrust);
            }
            else
            {
                if (currentRotationSpeed < RotationSpeedSteer2) currentRotationSpeed += Time.deltaTime * 4;
                if (currentRotationSpeed > RotationSpeedSteer2) currentRotationSpeed = RotationSpeedSteer2;


                if (leanValue < LeanValMax2)
                {
                    leanValue += Time.deltaTime * 2;
                    animator.SetFloat("Horizontal", leanValue);
                }
                else
                {
                    animator.SetFloat("Horizontal", LeanValMax2);
                }

                if (leanValue > LeanValMax2)
                {
                    leanValue -= Time.deltaTime * 2;
                    if (leanValue < LeanValMax2) leanValue = LeanValMax2;
                    animator.SetFloat("Horizontal", leanValue);
                }

                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                rb.AddForce(this.transform.right * SteerThrust);
            }
        }

        /// <summary>
        /// Carve button and axis in the same direction: the sharpest turn and the deepest lean, and
        /// it slows the skier the most.
        /// </summary>
        private void SteerBehaviour3(bool leanLeft)
        {
            if (leanLeft)
            {
                if (currentRotationSpeed > -RotationSpeedSteer3) currentRotationSpeed -= Time.deltaTime * 4;
                if (currentRotationSpeed < -RotationSpeedSteer3) currentRotationSpeed = -RotationSpeedSteer3;

                // The lean grows in three stages: rate 1 up to LeanValMax1, rate 2 up to
                // LeanValMax2, then rate 1 up to LeanValMax3. With the defaults, going from 0 to 1
                // takes 0.2 + 0.1 + 0.6 = 0.9 seconds.
                if (leanValue > -LeanValMax3)
                {
                    if (leanValue > -LeanValMax1)
                    {
                        leanValue -= Time.deltaTime * 1;
                    }
                    else if (leanValue > -LeanValMax2)
                    {
                        leanValue -= Time.deltaTime * 2;
                    }
                    else
                    {
                        leanValue -= Time.deltaTime * 1;
                    }

                    animator.SetFloat("Horizontal", leanValue);
                    if (leanValue < -LeanValMax3) leanValue = -LeanValMax3;
                }
                else
                {
                    animator.SetFloat("Horizontal", -LeanValMax3);
                }


                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                // Only a quarter of SteerThrust pushes sideways and three quarters push backward;
                // with the defaults, that is 75 sideways and 225 braking.
                rb.AddForce(this.transform.right * -SteerThrust * 0.25f);
                rb.AddForce(this.transform.forward * -SteerThrust * 0.75f);
            }
            else
            {
                if (currentRotationSpeed < RotationSpeedSteer3) currentRotationSpeed += Time.deltaTime * 4;
                if (currentRotationSpeed > RotationSpeedSteer3) currentRotationSpeed = RotationSpeedSteer3;

                if (leanValue < LeanValMax3)
                {
                    if (leanValue < LeanValMax1)
                    {
                        leanValue += Time.deltaTime * 1;
                    }
                    else if (leanValue < LeanValMax2)
                    {
                        leanValue += Time.deltaTime * 2;
                    }
                    else
                    {
                        leanValue += Time.deltaTime * 1;
                    }

                    animator.SetFloat("Horizontal", leanValue);
                    if (leanValue > LeanValMax3) leanValue = LeanValMax3;
                }
                else
                {
                    animator.SetFloat("Horizontal", LeanValMax3);
                }

                this.transform.Rotate(Vector3.up, currentRotationSpeed, Space.World);

                rb.AddForce(this.transform.right * SteerThrust * 0.25f);
                rb.AddForce(this.transform.forward * -SteerThrust * 0.75f);
            }
        }

        /// <summary>
        /// Sorts the gate flags from the shared record by priority: hit and passed, then hit and
        /// missed, hit, passed, and missed. It fires the matching animation on the gate's Animator,
        /// then removes the gate from the open list so its triggers are ignored from then on.
        /// </summary>
        private void CheckForTriggerEvents()
        {            
            if ((currentSkier.GatePassed && currentSkier.GateHit && !currentSkier.GateMissed)
                || (currentSkier.GateHitAndPassed && !currentSkier.GateMissed))
            {
                Debug.Log("HitAndPassed");
                // In every hit case, the left animation is used whenever GateHitRight is not set.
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
            else if ((currentSkier.GateHit && currentSkier.GateMissed))
            {
                Debug.Log("HitAndMissed");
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
            else if ((currentSkier.GateHit))
            {
                Debug.Log("Hit");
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
                Debug.Log("Passed");
                currentGate.GetComponentInParent<Animator>().SetTrigger("GatePassed");
                RemoveGateNameFromList();
            }
            else if (currentSkier.GateMissed)
            {
                Debug.Log("Missed");
                RemoveGateNameFromList();
            }

            
        }

        /// <summary>
        /// Removes the first open-gate entry matching the name of currentGate's parent. The loop
        /// stops right after Remove, because enumerating a standard collection after changing it
        /// inside foreach is not allowed.
        /// </summary>
        private void RemoveGateNameFromList()
        {
            foreach (String s in SkiingCharReset.Skier.CurrentSkier.NotPassedGates)
            {
                if (currentGate.gameObject.transform.parent.name == s)
                {
                    SkiingCharReset.Skier.CurrentSkier.NotPassedGates.Remove(s);
                    break;
                }
            }
        }
        #endregion

        #region Trigger

        /// <summary>
        /// Only triggers whose parent is still in the open-gate list count, so each gate, and the
        /// finish, counts only until it is removed. Results are only flagged here; Update evaluates
        /// them on its next frame through triggerCount.
        /// </summary>
        public void OnTriggerEnter(Collider col)
        {
            bool isInList = false;
            // Unity sends physics messages to disabled components too, so this check makes a
            // disabled controller ignore them.
            if (GetComponent<SlalomPlayerControls>().enabled)
            {
                foreach (String s in SkiingCharReset.Skier.CurrentSkier.NotPassedGates)
                {
                    if (col.gameObject.transform.parent.name == s)
                    {
                        isInList = true;
                        break;
                    }
                }

                if (isInList)
                {
                    switch (col.name)
                    {
                        // A pass counts only if this gate has not already been flagged as missed;
                        // PassedGates counts every gate reached, whether passed or missed.
                        case "GateTrigger":
                            triggerCount++;
                            if (!currentSkier.GateMissed)
                            {
                                currentGate = col.gameObject;
                                currentSkier.GatePassed = true;
                                currentSkier.PassedGates++;                                
                            }
                            break;
                        case "GateHitLeft":
                            triggerCount++;
                            animator.SetTrigger("Stumble");
                            currentGate = col.gameObject;
                            currentSkier.GateHit = true;
                            currentSkier.GateHitLeft = true;
                            // Hitting a pole starts a stumble: drag 2 for the 0.5-second stumble
                            // timer in Update.
                            rb.drag = 2.0f;
                            stumble = true;
                            break;
                        case "GateHitRight":
                            triggerCount++;
                            animator.SetTrigger("Stumble");
                            currentGate = col.gameObject;
                            currentSkier.GateHit = true;
                            currentSkier.GateHitRight = true;
                            rb.drag = 2.0f;
                            stumble = true;
                            break;
                        case "GateMissTrigger":
                            triggerCount++;
                            // A miss counts only if the gate was not already passed; it raises
                            // both the reached and the missed counters.
                            if (!currentSkier.GatePassed)
                            {
                                currentSkier.PassedGates++;
                                currentSkier.MissedGates++;
                                currentSkier.GateMissed = true;
                                currentGate = col.gameObject;
                            }
                            break;
                        case "FinishGateTrigger":
                            triggerCount++;
                            // Stopping the timer here, as well as in FinishSequence, ends the
                            // clock as soon as the finish is crossed.
                            showFinishSequence = true;
                            currentSkier.StopTimer = true;
                            break;
                        default:
                            break;
                    }                    
                }
            }
        }

        public void OnCollisionEnter(Collision collision)
        {
            if (GetComponent<SlalomPlayerControls>().enabled)
            {
                // Checks the numbered pieces 01 to 05. For example, i = 3 matches "SlalomTrack03",
                // "SlalomTrack03Sides", "SideFence03R" and "SideFence03L".
                for (int i = 1; i < 6; i++)
                {
                    if (collision.collider.name == "TerrainSlalomSkiingTrack0" + i.ToString())
                    {
                        isCollided = true;
                    }

                    if (collision.collider.name == "SlalomTrack0" + i.ToString())
                    {
                        isOnGround = true;
                    }

                    if (collision.collider.name == "SlalomTrack0" + i.ToString() + "Sides")
                    {
                        // True, if the player is in the sides outside the track.
                        animator.SetBool("OutsideOfTrack", true);
                        inDeepSnow = true;
                        // Deep snow uses a fixed drag of 1.5 until OnCollisionExit restores the
                        // normal drag.
                        rb.drag = 1.5f;
                    }

                    if (collision.collider.name == "SideFence0" + i.ToString() + "R" || collision.collider.name == "SideFence0" + i.ToString() + "L")
                    {
                        // If the player has enough speed and touch the side fences we get a collision
                        if (speedInKmH > MinSpeedForCollision)
                        {
                            isCollided = true;
                        }
                    }
                }

            }
        }

        public void OnCollisionExit(Collision collision)
        {
            if (GetComponent<SlalomPlayerControls>().enabled)
            {

                for (int i = 1; i < 6; i++)
                {
                    if (collision.collider.name == "SlalomTrack0" + i.ToString() + "Sides")
                    {
                        // True, if the player is in the sides outside the track.
                        animator.SetBool("OutsideOfTrack", false);
                        inDeepSnow = false;
                        rb.drag = normalDrag;
                    }

                    if (collision.collider.name == "SlalomTrack0" + i.ToString())
                    {
                        // Leaving the track surface marks the skier as airborne, which starts
                        // MidAir's downforce and air timer.
                        isOnGround = false;
                    }
                }
            }
        }
        #endregion
    }
}
