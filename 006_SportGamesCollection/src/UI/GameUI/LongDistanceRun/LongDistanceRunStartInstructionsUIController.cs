/*
 * Animates the start-hold prompt and its fill image from the game's wait timing.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	public class LongDistanceRunStartInstructionsUIController : MonoBehaviour {
		public Animator Animator;
		public UnityEngine.UI.Image HoldFillImage;

		public void Reset() {
			Animator.Rebind();
		}

		public void UpdateTiming(float timing) {
			// The fill shrinks as timing grows: 0.25 gives 0.75.
			HoldFillImage.fillAmount = 1.0f - timing;
		}

		public void Hold() {
			Animator.SetTrigger("Hold");
		}

		public void Release() {
			Animator.SetTrigger("Release");
		}
	}
}
