/*
 * Shows or hides a button-mashing HUD element by setting the Animator's Enabled bool.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.HundredMetersDash
{
	public class DashRunPlayerHUDButtonMashingUIController : MonoBehaviour
	{
		public Animator Animator;
		
		public void Enable()
		{
			Animator.SetBool("Enabled", true);
		}

		public void Disable()
		{
			Animator.SetBool("Enabled", false);
		}
	}
}
