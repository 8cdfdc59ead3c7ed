/*
 * Activates every direct child whenever this component is enabled in play mode; in edit mode it
 * does nothing.
 */
using UnityEngine;

namespace SportGamesCollection.LevelEditing
{
  [SelectionBase]
  public class ActivateAllChildObjectsOnActivation : MonoBehaviour
  {
    void OnEnable()
    {
      if (Application.isPlaying)
      {
        for (int i = 0; i < transform.childCount; ++i)
        {
          transform.GetChild(i).gameObject.SetActive(true);
        }
      }
    }
  }
}
