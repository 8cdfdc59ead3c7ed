/*
 * Drives a bobsled team on an ice track: it recolours the sled and two riders, steps them through
 * start animations, and turns player input into a steering angle on the shared IceTrackVehicle.
 * Init binds the Rewired player and materials, then calls PostInit. Ready brakes the sled and Go
 * releases and pushes it, so Go follows Ready, and only Jump or Stumble then enables input. Update
 * flags a crash when the sled falls under the minimum speed, and OnCollisionEnter flags one for
 * head contacts and hard hits; neither ever clears DidCrash.
 */
using UnityEngine;
using SportGamesCollection.GameLogic.IceTrackCommon;

namespace SportGamesCollection.GameLogic.Bobsled
{
    public class Bobsledder : IceTrackDrivableVehicleBase
    {
        public float StartBoostFactor
        {
            get { return startBoostFactor; }
            set { startBoostFactor = value; }
        }

        public IceTrackVehicle Vehicle;

        public Collider HeadCollider;

        public Animator BobsledderAnimator;
        public MeshRenderer BobsledderMeshRenderer;

        public Animator Player1Animator;
        public SkinnedMeshRenderer Player1MeshRenderer;

        public Animator Player2Animator;
        public SkinnedMeshRenderer Player2MeshRenderer;

        [Tooltip("How much lean influence steering. Lower value means more of the steer range go to 'normal' steering, large values means leaning has a larger steer impact")]
        [Range(0.0f, 1.0f)]
        public float LeanInfluence = 0.5f;

        private float startBoostFactor;

        public bool IsOnPerfectLine;

        public override bool DidCrash { get; protected set; }
        
        [Header("Debugging")]
        public bool PausePlaymodeOnCollision;

        private bool enablePlayerInput;

        private Rewired.Player rewiredPlayer;

        private const int HorizontalAction = RewiredConsts.Action.SledSteer;
        private const int LeanAction = RewiredConsts.Action.SledLeaning;

        private float smoothedLeaning;

        public float WaitSecondsBeforeStartingToMoveAfterGo = 0.5f;

        private bool wasOverMinSpeed;

        /// <summary>
        /// Renderer.materials returns a copy of the array, so the edited array is assigned back;
        /// only slot 0 is replaced, and a missing renderer is skipped.
        /// </summary>
        public void Init(Material bobsledderMat, Material playerMat, GameLogicModeIcedTrackDriving.IcedTrackPlayerState player)
        {
            rewiredPlayer = Rewired.ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

            if (BobsledderMeshRenderer != null)
            {
                var materials = BobsledderMeshRenderer.materials;
                materials[0] = bobsledderMat;
                BobsledderMeshRenderer.materials = materials;
            }

            if (Player1MeshRenderer != null)
            {
                var materials = Player1MeshRenderer.materials;
                materials[0] = playerMat;
                Player1MeshRenderer.materials = materials;
            }

            if (Player2MeshRenderer != null)
            {
                var materials = Player2MeshRenderer.materials;
                materials[0] = playerMat;
                Player2MeshRenderer.materials = materials;
            }

            PostInit();
        }

        [ContextMenu("Simulate: Init")]
        public void PostInit()
        {
            enablePlayerInput = false;
            Vehicle.VehicleRigidbody.useGravity = false;
            IsOnPerfectLine = false;
            startBoostFactor = 0.0f;
            BobsledderAnimator.SetBool("Driving", false);
            BobsledderAnimator.SetBool("Perfect", false); 
            DidCrash = false;
            wasOverMinSpeed = false;
        }

