/*
 * Base for lanes that map a distance s to a position and a direction; by default it also draws the
 * lane as yellow gizmo lines.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.Running
{
  public abstract class RunningLane : MonoBehaviour
  {
    public abstract float Length { get; }

    public abstract Vector3 LookupPosition(float s);
    public abstract Vector3 LookupDirection(float s);

    protected virtual void OnDrawGizmos()
    {
      float sampleDistance = 1f;

      float length = Length;
      if (length > 0)
      {
        int sampleCount = Mathf.CeilToInt(Length / sampleDistance);
        // Length 10.5 gives 11 samples 1.05 apart, ending exactly at Length; at a length of 1 or
        // less no line is drawn.
        float actualdistance = Length / (sampleCount - 1);

        Vector3 previousPosition = LookupPosition(0);

        Gizmos.color = Color.yellow;

        for (int i = 1; i < sampleCount; ++i)
        {
          float s = i * actualdistance;
          Vector3 nextPosition = LookupPosition(s);
          Gizmos.DrawLine(previousPosition, nextPosition);
          previousPosition = nextPosition;
        }
      }
    }

  }
}
