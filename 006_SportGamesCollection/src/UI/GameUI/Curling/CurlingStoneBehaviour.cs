using System;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.UI.GameUI.Curling
{
  /// <summary>
  /// One curling stone on the ice. It slides off along its forward axis with the impulse it is
  /// given and slows down by ice friction every physics step; sweeping lowers that friction, and a
  /// single sweeping side draws the stone towards that side. The spin chosen while aiming curls
  /// the path sideways. Once its throw is finished the stone keeps no curl or sweeping and only
  /// slides when another stone knocks it.
  /// </summary>
  [RequireComponent(typeof(Rigidbody))]
  public class CurlingStoneBehaviour : MonoBehaviour
  {
    [Serializable]
    public class CollisionEvent : UnityEvent<Vector3>
    {
    }

    /// <summary>
    /// Index of the owning player's state; scoring compares it with the player index.
    /// </summary>
    public int PlayerId;
    public bool OutOfGame;
    public bool SweepingLeft;
    public bool SweepingRight;

    /// <summary>
    /// Raised with the contact point when this stone hits another stone.
    /// </summary>
    public CollisionEvent OnCollission = new CollisionEvent();

    [SerializeField, Tooltip("Deceleration in m/s² on unswept ice.")]
    private float friction = 2.4f;
    [SerializeField, Tooltip("Share of the friction each sweeping side takes away.")]
    private float sweepingFrictionReduction = 0.15f;
    [SerializeField, Tooltip("Sideways acceleration in m/s² towards a side swept alone.")]
    private float sweepingCurl = 0.1f;
    [SerializeField, Tooltip("Sideways acceleration in m/s² per unit of spin (spin runs from -1 to 1).")]
    private float curlPerRotation = 0.5f;
    [SerializeField, Tooltip("Turns per second shown for a spin of 1.")]
    private float spinTurnsPerSecond = 0.5f;
    [SerializeField, Tooltip("Below this speed in m/s the stone counts as standing still.")]
    private float standingStillSpeed = 0.05f;

    private Rigidbody body;
    private float curving;
    private float rotation;

    /// <summary>
    /// A stone out of the game counts as standing still wherever it is.
    /// </summary>
    public bool IsStandingStill
    {
      get { return OutOfGame || body.isKinematic || HorizontalVelocity.magnitude < standingStillSpeed; }
    }

    private Vector3 HorizontalVelocity
    {
      get { return new Vector3(body.velocity.x, 0.0f, body.velocity.z); }
    }

    void Awake()
    {
      this.body = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Sets the first material of every mesh renderer of the stone, its LOD meshes included.
    /// </summary>
    public void SetStoneMaterial(Material material)
    {
      foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>(true))
      {
        Material[] materials = meshRenderer.materials;
        materials[0] = material;
        meshRenderer.materials = materials;
      }
    }

    /// <summary>
    /// Starts the throw: velocity in m/s along the stone's forward axis, curving as a constant
    /// sideways acceleration in m/s² and rotation as the spin from -1 to 1.
    /// </summary>
    public void GiveStoneImpulse(float velocity, float curving, float rotation)
    {
      this.curving = curving;
      this.rotation = rotation;
      this.OutOfGame = false;

      body.isKinematic = false;
      body.velocity = transform.forward * velocity;
      body.angularVelocity = Vector3.up * (rotation * spinTurnsPerSecond * 2.0f * Mathf.PI);
    }

    void FixedUpdate()
    {
      if (OutOfGame || body.isKinematic)
      {
        return;
      }

      Vector3 velocity = HorizontalVelocity;
      float speed = velocity.magnitude;
      if (speed < standingStillSpeed)
      {
        if (speed > 0.0f)
        {
          Stop();
        }
        return;
      }

      int sweepingSides = (SweepingLeft ? 1 : 0) + (SweepingRight ? 1 : 0);
      float deceleration = friction * (1.0f - sweepingFrictionReduction * sweepingSides);

      Vector3 direction = velocity / speed;
      Vector3 right = Vector3.Cross(Vector3.up, direction);
      float sideways = curving + rotation * curlPerRotation;
      if (SweepingLeft && !SweepingRight)
      {
        sideways -= sweepingCurl;
      }
      else if (SweepingRight && !SweepingLeft)
      {
        sideways += sweepingCurl;
      }

      float dt = Time.fixedDeltaTime;
      float newSpeed = speed - deceleration * dt;
      if (newSpeed < standingStillSpeed)
      {
        Stop();
        return;
      }

      Vector3 newVelocity = direction * newSpeed + right * (sideways * dt);
      body.velocity = newVelocity + Vector3.up * body.velocity.y;
    }

    private void Stop()
    {
      body.velocity = Vector3.zero;
      body.angularVelocity = Vector3.zero;
    }

    void OnCollisionEnter(Collision collision)
    {
      // Only stone on stone counts as a crash; touching the ice or the boards does not.
      if (collision.gameObject == null || collision.gameObject.GetComponent<CurlingStoneBehaviour>() == null)
      {
        return;
      }

      Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
      OnCollission.Invoke(point);
    }

    /// <summary>
    /// Ends the throw with the stone still in play: the sweepers stop and its spin no longer
    /// curls it, so from now on it only moves when knocked.
    /// </summary>
    public void FinishSucces()
    {
      EndThrow();
    }

    /// <summary>
    /// Ends the throw with the stone out of play: it stops where it is and counts as standing
    /// still and as out of the game for scoring.
    /// </summary>
    public void FinishFail()
    {
      EndThrow();
      OutOfGame = true;
      // A stone parked on the pile is kinematic already and keeps no velocity of its own.
      if (!body.isKinematic)
      {
        Stop();
      }
    }

    private void EndThrow()
    {
      SweepingLeft = false;
      SweepingRight = false;
      curving = 0.0f;
      rotation = 0.0f;
    }
  }
}
