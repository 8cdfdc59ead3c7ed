/*
 * Drives a directional timing prompt entirely through an Animator: Show clears leftover outcome
 * triggers, then sets the direction and enables the prompt; UpdateTiming feeds the fill value;
 * Hide disables it and fires either Foul or the success trigger.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.HighJump {
    public class HighJumpJumpQualityQTEUIController : MonoBehaviour {
        public enum Variant {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3,
        }

        public GameObject CanvasRoot;
        public Animator Animator;

        private void Awake() {
            CanvasRoot.SetActive(true);
        }

        public void Show(Variant v) {
            // Resetting both outcome triggers keeps one left over from an earlier Hide from firing
            // on this showing.
            Animator.ResetTrigger("Foul");
            Animator.ResetTrigger("QuickTimeEvent");
            Animator.SetInteger("Variant", (int)v);
            Animator.SetBool("Enabled", true);
        }

        public void UpdateTiming(float timing) {
            Animator.SetFloat("ThrowPoint", timing);
        }

        public void Hide(bool foul) {
            Animator.SetBool("Enabled", false);

            if (foul)
                Animator.SetTrigger("Foul");
            else
                Animator.SetTrigger("QuickTimeEvent");
        }
    }
}
