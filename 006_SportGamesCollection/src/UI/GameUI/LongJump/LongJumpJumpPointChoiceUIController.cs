/*
 * Drives a horizontal gauge UI for picking a take-off point by mapping normalized values in [0,1]
 * onto the local x range from MarkerMinPosition to MarkerMaxPosition. Show places the highlighted
 * safe zone and activates the canvas before the animator's "Enabled" flag is set. UpdateChoice
 * then moves the marker each frame. Hide clears the flag and deactivates the canvas after a
 * real-time delay. Awake must run before Show or Hide, because both use the cached animator.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable 649

namespace SportGamesCollection.UI.GameUI.LongJump
{
    public class LongJumpJumpPointChoiceUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public RectTransform MarkerRoot;
        public RectTransform SafeZoneRoot;


        public float MarkerMinPosition;
        public float MarkerMaxPosition;

        /// <summary>
        /// Looked up once in Awake from the canvas children.
        /// </summary>
        Animator animator;

        void Awake()
        {
            animator = CanvasRoot.GetComponentInChildren<Animator>();
        }


        public void Show(float normalizedMin, float normalizedMax)
        {
            ConfigureSafeZone(normalizedMin, normalizedMax);
            CanvasRoot.SetActive(true);
            animator.SetBool("Enabled", true);
        }

        public void Hide()
        {
            StartCoroutine(HideRoutine());
        }

        private void ConfigureSafeZone(float normalizedMin, float normalizedMax)
        {
            // Both ends go through the same Lerp, so the zone's x is the lerped minimum and its
            // width is the lerped span. For example, with MarkerMin -200, MarkerMax 200 and a zone
            // of 0.6 to 0.8, x becomes 40 and the width becomes 80.
            Vector3 localPosition = SafeZoneRoot.localPosition;
            Vector2 sizeDelta = SafeZoneRoot.sizeDelta;
            localPosition.x = Mathf.Lerp(MarkerMinPosition, MarkerMaxPosition, normalizedMin);
            sizeDelta.x = Mathf.Lerp(MarkerMinPosition, MarkerMaxPosition, normalizedMax) -
                          Mathf.Lerp(MarkerMinPosition, MarkerMaxPosition, normalizedMin);

            SafeZoneRoot.localPosition = localPosition;
            SafeZoneRoot.sizeDelta = sizeDelta;
        }

        public void UpdateChoice(float normalizedChoice)
        {
            Vector3 localPosition = MarkerRoot.localPosition;
            localPosition.x = Mathf.Lerp(MarkerMinPosition, MarkerMaxPosition, normalizedChoice);
            MarkerRoot.localPosition = localPosition;
        }

        IEnumerator HideRoutine()
        {
            animator.SetBool("Enabled", false);
            // Real-time wait, so the hide-out animation still finishes if Time.timeScale has been
            // changed.
            yield return new WaitForSecondsRealtime(2);
            CanvasRoot.SetActive(false);
        }
    }
}
