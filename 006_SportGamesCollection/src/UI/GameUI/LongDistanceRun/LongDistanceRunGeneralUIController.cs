/*
 * Drives the shared long-distance HUD animator and stamina bar; Enable and Disable switch the
 * stopwatch and stamina displays together.
 */
using UnityEngine;
using SportGamesCollection.UI.GameUI.Running;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	public class LongDistanceRunGeneralUIController : RunningGeneralUIController {
		public UnityEngine.UI.Image StaminaFill;

		public void UpdateStamina(float normalizedStamina, bool isBoosting) {
			StaminaFill.fillAmount = normalizedStamina;
			Animator.SetBool("StaminaBoosting", isBoosting);
			// The bar counts as depleted only at zero or below, so any positive remainder keeps
			// the normal state.
			Animator.SetBool("StaminaDepleted", normalizedStamina <= 0.0f);
		}

		public override void Enable() {
			Animator.SetBool("EnableStopwatch", true);
			Animator.SetBool("EnableStamina", true);
		}

		public override void Disable() {
			Animator.SetBool("EnableStopwatch", false);
			Animator.SetBool("EnableStamina", false);
		}
	}
}
