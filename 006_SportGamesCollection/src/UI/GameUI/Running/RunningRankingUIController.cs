/*
 * Drives the live placing animation through the Animator's Enabled, Ranking and Change parameters.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Running {

    public class RunningRankingUIController : MonoBehaviour {
        public Animator Animator;

        public void Reset() {
            this.Animator.enabled = false;
            this.Animator.enabled = true;
        }

        public void Enable() {
            this.Animator.SetBool("Enabled", true);
        }

        /// <summary>
        /// Fires Change only when the place differs, so calling this every frame does not restart
        /// the animation.
        /// </summary>
        public void Change(int place) {
            if (this.Animator.GetInteger("Ranking") != place) {
                this.Animator.SetInteger("Ranking", place);
                this.Animator.SetTrigger("Change");
            }
        }

        public void Disable() {
            this.Animator.SetBool("Enabled", false);
        }
    }
}
