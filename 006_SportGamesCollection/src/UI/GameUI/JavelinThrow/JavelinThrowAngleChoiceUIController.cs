/*
 * Drives the javelin angle-and-release widget entirely through the Animator under CanvasRoot. Show
 * sets "Enabled", clears leftover triggers and zeroes the throw point. While aiming, UpdateAngle
 * and UpdateThrowPoint are fed each change, and ThrowPointChosen fires the quick-time trigger.
 * Hide and HideWithFoul start a coroutine that fires the exit triggers and clears "Enabled" after
 * two realtime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinThrowAngleChoiceUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public RectTransform AngleArrow;

        public TextMeshProUGUI AngleText;

        public float AngleArrowMinRotation;

        public float AngleArrowMaxRotation = 90;

        public void Show()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
            // Resetting drops triggers set but not consumed in an earlier use, so a new session
            // does not jump straight to a foul, disable or quick-time state.
            CanvasRoot.GetComponentInChildren<Animator>().ResetTrigger("Foul");
            CanvasRoot.GetComponentInChildren<Animator>().ResetTrigger("Disable");
            CanvasRoot.GetComponentInChildren<Animator>().ResetTrigger("QuickTimeEvent");

            UpdateThrowPoint(0.0f);
        } // Method: Show

        public void Hide()
        {
            // Returns at once. The coroutine belongs to this component, so disabling it before the
            // two seconds pass leaves "Enabled" set.
            StartCoroutine(HideRoutine(false));   
        }

        public void HideWithFoul()
        {
            StartCoroutine(HideRoutine(true));
        }

        public void UpdateAngle(float normalizedAngle, float actualAngle)
        {
            // Lerp clamps normalizedAngle to 0..1. With the defaults 0 and 90, a value of 0.5
            // rotates the arrow 45 degrees on Z. The label shows actualAngle with one decimal,
            // independent of the arrow's scale.
            AngleArrow.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.Lerp(AngleArrowMinRotation, AngleArrowMaxRotation, normalizedAngle));
            AngleText.text = string.Format("{0:F1}°", actualAngle);
        } // Method: UpdateAngle

        public void UpdateThrowPoint(float normalizedThrowPoint)
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetFloat("ThrowPoint", normalizedThrowPoint);
        }

        private IEnumerator HideRoutine(bool foul)
        {
            // On a foul, "Foul" is set in the same frame as "Disable", so both are pending
            // together.
            if (foul)
            {
                CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Foul");
            }
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Disable");
            yield return new WaitForSecondsRealtime(2.0f);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);
        }

        /// <summary>
        /// Internal, so only code in the same assembly can call it.
        /// </summary>
        internal void ThrowPointChosen()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("QuickTimeEvent");
        }
    }
}
