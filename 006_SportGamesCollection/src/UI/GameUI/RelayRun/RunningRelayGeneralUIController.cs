/*
 * Shows and hides the relay HUD's stopwatch, sprint and QTE panels by setting bools on the base
 * class's Animator and on a separate QTE animator.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.RelayRun
{
	public class RunningRelayGeneralUIController : SportGamesCollection.UI.GameUI.Running.RunningGeneralUIController
	{

		public Animator QTEAnimator;

		public override void Enable() {
			Animator.SetBool("EnableStopwatch", true);
		}
		
		public override void Disable() {
			Animator.SetBool("EnableStopwatch", false);
		}

		public void EnableButtonSmashing()
		{
			Animator.SetBool("EnableSprint",true);
		}
		
		public void DisableButtonSmashing()
		{
			Animator.SetBool("EnableSprint",false);
		}

		public void EnableQTE()
		{
			QTEAnimator.SetBool("EnableQTE",true);
		}

		public void DisableQTE()
		{
			QTEAnimator.SetBool("EnableQTE",false);
		}
	}
}
