/*
 * Shows the run-up speed bar and plays its button-smashing and speed-locked animations.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.LongJump {
	public class LongJumpInrunUIController : MonoBehaviour {
		public UnityEngine.GameObject CanvasRoot;
		public UnityEngine.UI.Slider SpeedSlider;

		public void UpdateVelocity(float velocity, float maxVelocity) {
			// The slider value is the speed's fraction of the maximum, so 6 of 8 gives 0.75.
			SpeedSlider.value = velocity / maxVelocity;
		}

		public void Show() {
			CanvasRoot.SetActive(true);
			// Show starts the bar empty.
			UpdateVelocity(0.0f, 1.0f);
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
		}

		public void BeginButtonSmashing() {
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("ButtonSmashing");
		}

		public void LockSpeed() {
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("SpeedSaved");
		}

		public void Hide() {
			CanvasRoot.SetActive(false);
		}
	}
}
