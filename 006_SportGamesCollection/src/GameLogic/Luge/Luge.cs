/*
 * Runs one player's luge sled on an ice-track vehicle. Init picks the Rewired player and
 * materials, Ready brakes every wheel and restores gravity a frame later, Release frees the wheels
 * over three physics steps and pushes the sled, and LayDown hands steering to the player. Each
 * frame Update writes steering to Vehicle, feeds the animator and, once Release has run, watches
 * speed for a stall. DidCrash is set by that check or by a heavy collision, and PostInit and
 * ReadyRoutine clear it.
 */
using System.Collections;
using SportGamesCollection.GameLogic.IceTrackCommon;
using UnityEngine;

namespace SportGamesCollection.GameLogic.Luge
{
  public class Luge : IceTrackDrivableVehicleBase
  {
    private bool enablePlayerInput;
    private Rewired.Player rewiredPlayer;
    private float steering;
    private float smoothedLean;
    private bool enableTorque;
    private bool wasOverMinSpeed;

    public IceTrackVehicle Vehicle;
    public MeshRenderer LugeMeshRenderer;
    public SkinnedMeshRenderer Player1MeshRenderer;
    public bool IsOnPerfectLine;
    public Animator LugeAnimator;

    public override bool DidCrash { get; protected set; }

    public void Init(Material bobsledderMat, Material playerMat, GameLogicModeIcedTrackDriving.IcedTrackPlayerState player)
    {
      rewiredPlayer = Rewired.ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

      if (LugeMeshRenderer != null)
      {
        // materials returns a copy of the array, so the changed array must be assigned back; the
        // player renderer works the same way.
        var mats = LugeMeshRenderer.materials;
        mats[0] = bobsledderMat;
        LugeMeshRenderer.materials = mats;
      }
      if (Player1MeshRenderer != null)
      {
        var mats = Player1MeshRenderer.materials;
        mats[0] = playerMat;
        Player1MeshRenderer.materials = mats;
      }
      PostInit();
    }

    /// <summary>
    /// Switches gravity off until ReadyRoutine turns it back on, and keeps steering input off until
    /// LayDown.
    /// </summary>
    [ContextMenu("Simulate: Init")]
    public void PostInit()
    {
      enablePlayerInput = false;
      Vehicle.VehicleRigidbody.useGravity = false;

      IsOnPerfectLine = false;
      LugeAnimator.SetBool("Driving", false);
      LugeAnimator.SetBool("Perfect", false);

      DidCrash = false;
    }

    [ContextMenu("Simulate: Ready")]
    public void Ready()
    {
      StartCoroutine(ReadyRoutine());
    }

    private IEnumerator ReadyRoutine()
    {
      LugeAnimator.SetBool("Driving", false);
      LugeAnimator.SetBool("Perfect", false);
      DidCrash = false;
      wasOverMinSpeed = false;
      IsOnPerfectLine = false;
      enablePlayerInput = false;
      enableTorque = false;
      steering = 0;

      // Brake torque 1000 with no motor torque holds the sled still until ReleaseRoutine clears
      // it.
      foreach (var axleInfo in Vehicle.AxleInfos)
      {
        axleInfo.leftWheel.brakeTorque = 1000f;
        axleInfo.rightWheel.brakeTorque = 1000f;
        axleInfo.leftWheel.motorTorque = 0;
        axleInfo.rightWheel.motorTorque = 0;
      }
      Vehicle.VehicleRigidbody.useGravity = false;
      yield return null;
      Vehicle.VehicleRigidbody.useGravity = true;
    }

    [ContextMenu("Simulate: BackAndForth")]
    public void BackAndForth()
    {
      LugeAnimator.SetTrigger("BackAndForth");
    }

    [ContextMenu("Simulate: Release")]
    public void SimulateRelease()
    {
      Release(500f);
    }

    public void Release(float goImpulse)
    {
      StartCoroutine(ReleaseRoutine(goImpulse));
    }

