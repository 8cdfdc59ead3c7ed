/*
 * Drives the run-up speed gauge by setting the slider to a velocity ratio and firing Animator
 * bools and triggers on the canvas's child Animator. The throwing controller calls these in a
 * fixed order: Show, BeginButtonSmashing, UpdateVelocity once per frame, LockSpeed and HitButton,
 * then Hide, sometimes twice.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowInrunUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public Slider SpeedSlider;
        public void UpdateVelocity(float velocity, float maxVelocity)
        {
            // The ratio assumes a slider range of 0 to 1. For example, velocity 6 against the
            // caller's maximum of 12 gives 0.5.
            SpeedSlider.value = velocity / maxVelocity;
        }

        public void Show()
        {
            // The canvas is activated first because GetComponentInChildren without includeInactive
            // skips inactive objects, so the lookup below needs an active hierarchy.
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        }

        public void BeginButtonSmashing()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Disable");
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("SpeedUp");
        }

        public void LockSpeed()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("SpeedSaved");
        }

        public void Hide()
        {
            // The throw hides the gauge on release and again after the window, so the second call
            // finds the Animator under the already hidden canvas.
            CanvasRoot.GetComponentInChildren<Animator>(true).SetBool("Enabled", false);
            CanvasRoot.SetActive(false);
        }

        public void HitButton()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        }
    }
}
