/*
 * Shows the long-jump results table as a coroutine: rows up to the player count are filled from
 * the data model and the rest are hidden. The canvas then animates in and stays until
 * ContinueButtonPressed, after which it animates out and is deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TMPro;
using SportGamesCollection.GameLogic;

namespace SportGamesCollection.UI.GameUI.LongJump {
	public class LongJumpBreakdownUIController : UnityEngine.MonoBehaviour {
		public interface IDataModel {
			int PlayerCount { get; }
			BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
			int GetPlayerBestDistanceInCentimeter(int index);
			int GetRank(int index);
		}

		public UnityEngine.GameObject CanvasRoot;

		[Serializable]
		public struct RowDefinition {
			public UnityEngine.GameObject RowRoot;
			public TextMeshProUGUI PlayerName;
			public TextMeshProUGUI BestDistance;
			public List<UnityEngine.GameObject> PlayerColors;
			public List<UnityEngine.GameObject> TeamIcons;
			public TextMeshProUGUI Rank;
			public TextMeshProUGUI RankHighlighted;
		}

		public RowDefinition[] RowDefinitions;
		private bool continueButtonDown;

		public IEnumerator Show(IDataModel data) {
			// Cleared first so a press from before this call does not skip the table.
			continueButtonDown = false;
			for(int i = 0; i < RowDefinitions.Length; i++) {
				bool enabled = i < data.PlayerCount;
				var row = RowDefinitions[i];
				row.RowRoot.SetActive(enabled);
				if(enabled) {
					row.Rank.text = "#" + data.GetRank(i);
					row.RankHighlighted.text = "#" + data.GetRank(i);
					var playerData = data.GetPlayerDescription(i);
					row.PlayerName.text = playerData.Name;
					for(int c = 0; c < row.PlayerColors.Count; c++) {
						// Flag and icon are used as indexes: only the object at that position is
						// active, and none is if the value is out of range.
						if(c == playerData.Flag) {
							row.PlayerColors[c].SetActive(true);
						} else {
							row.PlayerColors[c].SetActive(false);
						}						
					}
					for(int c = 0; c < row.TeamIcons.Count; c++) {
						if(c == playerData.Icon) {
							row.TeamIcons[c].SetActive(true);
						} else {
							row.TeamIcons[c].SetActive(false);
						}
					}

					int bestDistance = data.GetPlayerBestDistanceInCentimeter(i);
					// Centimetres become metres with two decimals, so 734 gives 7.34m; a negative
					// value shows a dash.
					if(bestDistance >= 0) {
						row.BestDistance.text = $"{(bestDistance / 100.0):F2}m";
					} else {
						row.BestDistance.text = "-";
					}
				}
			}

			CanvasRoot.SetActive(true);
			CanvasRoot.GetComponentInChildren<UnityEngine.Animator>().SetBool("Enable", true);

			while(!continueButtonDown) {
				yield return null;
			}
			
			CanvasRoot.GetComponentInChildren<UnityEngine.Animator>().SetBool("Enable", false);
			// A realtime wait, so the out animation gets two seconds regardless of the time scale.
			yield return new UnityEngine.WaitForSecondsRealtime(2.0f);
			CanvasRoot.SetActive(false);
		}

		public void ContinueButtonPressed() {
			continueButtonDown = true;
		}
	}
}
