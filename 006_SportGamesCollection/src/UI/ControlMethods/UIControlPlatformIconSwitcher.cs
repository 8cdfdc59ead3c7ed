/*
 * On start, hides whichever of the four platform icons are assigned and then shows the PC icon
 * again. As a result, the assigned console icons always end up hidden.
 */
using UnityEngine;
using UnityEngine.Serialization;
using VALTERO.Platform;

namespace SportGamesCollection.UI.ControlMethods
{
	public class UIControlPlatformIconSwitcher : MonoBehaviour
	{
		public GameObject PCIcon;

		public GameObject XBOXIcon;

		public GameObject PS4Icon;

		public GameObject SwitchIcon;

		private void Start()
		{
			if (PCIcon)
			{
				PCIcon.SetActive(false);
			}
			if (XBOXIcon)
			{
				XBOXIcon.SetActive(false);
			}
			if (PS4Icon)
			{
				PS4Icon.SetActive(false);
			}
			if (SwitchIcon)
			{
				SwitchIcon.SetActive(false);
			}
			// Only the PC icon is ever reactivated here; no platform check is made.
			if (PCIcon)
			{
				PCIcon.SetActive(true);
			}
		}
	}
}
