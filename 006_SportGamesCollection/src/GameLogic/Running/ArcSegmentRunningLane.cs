using UnityEngine;

namespace SportGamesCollection.GameLogic.Running
{
  /// <summary>
  /// Lane along a horizontal circular arc around Center, with angles in degrees measured in the XZ
  /// plane.
  /// </summary>
  public class ArcSegmentRunningLane : RunningLane
  {
    public Transform Center;
    public float Radius;

    public float FromAngle;
    public float ToAngle;

    public override float Length
    {
      get
      {
        // DeltaAngle takes the shortest signed difference, and its magnitude gives Length for
        // either direction. For example, 90° with Radius 10 gives about 15.7.
        return Mathf.Abs(Mathf.DeltaAngle(FromAngle, ToAngle)) / 180 * Mathf.PI * Radius;
      }
    }

    private float Interpolant(float s)
    {
      // Length is never negative, so positive distances move along the arc in either direction.
      return Mathf.Clamp01(s / Length);
    }

    private float AngleInRadians(float s)
    {
      return Mathf.LerpAngle(FromAngle, ToAngle, Interpolant(s)) * Mathf.Deg2Rad;
    }

    public override Vector3 LookupDirection(float s)
    {
      // The tangent is the radius angle plus 90°, pointing toward increasing angle.
      float dir = AngleInRadians(s) + Mathf.PI / 2;

      return new Vector3(Mathf.Cos(dir), 0, Mathf.Sin(dir));
    }

    public override Vector3 LookupPosition(float s)
    {
      return new Vector3(
          Mathf.Cos(AngleInRadians(s)),
          0,
          Mathf.Sin(AngleInRadians(s))
        ) * Radius + Center.position;
    }
  }
}
