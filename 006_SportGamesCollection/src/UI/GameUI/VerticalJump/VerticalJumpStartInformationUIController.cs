/*
 * Briefly shows which player is up and which attempt this is. It then hides itself after two
 * unscaled seconds without waiting for any input.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpStartInformationUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public TextMeshProUGUI AttemptNumber;
		private bool continueButtonDown;

		public List<GameObject> PlayerColors = new List<GameObject>();
		public List<GameObject> TeamIcons = new List<GameObject>();

		public IEnumerator Show( int attempt, int totalAttemptCount, BaseGameLogicMode.PlayerDescription currentPlayer)
		{
			// attempt is zero-based, so the localized AttemptCount text gets attempt+1 and the
			// total.
			AttemptNumber.text = string.Format( Localizer.Translated( Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);
			
			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

			// Only the colour whose index equals currentPlayer.Flag and the icon whose index
			// equals currentPlayer.Icon are turned on; out-of-range values leave all off.
			for( int i = 0; i < PlayerColors.Count; i++)
			{
				if( i == currentPlayer.Flag)
					PlayerColors[i].SetActive( true);
				else
					PlayerColors[i].SetActive( false);
			}
					
			for( int i = 0; i < TeamIcons.Count; i++)
			{
				if( i == currentPlayer.Icon)
					TeamIcons[i].SetActive( true);
				else
					TeamIcons[i].SetActive( false);
			}
			
			// WaitForSecondsRealtime keeps the two-second display independent of Time.timeScale;
			// the caller must run Show as a coroutine for the canvas to be hidden again.
			yield return new WaitForSecondsRealtime( 2);
			
			CanvasRoot.SetActive (false);
		}
	}
}
