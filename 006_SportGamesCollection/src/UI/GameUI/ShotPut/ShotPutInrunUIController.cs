/*
 * Drives the run-up speed bar and its animator triggers. Show turns the canvas on and fires
 * Enable, BeginButtonSmashing and LockSpeed fire later triggers as the run-up goes on, and Hide
 * switches the canvas off directly.
 */
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutInrunUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public Slider SpeedSlider;
        
        public void UpdateVelocity(float velocity, float maxVelocity)
        {
            // Fills the slider as a fraction of the maximum, e.g. a velocity of 6 out of 12 gives
            // 0.5.
            SpeedSlider.value = velocity / maxVelocity;
        }

        public void Show()
        {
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
