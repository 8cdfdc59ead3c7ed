/*
 * A running clock panel: UpdateTime writes a time as minutes:seconds plus two fractional digits,
 * and Enable and Disable drive the Animator's Enabled flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace SportGamesCollection.UI.GameUI.Running {
    public class RunningGeneralUIController : MonoBehaviour {
        public Animator Animator;
        public TextMeshProUGUI TimeSeconds;
        [FormerlySerializedAs("TimeHundrethSeconds")]
        public TextMeshProUGUI TimeThousandthOfASecond;

        /// <summary>
        /// Turning the Animator off and on again restarts it and drops whatever state it was
        /// showing.
        /// </summary>
        public void Reset() {
            this.Animator.enabled = false;
            this.Animator.enabled = true;
        }

        public virtual void Enable() {
            this.Animator.SetBool("Enabled", true);
        }

        public virtual void Disable() {
            this.Animator.SetBool("Enabled", false);
        }

        public void UpdateTime(float seconds) {
            // Whole minutes come first, then the remaining whole seconds. The fraction is
            // truncated, not rounded.
            int minutes = Mathf.FloorToInt((float)(seconds / 60.0));
            int wholeSeconds = Mathf.FloorToInt(seconds - (float)(minutes * 60));
            // Example: 9.87 seconds is shown as "0:09" with "87".
            this.TimeSeconds.text = string.Format("<mspace=2.5em>{0:0}:{1:00}</mspace>", minutes, wholeSeconds);
            this.TimeThousandthOfASecond.text = string.Format("{0:00}", Mathf.FloorToInt(seconds % 1.0f * 100.0f));
        }
    }

}
