/*
 * Turns the disqualified notice on and off through the Animator's Enabled flag.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Running {

    public class RunningDisqualifiedUIController : MonoBehaviour {
        public Animator Animator;

        public void Enable() {
            this.Animator.SetBool("Enabled", true);
        }

        public void Disable() {
            this.Animator.SetBool("Enabled", false);
        }
    }

}
