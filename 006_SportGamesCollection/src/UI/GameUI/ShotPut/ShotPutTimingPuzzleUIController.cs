/*
 * Shows the release-timing slider, which the throwing controller moves each frame through
 * UpdateAngle with a 0..1 value. Hide returns at once and starts a coroutine on this component
 * that clears the animator's Enabled flag. That coroutine turns the canvas off two real-time
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutTimingPuzzleUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public UnityEngine.UI.Slider TimingSlider;

        public void Show()
        {
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
        }

        public void Hide()
        {
            // Runs as a coroutine on this component, so the caller goes on without waiting for the
            // fade.
            StartCoroutine(HideRoutine(false));
        }

        public void UpdateAngle(float normalizedAngle)
        {
            this.TimingSlider.value = normalizedAngle;
        }
        private IEnumerator HideRoutine(bool foul)
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);
            // A real-time wait, so the delay does not depend on the time scale.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }
    }
}
