/*
 * Keeps its transform on lane On at distance S, facing the lane direction, in edit mode as well as
 * play.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.Running
{
  [ExecuteInEditMode]
  public class RunningLaneProbe : MonoBehaviour
  {
    public float S;
    public RunningLane On;

    void Update()
    {
      if (On != null)
      {
        transform.position = On.LookupPosition(S);
        transform.rotation = Quaternion.LookRotation(On.LookupDirection(S));
      }
    }
  }
}