        [ContextMenu("Simulate: Ready")]
        public void Ready()
        {
            StartCoroutine(ReadyRoutine());
        }
        /// <summary>
        /// Puts 1000 brake torque and no motor torque on every wheel so the sled holds still, fires
        /// the riders' start triggers, and turns gravity back on one frame later.
        /// </summary>
        private System.Collections.IEnumerator ReadyRoutine()
        {
            BobsledderAnimator.SetBool("Driving", false);
            BobsledderAnimator.SetBool("Perfect", false);
            DidCrash = false;
            wasOverMinSpeed = false;
            startBoostFactor = 0.0f;
            IsOnPerfectLine = false;
            enablePlayerInput = false;
            foreach (var axle in Vehicle.AxleInfos)
            {
                axle.leftWheel.brakeTorque = 1000f;
                axle.rightWheel.brakeTorque = 1000f;
                axle.leftWheel.motorTorque = 0f;
                axle.rightWheel.motorTorque = 0f;
            }
            Vehicle.VehicleRigidbody.useGravity = false;
            Player1Animator.SetTrigger("Player01");
            Player2Animator.SetTrigger("Player02");
            yield return null;
            Vehicle.VehicleRigidbody.useGravity = true;
        }

        [ContextMenu("Simulate: Go")]
        public void Go()
        {
            StartCoroutine(GoRoutine());
        }

        /// <summary>
        /// After the delay and a physics step, the wheels get motor torque 1 with brakes released
        /// for one fixed step, coast with no torque for another, and then the body takes a forward
        /// impulse of 150 along its local z axis.
        /// </summary>
        private System.Collections.IEnumerator GoRoutine()
        {
            Player1Animator.SetTrigger("Go");
            Player2Animator.SetTrigger("Go");
            yield return new WaitForSeconds(WaitSecondsBeforeStartingToMoveAfterGo);
            yield return new WaitForFixedUpdate();

            //powerup
            foreach (var axleInfo in Vehicle.AxleInfos)
            {
                axleInfo.leftWheel.brakeTorque = 0.0f;
                axleInfo.rightWheel.brakeTorque = 0.0f;
                axleInfo.leftWheel.motorTorque = 1f;
                axleInfo.rightWheel.motorTorque = 1f;
            }

            yield return new WaitForFixedUpdate();

            //unpowerup
            foreach (var axleInfo in Vehicle.AxleInfos)
            {
                axleInfo.leftWheel.brakeTorque = 0.0f;
                axleInfo.rightWheel.brakeTorque = 0.0f;
                axleInfo.leftWheel.motorTorque = 0.0f;
                axleInfo.rightWheel.motorTorque = 0.0f;
            }
            yield return new WaitForFixedUpdate();

            //boost
            Vehicle.VehicleRigidbody.AddRelativeForce(0, 0, 150.0f, ForceMode.Impulse);
        }

        [ContextMenu("Simulate: Jump")]
        public void Jump()
        {
            StartCoroutine(JumpRoutine());
        }

        /// <summary>
        /// Input is enabled only after the one-second delay; Jump also sets Perfect, which Stumble
        /// leaves false.
        /// </summary>
        private System.Collections.IEnumerator JumpRoutine()
        {
            Player1Animator.SetTrigger("Jump");
            Player2Animator.SetTrigger("Jump");
            BobsledderAnimator.SetBool("Perfect", true);
            yield return new WaitForSeconds(1);
            BobsledderAnimator.SetTrigger("Jump");
            BobsledderAnimator.SetBool("Driving", true);
            enablePlayerInput = true;
        }

        [ContextMenu("Simulate: Stumble")]
        public void Stumble()
        {
            StartCoroutine(StumbleRoutine());
        }
        private System.Collections.IEnumerator StumbleRoutine()
        {
            Player1Animator.SetTrigger("Stumble");
            Player2Animator.SetTrigger("Stumble");
            yield return new WaitForSeconds(1);
            BobsledderAnimator.SetTrigger("Jump");
            BobsledderAnimator.SetBool("Driving", true);
            enablePlayerInput = true;
        }

