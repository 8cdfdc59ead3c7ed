/*
 * Shows the current aim on an indicator: the direction rolls the object around its local z-axis
 * after a fixed 180-degree turn, and the spin sets the animator's BendAngle.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingIndicatorHelper : MonoBehaviour
  {
    public Animator animator;

    private GloballySharedActiveCurlingMatchData currentMatch;

    public GloballySharedActiveCurlingMatchData CurrentMatch
    {
      get { return this.currentMatch; }
      set { this.currentMatch = value; }
    }

    public float CurlDisplayFactor = 6f;

    private void SetBend(float angle)
    {
      // Negated and scaled, so a rotation of 0.5 with the default factor of 6 sets BendAngle to
      // -3.
      this.animator.SetFloat("BendAngle", -angle * this.CurlDisplayFactor);
    }

    private void SetRotation(float rotation)
    {
      this.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, rotation);
    }

    public void UpdateDisplay(float direction, float rotation)
    {
      SetRotation(direction);
      SetBend(rotation);
    }
  }
}
