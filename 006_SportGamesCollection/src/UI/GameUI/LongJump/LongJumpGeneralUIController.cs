/*
 * Shows the current attempt number and the distance of each attempt in the long-jump HUD.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using SportGamesCollection.Localization;

namespace SportGamesCollection.UI.GameUI.LongJump {
	public class LongJumpGeneralUIController : MonoBehaviour {
		public UnityEngine.GameObject CanvasRoot;
		public TextMeshProUGUI AttemptCounter;
		public TextMeshProUGUI[] AttemptDistances;

		private UnityEngine.Animator uiAnimator;

		private void Awake() {
			uiAnimator = CanvasRoot.GetComponentInChildren<UnityEngine.Animator>();
			CanvasRoot.SetActive(true);
		}

		public void UpdateData(int attempt, int totalAttempts, IList<int> attemptDistances) {
			// attempt is zero-based: attempt 0 of 3 fills the localized text with 1 and 3.
			AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attempt + 1, totalAttempts);
			for(int i = 0; i < AttemptDistances.Length; i++) {
				// Only positive distances are shown, in metres without a unit (512 gives 5.12);
				// missing or non-positive entries are blanked.
				if(i < attemptDistances.Count && attemptDistances[i] > 0) {
					AttemptDistances[i].text = $"{attemptDistances[i] / 100.0:F2}";
				} else {
					AttemptDistances[i].text = string.Empty;
				}
			}
		}

		public void Show() {
			uiAnimator.SetBool("Enabled", true);
		}

		public void Hide() {
			uiAnimator.SetBool("Enabled", false);
		}
	}
}