        public void Update()
        {
            // Speed in m/s times 3.6 gives km/h, scaled so that 150 km/h maps to 1: 25 m/s is 90
            // km/h and sets 0.6.
            BobsledderAnimator.SetFloat("Vertical", (Vehicle.VehicleRigidbody.velocity.magnitude * 3.6f) / 150.0f);
            BobsledderAnimator.SetFloat("Velocity", Vehicle.VehicleRigidbody.velocity.magnitude);

            float forwardVelocity = Mathf.Abs(Vector3.Dot(transform.forward, Vehicle.VehicleRigidbody.velocity));
            Player1Animator.SetFloat("Velocity", forwardVelocity);
            Player2Animator.SetFloat("Velocity", forwardVelocity);

            Player1Animator.SetFloat("Horizontal", smoothedLeaning);
            Player2Animator.SetFloat("Horizontal", smoothedLeaning);

            float leanInput = 0f;
            if (enablePlayerInput)
            {
                float steeringInput = rewiredPlayer.GetAxis(HorizontalAction);
                // Lean adds only when the lean axis points the same way as steering, and it adds
                // the fixed LeanInfluence however far either axis is pushed.
                if (steeringInput > 0f && rewiredPlayer.GetAxis(LeanAction) > 0.0f)
                    leanInput = LeanInfluence;
                else if (steeringInput < 0f && rewiredPlayer.GetAxis(LeanAction) < 0.0f)
                    leanInput = -LeanInfluence;

                // With MaxSteeringAngle 20 and LeanInfluence 0.5, full right steer gives 10 on its
                // own and 20 with a matching lean.
                float normalSteeringAngle = Vehicle.Config.MaxSteeringAngle * steeringInput * (1f - LeanInfluence);
                float leaningSteeerAngle = Vehicle.Config.MaxSteeringAngle * leanInput;
                Vehicle.Steering = normalSteeringAngle + leaningSteeerAngle;

                //check if crash. To not count the first tick as destructed, as we are normally in the air
                if(!wasOverMinSpeed)
                {
                    // The check arms only after speed exceeds 1.1 times MinimumSpeed: with
                    // MinimumSpeed 10 it arms above 11 and then flags a crash below 10.
                    if(Vehicle.VehicleRigidbody.velocity.magnitude > Vehicle.Config.MinimumSpeed * 1.1f)
                    {
                        wasOverMinSpeed = true;
                    }
                }
                else if (Vehicle.VehicleRigidbody.velocity.magnitude < Vehicle.Config.MinimumSpeed)
                {
                    DidCrash = true;
                }
            }

            // Moves toward the target at 5 units per second, so going from 0 to 0.5 takes 0.1 s;
            // while input is off the target is 0.
            smoothedLeaning = Mathf.MoveTowards(smoothedLeaning, leanInput, Time.deltaTime * 5f);
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Any contact on HeadCollider counts as a crash, whatever the impact speed.
            foreach (ContactPoint contact in collision.contacts)
            {
                if(contact.thisCollider == HeadCollider)
                {
                    DidCrash = true;
                }
            }

            Debug.Log("collision: " + collision.relativeVelocity.magnitude);
            // Below LightCollision nothing more happens. Up to HeavyCollision a soft collision
            // plays, and at HeavyCollision or above the sled crashes, with the side picked from
            // the sign of the world-space x relative velocity and exactly 0 giving CollideHard.
            if (collision.relativeVelocity.magnitude >= Vehicle.Config.LightCollision)
            {
                if (collision.relativeVelocity.magnitude >= Vehicle.Config.HeavyCollision)
                {
                    DidCrash = true;

                    if (collision.relativeVelocity.x > 0)
                    {
                        BobsledderAnimator.SetTrigger("CrashLeft");
                    }
                    else if (collision.relativeVelocity.x < 0)
                    {
                        BobsledderAnimator.SetTrigger("CrashRight");
                    }
                    else
                    {
                        BobsledderAnimator.SetTrigger("CollideHard");
                    }
                }
                else
                {
                    BobsledderAnimator.SetTrigger("CollideSoft");
                }
            }
        }
    }
}
