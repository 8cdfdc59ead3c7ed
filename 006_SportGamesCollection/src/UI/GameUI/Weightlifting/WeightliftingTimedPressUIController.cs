/*
 * Drives the timed-press indicator through the assigned Animator. ThrowPoint follows the timing
 * value, and the Foul or QuickTimeEvent triggers mark the outcome.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingTimedPressUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		/// <summary>
		/// Assigned in the inspector rather than looked up; Show, Hide and all the triggers use it.
		/// </summary>
		public Animator Animator;

		public void UpdateTiming( float timing)
		{
			Animator.SetFloat( "ThrowPoint", timing);
		}

		private void Awake()
		{
			CanvasRoot.SetActive( true);
		}

		public void Show()
		{
			// Timing restarts at 0 each time the indicator appears.
			UpdateTiming( 0);
			Animator.SetBool( "Enabled", true);
		}

		public void Hide()
		{
			Animator.SetBool( "Enabled", false);
		}

		public void Fail()
		{
			Animator.SetTrigger( "Foul");
		}

		public void Success()
		{
			Animator.SetTrigger( "QuickTimeEvent");
		}
	}
}
