/*
 * Shows the intermediate iced track table with each player's two attempt times side by side, then
 * waits for the player to continue. Show takes the same IDataModel as the breakdown screen. It
 * fills one row per player in the model's order with name, rank, flag color, team icon and both
 * attempt times. It then reveals the canvas through its animator and polls for
 * ContinueButtonPressed. After the press it plays the hide animation, waits two seconds in real
 * time and deactivates the canvas.
 */
namespace SportGamesCollection.UI.GameUI.IcedTrackDriving {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using SportGamesCollection.Localization;
	using UnityEngine;
	
	public class IcedTrackDrivingIntermediateResultUICanvas : MonoBehaviour {
		
		/// <summary>
		/// Serializable so the rows can be set up in the Unity inspector; RowDefinitions needs one
		/// entry per displayable player.
		/// </summary>
		[Serializable]
		public struct RowDefinition {
			public GameObject RowRoot;
			/**
			 * Name of the player
			 */
			public TMPro.TextMeshProUGUI PlayerName;
			/**
			 * Time only in minutes and seconds
			 */
			public TMPro.TextMeshProUGUI BestTimeSecondsFirstTry;
			/**
			 * Time of the real split in one hundredth of a second
			 */
			public TMPro.TextMeshProUGUI BestTimeThousandthOfASecondFirstTry;

			public TMPro.TextMeshProUGUI BestTimeSecondsSecondTry;
			public TMPro.TextMeshProUGUI BestTimeThousandthOfASecondSecondTry;
			public List<GameObject> PlayerColors;
			public List<GameObject> TeamIcons;
			public TMPro.TextMeshProUGUI Rank;
			public TMPro.TextMeshProUGUI RankHighlighted;
		}
		
		public GameObject CanvasRoot;
		public RowDefinition[] RowDefinitions;

		private bool continueButtonDown = false;
		
		public IEnumerator Show(IcedTrackDrivingBreakdownUIController.IDataModel data) {
			// Reset on each showing so an earlier press cannot end this one at once.
			this.continueButtonDown = false;

			for (int i = 0; i < this.RowDefinitions.Length; i++)
			{
				// Rows beyond the player count are hidden.
				var isVisible = i < data.PlayerCount;
				var rowDefinition = this.RowDefinitions[i];
				rowDefinition.RowRoot.SetActive(isVisible);

				if (isVisible)
				{
					var playerDescription = data.GetPlayerDescription(i);
					rowDefinition.PlayerName.text = playerDescription.Name;

					// GetRank rebuilds the model's result on each call, so the rank is computed
					// twice per row.
					rowDefinition.Rank.text = "#" + data.GetRank(i);
					rowDefinition.RankHighlighted.text = "#" + data.GetRank(i);
					// Activates only the color at the Flag position, and below only the icon at
					// the Icon position.
					for (int j = 0; j < rowDefinition.PlayerColors.Count; j++) {
						if (j == playerDescription.Flag) {
							rowDefinition.PlayerColors[j].SetActive(true);
						} else {
							rowDefinition.PlayerColors[j].SetActive(false);
						}
					}
					for (int j = 0; j < rowDefinition.TeamIcons.Count; j++) {
						if (j == playerDescription.Icon) {
							rowDefinition.TeamIcons[j].SetActive(true);
						} else {
							rowDefinition.TeamIcons[j].SetActive(false);
						}
					}
					
					// First attempt
					var timeSecondsFirstAttempt = data.GetPlayerSecondsFirstTry(i);
					// Zero or negative means no time and shows a dash; 45.25 shows 00:45 and 25.
					if (timeSecondsFirstAttempt != null && timeSecondsFirstAttempt > 0)
					{
						rowDefinition.BestTimeSecondsFirstTry.text = string.Format("{0:00}", Mathf.FloorToInt(timeSecondsFirstAttempt / 60f)) + ":" + string.Format("{0:00}", Mathf.FloorToInt(timeSecondsFirstAttempt % 60));
						rowDefinition.BestTimeThousandthOfASecondFirstTry.text = string.Format("{0:00}", Mathf.FloorToInt(timeSecondsFirstAttempt % 1 * 100));
					}
					else
					{
						rowDefinition.BestTimeSecondsFirstTry.text = "-";
						rowDefinition.BestTimeThousandthOfASecondFirstTry.text = string.Empty;
					}
					
					// Second attempt
					var timeSecondsSecondAttempt = data.GetPlayerSecondsSecondTry(i);
					// The same rule applies to the second attempt, so a missing second run shows a
					// dash even when the first has a time.
					if (timeSecondsSecondAttempt != null && timeSecondsSecondAttempt > 0)
					{
						rowDefinition.BestTimeSecondsSecondTry.text = string.Format("{0:00}", Mathf.FloorToInt(timeSecondsSecondAttempt / 60f)) + ":" + string.Format("{0:00}", Mathf.FloorToInt(timeSecondsSecondAttempt % 60));
						rowDefinition.BestTimeThousandthOfASecondSecondTry.text = string.Format("{0:00}", Mathf.FloorToInt(timeSecondsSecondAttempt % 1 * 100));
					}
					else
					{
						rowDefinition.BestTimeSecondsSecondTry.text = "-";
						rowDefinition.BestTimeThousandthOfASecondSecondTry.text = string.Empty;
					}
				}
			}

			this.CanvasRoot.SetActive(true);
			this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

			// wait for button being pressed
			while (!this.continueButtonDown)
			{
				// Checked once per frame until ContinueButtonPressed is called, for example by a
				// UI button.
				yield return null;
			}

			this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);

			// Leaves time for the hide animation before the canvas is switched off.
			yield return new WaitForSecondsRealtime(2);
			this.CanvasRoot.SetActive(false);
		}

		public void ContinueButtonPressed() {
			this.continueButtonDown = true;
		}
	}
}
