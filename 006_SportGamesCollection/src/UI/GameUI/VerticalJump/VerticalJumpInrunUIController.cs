/*
 * Drives the run-up speed bar and the animator cues for button smashing and speed locking. Show
 * resets the bar and activates the canvas, while Hide deactivates it without an animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpInrunUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public Slider SpeedSlider;
		public Vector2 MinMaxSliderRemap = new Vector2(0, 1);

		public void UpdateVelocity( float velocity, float maxVelocity)
		{
			// Mathf.Lerp clamps the ratio to 0–1, so speeds above maxVelocity pin the slider at
			// MinMaxSliderRemap.y; e.g. a remap of (0.2, 0.9) at half speed gives 0.55.
			SpeedSlider.value =  Mathf.Lerp( MinMaxSliderRemap.x, MinMaxSliderRemap.y, velocity / maxVelocity);
		}
		
		public void Show()
		{
			UpdateVelocity( 0, 1);
			CanvasRoot.SetActive( true);
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
		}

		public void BeginButtonSmashing()
		{
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger( "ButtonSmashing");
		}

		public void LockSpeed()
		{
			CanvasRoot.GetComponentInChildren<Animator>().SetTrigger( "SpeedSaved");
		}

		public void Hide()
		{
			CanvasRoot.SetActive( false);
		}
	}
}
