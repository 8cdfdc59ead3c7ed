/*
 * Shows the vertical-jump results table: one row per player with each attempt's height, flag, team
 * icon and rank, plus a highlight on the best attempt. Show runs as a coroutine and first opens
 * the canvas. It then scans every attempt once to find the highest height and the earliest attempt
 * index that reached it, and fills the rows. It waits for ContinueButtonPressed, then plays the
 * close animation and hides the canvas two unscaled seconds later. Data comes only through
 * IDataModel, which BreakdownDataModel implements.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.VerticalJump;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpBreakdownUIController : MonoBehaviour
	{
		[System.Serializable]
		public struct RowDefinition
		{
			public GameObject RowRoot;
			public TextMeshProUGUI PlayerName;
			public TextMeshProUGUI[] Heights;
			public List<GameObject> PlayerColors;
			public List<GameObject> TeamIcons;

			public TextMeshProUGUI Rank;
			public TextMeshProUGUI RankHighlighted;
		}
		
		public GameObject CanvasRoot;
		public RowDefinition[] RowDefinitions;
		private bool continueButtonDown;
		
		/// <summary>
		/// GetPlayerHeightInCentimeters returns null for an attempt with no height; Show leaves
		/// that cell empty.
		/// </summary>
		public interface IDataModel
		{
			int PlayerCount { get; }
			int AttemptCount { get; }
			BaseGameLogicMode.PlayerDescription GetPlayerDescription( int index);
			int? GetPlayerHeightInCentimeters( int index, int attempt);
			int GetRank( int index);
		}
		public IEnumerator Show( IDataModel data)
		{
			continueButtonDown = false;
			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

			// bestScore starts at 0, so zero heights never win; if no height is above 0,
			// bestScoreInAtemp stays -1 and no cell is highlighted.
			int bestScore = 0;
			int bestScoreInAtemp = -1;
			// Example: heights [180, 200] for player 0 and [200, 190] for player 1 set bestScore
			// to 200 at attempt 1, then the tie in player 1's attempt 0 moves bestScoreInAtemp to
			// 0.
			for( int i = 0;i < RowDefinitions.Length; i++)
			{
				bool playerWasActive = (i < data.PlayerCount);
				if( !playerWasActive)
					continue;
				
				for( int j = 0; j < data.AttemptCount; j++)
				{
					int? height = data.GetPlayerHeightInCentimeters( i, j);
					if( height != null && height.Value > bestScore)
					{
						bestScore = height.Value;
						bestScoreInAtemp = j;
					}
					else if( height == bestScore && height != null && j < bestScoreInAtemp)
					{
						// if players jump equally high, the one with the lower attempt wins
						bestScoreInAtemp = j;
					}
				}
			}
			
			for( int i = 0; i < RowDefinitions.Length; i++)
			{
				bool playerWasActive = (i < data.PlayerCount);
				RowDefinition rowDefinition = RowDefinitions[i];
				// The loop runs over RowDefinitions, so rows past PlayerCount are hidden and
				// players beyond the row count get no row.
				rowDefinition.RowRoot.SetActive( playerWasActive);

				if( playerWasActive)
				{
					BaseGameLogicMode.PlayerDescription desc = data.GetPlayerDescription( i);
					rowDefinition.PlayerName.text = desc.Name;
					rowDefinition.Rank.text = "#" + data.GetRank( i);
					rowDefinition.RankHighlighted.text = "#" + data.GetRank( i);

					// Only the object whose list index equals desc.Flag stays active; a Flag
					// outside the list leaves all of them off.
					for( int j = 0; j < rowDefinition.PlayerColors.Count; j++)
					{
						if( j == desc.Flag)
							rowDefinition.PlayerColors[j].SetActive( true);
						else
							rowDefinition.PlayerColors[j].SetActive( false);
					}
					
					// Same rule for team icons, keyed by desc.Icon.
					for( int j = 0; j < rowDefinition.TeamIcons.Count; j++)
					{
						if( j == desc.Icon)
							rowDefinition.TeamIcons[j].SetActive( true);
						else
							rowDefinition.TeamIcons[j].SetActive( false);
					}

					int bestScoreIndex = -1;
					int actualBestScore = 0;
					for( int j = 0; j < data.AttemptCount; j++)
					{
						int? height = data.GetPlayerHeightInCentimeters( i, j);
						// Heights needs at least AttemptCount entries per row.
						TextMeshProUGUI display = rowDefinition.Heights[j];
						// Centimetres are shown as metres with two decimals, e.g. 215 becomes
						// "2.15m"; a stored 0 shows as "X" and a null attempt as an empty cell.
						if( height != null)
						{
							if( height.Value > 0)
								display.text = string.Format( "{0:F2}m", height.Value/100.0);
							else
								display.text = "X";

							// Only the attempt index is tracked across players, so every row whose
							// height at bestScoreInAtemp equals bestScore gets highlighted.
							if( height.Value == bestScore && j == bestScoreInAtemp)
							{
								actualBestScore = height.Value;
								bestScoreIndex = j;
							}
						}
						else
						{
							display.text = string.Empty;
						}
					}

					if( bestScoreIndex >= 0)
						rowDefinition.Heights[bestScoreIndex].GetComponent<Animator>().SetBool( "Highlighted", true);
				}
			}
			
			// Polled once per frame until ContinueButtonPressed sets the flag, which was cleared
			// at the start of Show.
			while( !continueButtonDown)
				yield return null;

			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
			// WaitForSecondsRealtime ignores Time.timeScale, so the close animation gets two real
			// seconds even while the game is paused.
			yield return new WaitForSecondsRealtime( 2);

			CanvasRoot.SetActive (false);
		}
		
		public void ContinueButtonPressed()
		{
			continueButtonDown = true;
		}
	}
}
