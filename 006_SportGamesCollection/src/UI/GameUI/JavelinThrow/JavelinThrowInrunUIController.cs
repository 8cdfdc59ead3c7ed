/*
 * Controls the speed meter during the javelin run-up. Show zeroes the slider, activates the canvas
 * and fires "Enable". BeginButtonSmashing and LockSpeed fire the animator triggers for the later
 * phases. Hide deactivates the canvas outright without an exit animation.
 */
using UnityEngine;
using TMPro;

using static SportGamesCollection.Localization.Terms.UI.Game;

using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinThrowInrunUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public UnityEngine.UI.Slider SpeedSlider;

        public void UpdateVelocity(float velocity, float maxVelocity)
        {
            // Shows the ratio, e.g. 6 of 8 gives 0.75. A maxVelocity of 0 yields an infinite or
            // NaN ratio.
            SpeedSlider.value = velocity / maxVelocity;
        }

        public void Show()
        {
            // Passing 0 and 1 sets the slider to zero without a division by zero.
            UpdateVelocity(0, 1);
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        }

        public void BeginButtonSmashing()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("ButtonSmashing");
        }

        public void LockSpeed()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("SpeedSaved");
        }

        public void Hide()
        {
            CanvasRoot.SetActive(false);
        } 
    }
}
