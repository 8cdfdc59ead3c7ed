/*
 * Shows the final iced track breakdown table and holds until the player continues. Show is a
 * coroutine that fills one row per player from an IDataModel, in the model's order. It reveals the
 * canvas through its animator and waits until ContinueButtonPressed sets the flag. It then plays
 * the hide animation, waits two seconds and deactivates the canvas.
 */
namespace SportGamesCollection.UI.GameUI.IcedTrackDriving {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using SportGamesCollection.Localization;
	using UnityEngine;
	
	public class IcedTrackDrivingBreakdownUIController : MonoBehaviour {
		/// <summary>
		/// Index arguments run from 0 to PlayerCount minus one, in the order the rows are
		/// displayed.
		/// </summary>
		public interface IDataModel  {
			int PlayerCount { get; }
			SportGamesCollection.GameLogic.BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
			float GetPlayerSeconds(int index);
			int GetRank(int index);
			float GetPlayerSecondsFirstTry(int index);
			float GetPlayerSecondsSecondTry(int index);
		}
		
		/// <summary>
		/// Serializable so the rows can be filled in the Unity inspector.
		/// </summary>
		[Serializable]
		public struct RowDefinition {
			public GameObject RowRoot;
			public TMPro.TextMeshProUGUI PlayerName;
			public TMPro.TextMeshProUGUI BestTimeSeconds;
			public TMPro.TextMeshProUGUI BestTimeThousandthOfASecond;
			public List<GameObject> PlayerColors;
			public List<GameObject> TeamIcons;
			public TMPro.TextMeshProUGUI Rank;
			public TMPro.TextMeshProUGUI RankHighlighted;
		}
		
		public GameObject CanvasRoot;
		public RowDefinition[] RowDefinitions;

		private bool continueButtonDown = false;
		
		public IEnumerator Show(IDataModel data) {
			// Cleared first so a press from an earlier showing does not skip this one.
			this.continueButtonDown = false;

			for (int i = 0; i < this.RowDefinitions.Length; i++)
			{
				// Rows past the player count are hidden; players beyond the number of rows are not
				// shown.
				var isVisible = i < data.PlayerCount;
				var rowDefinition = this.RowDefinitions[i];
				rowDefinition.RowRoot.SetActive(isVisible);

				if (isVisible)
				{
					var playerDescription = data.GetPlayerDescription(i);
					rowDefinition.PlayerName.text = playerDescription.Name;
					rowDefinition.Rank.text = "#" + data.GetRank(i);
					rowDefinition.RankHighlighted.text = "#" + data.GetRank(i);
					// Only the object at the position equal to Flag is active; a Flag outside the
					// list leaves all off. Icon selects among TeamIcons the same way.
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
					var timeSeconds = data.GetPlayerSeconds(i);
					// Totals of zero or less show a dash. Otherwise 125.75 gives minutes 2 and
					// seconds 5, shown 02:05, and the fraction 0.75 times 100 gives 75.
					if (timeSeconds != null && timeSeconds > 0)
					{
						rowDefinition.BestTimeSeconds.text = string.Format("{0:00}", Mathf.FloorToInt(timeSeconds / 60f)) + ":" + string.Format("{0:00}", Mathf.FloorToInt(timeSeconds % 60));
						rowDefinition.BestTimeThousandthOfASecond.text = string.Format("{0:00}", Mathf.FloorToInt(timeSeconds % 1 * 100));
					}
					else
					{
						rowDefinition.BestTimeSeconds.text = "-";
						rowDefinition.BestTimeThousandthOfASecond.text = string.Empty;
					}

				}
			}

			this.CanvasRoot.SetActive(true);
			this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

			// wait for button being pressed
			while (!this.continueButtonDown)
			{
				yield return null;
			}

			this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);

			// Real-time wait, so it runs out even with the time scale at zero.
			yield return new WaitForSecondsRealtime(2);
			this.CanvasRoot.SetActive(false);
		}

		public void ContinueButtonPressed() {
			this.continueButtonDown = true;
		}
	}
}
