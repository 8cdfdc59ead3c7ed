/*
 * Shows the jump-angle arrow and value, and hides them after a disable or foul animation.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace SportGamesCollection.UI.GameUI.LongJump {
	public class LongJumpJumpAngleChoiceUIController : MonoBehaviour {
		public UnityEngine.GameObject CanvasRoot;
		public RectTransform AngleArrow;
		public TextMeshProUGUI AngleText;
		public float AngleArrowMinRotation = 0.0f;
		public float AngleArrowMaxRotation = 90.0f;
		private Animator animator;

		private void Awake() {
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void Show() {
            CanvasRoot.SetActive(true);
			animator.SetLayerWeight(animator.GetLayerIndex("Throw Point Selection"), 0);
		}

		public void Hide() {
			StartCoroutine(HideRoutine(false));
		}

		public void HideWithFoul() {
			StartCoroutine(HideRoutine(true));
		}

		public void UpdateAngle(float normalizedAngle, float actualAngle) {
			// A normalized 0.5 with the default 0 and 90 limits turns the arrow 45 degrees; the
			// text shows the real angle with one decimal.
			AngleArrow.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.Lerp(AngleArrowMinRotation, AngleArrowMaxRotation, normalizedAngle));
			AngleText.text = $"{actualAngle:F1}°";
		}

		private IEnumerator HideRoutine(bool foul) {
			if (foul)
			{
				// A foul sets its trigger ahead of the disable trigger.
				animator.SetTrigger("Foul");
			}
			animator.SetTrigger("Disable");
			// The canvas stays active for two real-time seconds so the disable animation can play.
			yield return new WaitForSecondsRealtime(2.0f);
            CanvasRoot.SetActive(false);
		}

		internal void ThrowPointChosen() {
			animator.SetTrigger("QuickTimeEvent");
		}
	}
}
