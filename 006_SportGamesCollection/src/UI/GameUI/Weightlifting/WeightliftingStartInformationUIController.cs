/*
 * Announces the current player and attempt number, marks the player's colour and team icon, and
 * hides again after two unscaled seconds without waiting for input.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingStartInformationUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public TextMeshProUGUI AttemptNumber;
		
		private bool continueButtonDown;

		public List<GameObject> PlayerColors = new List<GameObject>();
		public List<GameObject> TeamIcons = new List<GameObject>();

		public IEnumerator Show( int attempt, int totalAttemptCount, BaseGameLogicMode.PlayerDescription currentPlayer)
		{
			// attempt is zero-based; the localized AttemptCount text receives attempt+1 and
			// totalAttemptCount.
			AttemptNumber.text = string.Format( Localizer.Translated( Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);
			
			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

			// Only the entries whose indices equal currentPlayer.Flag and currentPlayer.Icon are
			// turned on; an index outside a list leaves that list all off.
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
			
			// Real-time wait, unaffected by Time.timeScale; the canvas is deactivated only if the
			// caller runs Show to completion as a coroutine.
			yield return new WaitForSecondsRealtime( 2);
			
			CanvasRoot.SetActive (false);
		}
	}
}
