/*
 * Lane along the straight segment between two points set in its own local space; they are turned
 * into world space on each call, so the lane moves with the object.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.Running
{
  public class StraightRunningLane : RunningLane
  {
    public Vector3 LocalFrom;
    public Vector3 LocalTo;
    
    private Vector3 From
    {
      get
      {
        return transform.TransformPoint(LocalFrom);
      }     
    }

    private Vector3 To
    {
      get
      {
        return transform.TransformPoint(LocalTo);
      }
    }

    public override float Length
    {
      get
      {
        return Vector3.Distance(From, To);
      }
    }

    private float Interpolant(float s)
    {
      return Mathf.Clamp01(s / Length);
    }

    public override Vector3 LookupDirection(float s)
    {
      return (To - From).normalized;
    }

    public override Vector3 LookupPosition(float s)
    {
      // s is clamped to 0..Length, so positions stop at the endpoints; the direction ignores s.
      return Vector3.Lerp(From, To, Interpolant(s));
    }
  }
}
