/*
 * Shows the weight-holding meter: a filled image for the target, a slider for the current
 * strength, and animator cues for button smashing and failure.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingHoldWeightUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;

		public Slider TargetIndicator;
		public Image StrengthSlider;

		private Animator animator;

		public void SetTargetStrength( float normalizedTargetStrength)
		{
			// The target goes into the fillAmount of the Image in StrengthSlider, while
			// UpdateStrength moves the TargetIndicator slider.
			StrengthSlider.fillAmount = normalizedTargetStrength;
		}

		public void UpdateStrength( float normalizedStrength)
		{
			TargetIndicator.value = normalizedStrength;
		}

		private void Awake()
		{
			CanvasRoot.SetActive( true);
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void Show()
		{
			animator.SetBool( "Enabled", true);
			// Failed is a bool, not a trigger, so after Fail it stays set until Show or Hide
			// clears it.
			animator.SetBool( "Failed", false);
		}

		public void BeginButtonSmashing()
		{
			animator.SetTrigger( "ButtonSmashing");
		}

		public void Hide()
		{
			animator.SetBool( "Enabled", false);
			animator.SetBool( "Failed", false);
		}

		public void Fail()
		{
			animator.SetBool( "Failed", true);
		}
	}
}
