/*
 * Keeps the vertical-jump info panel showing the attempt counter and current bar height; the panel
 * is shown and hidden through the animator's Enabled flag, not by deactivating the canvas.
 */
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpGeneralUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public TextMeshProUGUI AttemptCounter;
		public TextMeshProUGUI CurrentHeight;
		private Animator uiAnimator;
		
		private void Awake()
		{
			// Passing true finds the animator while CanvasRoot may still be inactive, before it is
			// activated below.
			uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);
			CanvasRoot.SetActive( true);
		}
		
		public void UpdateData( int attempt, int totalAttempts, int currentHeight)
		{
			// attempt is zero-based, so the localized SetCount text gets attempt+1 and the total;
			// the height is shown in metres, e.g. 180 as "1.80m".
			AttemptCounter.text = string.Format( Localizer.Translated( Terms.UI.Game.SetCount), attempt + 1, totalAttempts);
			CurrentHeight.text = string.Format( "{0:F2}m", currentHeight / 100.0);
		}

		public void Show()
		{
			uiAnimator.SetBool( "Enabled", true);
		}

		public void Hide()
		{
			uiAnimator.SetBool( "Enabled", false);
		}
	}
}
