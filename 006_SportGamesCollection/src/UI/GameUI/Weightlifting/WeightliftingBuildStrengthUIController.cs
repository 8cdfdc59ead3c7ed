/*
 * Displays the strength build-up meter and the animator cues for button smashing and locking the
 * strength. The target value is written to StrengthSlider and the live strength to
 * TargetIndicator, both as normalized values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingBuildStrengthUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;

		public Slider TargetIndicator;
		public Slider StrengthSlider;

		private Animator animator;

		public void SetTargetStrength( float normalizedTargetStrength)
		{
			StrengthSlider.value = normalizedTargetStrength;
		}

		public void UpdateStrength( float normalizedStrength)
		{
			TargetIndicator.value = normalizedStrength;
		}

		private void Awake()
		{
			// Activated before the lookup, since GetComponentInChildren without arguments ignores
			// inactive objects; after that, visibility changes only through the Enabled bool.
			CanvasRoot.SetActive( true);
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void Show()
		{
			animator.SetBool( "Enabled", true);
		}

		public void BeginButtonSmashing()
		{
			animator.SetTrigger( "ButtonSmashing");
		}

		public void LockStrength()
		{
			// Fires the trigger named SpeedSaved, the same name the run-up UI uses.
			animator.SetTrigger( "SpeedSaved");
		}

		public void Hide()
		{
			animator.SetBool( "Enabled", false);
		}
	}
}