    private IEnumerator ReleaseRoutine(float goImpulse)
    {
      LugeAnimator.SetTrigger("Release");
      enableTorque = true;

      // After one physics step the brakes come off and every wheel gets motor torque 1 for a
      // single step; the next step clears it again.
      yield return new WaitForFixedUpdate();
      foreach (var axleInfo in Vehicle.AxleInfos)
      {
        axleInfo.leftWheel.brakeTorque = 0;
        axleInfo.rightWheel.brakeTorque = 0;
        axleInfo.rightWheel.motorTorque = 1f;
        axleInfo.leftWheel.motorTorque = 1f;
      }

      yield return new WaitForFixedUpdate();
      foreach (var axleInfo in Vehicle.AxleInfos)
      {
        axleInfo.leftWheel.brakeTorque = 0;
        axleInfo.rightWheel.brakeTorque = 0;
        axleInfo.rightWheel.motorTorque = 0;
        axleInfo.leftWheel.motorTorque = 0;
      }

      yield return new WaitForFixedUpdate();
      // On the third step the impulse pushes along the sled's local z axis; SimulateRelease uses
      // 500.
      Vehicle.VehicleRigidbody.AddRelativeForce(0f, 0f, goImpulse, ForceMode.Impulse);
    }

    [ContextMenu("Simulate: LayDown")]
    public void LayDown(bool wasPerfectStart)
    {
      LugeAnimator.SetTrigger("LayDown");
      LugeAnimator.SetBool("Perfect", wasPerfectStart);
      enablePlayerInput = true;
    }

    public void Update()
    {
      if (enablePlayerInput && rewiredPlayer != null)
      {
        // Steering is the SledSteer axis value scaled by MaxSteeringAngle.
        float rewiredInput = rewiredPlayer.GetAxis(RewiredConsts.Action.SledSteer) ;

        steering = rewiredInput * Vehicle.Config.MaxSteeringAngle;
      }

      // Written every frame, so without input the last steering value (0 after Ready) keeps being
      // applied.
      Vehicle.Steering = steering;

      UpdateAnimator();

      if(enableTorque)
      {
        if (!wasOverMinSpeed)
        {
          // With MinimumSpeed 10 the check arms above 11, and a later drop below 10 counts as a
          // crash; the slow start after Release doesn't count.
          if (Vehicle.VehicleRigidbody.velocity.magnitude > Vehicle.Config.MinimumSpeed * 1.1f)
            wasOverMinSpeed = true;
        }
        else
        {
          if (Vehicle.VehicleRigidbody.velocity.magnitude < Vehicle.Config.MinimumSpeed)
          {
            DidCrash = true;
          }
        }
      }
    }

    private void UpdateAnimator()
    {
      // Moves at most 5 per second, so a swing from -1 to 1 takes 0.4 s.
      smoothedLean = Mathf.MoveTowards(smoothedLean, steering / Vehicle.Config.MaxSteeringAngle, 5 * Time.deltaTime);

      // Speed in m/s times 3.6 is km/h, so this value reaches 1 at 150 km/h.
      LugeAnimator.SetFloat("Vertical", Vehicle.VehicleRigidbody.velocity.magnitude * 3.6f / 150f);

      LugeAnimator.SetFloat("Velocity", Vehicle.VehicleRigidbody.velocity.magnitude);
      LugeAnimator.SetFloat("Horizontal", smoothedLean);
    }

    private void OnCollisionEnter(Collision collision)
    {
      if(collision.relativeVelocity.magnitude >= Vehicle.Config.LightCollision)
      {
        if(collision.relativeVelocity.magnitude >= Vehicle.Config.HeavyCollision)
        {
          DidCrash = true;
          // The side comes from the sign of the world-space relative velocity's x; at exactly 0
          // DidCrash is set but no crash trigger fires.
          if (collision.relativeVelocity.x > 0)
          {
            LugeAnimator.SetTrigger("CrashLeft");
          }
          else if (collision.relativeVelocity.x < 0)
          {
            LugeAnimator.SetTrigger("CrashRight");
          }
        }
      }
    }
  }
}
