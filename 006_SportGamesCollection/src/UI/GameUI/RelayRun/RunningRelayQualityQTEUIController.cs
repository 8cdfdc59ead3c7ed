/*
 * Drives a relay QTE prompt purely through Animator parameters. Show picks a direction and enables
 * the prompt, UpdateTiming feeds the throw point, and Hide disables it and fires either the foul
 * trigger or the success trigger.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.RelayRun {
    public class RunningRelayQualityQTEUIController : MonoBehaviour {

        public GameObject CanvasRoot;
        public Animator Animator;

        public enum Variant {
            Up, 
            Down,
            Left,
            Right
        }
        
        private void Awake() {
           // The canvas stays active from Awake on, so showing and hiding go through the
           // Animator's Enabled flag.
           CanvasRoot.SetActive(true);
        }
        
        public void Show(Variant v) {
            // The integer follows enum order: Up 0, Down 1, Left 2, Right 3.
            Animator.SetInteger("Variant", (int) v);
            Animator.SetBool("Enabled", true);
        }

        public void UpdateTiming(float timing) {
            Animator.SetFloat("ThrowPoint", timing);
        }

        public void Hide(bool foul) {
            Animator.SetBool("Enabled", false);
            if (foul) {
                Animator.SetTrigger("Foul");
            } else {
                Animator.SetTrigger("QuickTimeEvent");
            }
        }

       
    }
}
