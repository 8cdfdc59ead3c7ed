/*
 * Whenever enabled, turns its button on and interactable, taking it from this GameObject if
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Common
{
	public class ActivateButtonOnEnable : MonoBehaviour
	{
		public Button Btn;

		void OnEnable()
		{
			if (Btn == null)
			{
				Btn = GetComponent<Button>();
			}

			if (Btn != null)
			{
				Btn.enabled = true;
				Btn.interactable = true;
			}
		}
	}
}
