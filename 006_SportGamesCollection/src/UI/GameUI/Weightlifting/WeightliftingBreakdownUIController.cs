/*
 * Shows the weightlifting results table, with a row per player holding name, flag, team icon, rank
 * and best lifted weight. Show fills every row before activating the canvas. It then waits for
 * ContinueButtonPressed, plays the close animation and deactivates the canvas after two unscaled
 * seconds. Rows beyond the model's PlayerCount are hidden, and players beyond RowDefinitions get
 * no row.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingBreakdownUIController : MonoBehaviour
	{
		[System.Serializable]
		public struct RowDefinition
		{
			public GameObject RowRoot;
			public TextMeshProUGUI PlayerName;
			public TextMeshProUGUI BestResult;
			public List<GameObject> PlayerColors;
			public List<GameObject> TeamIcons;

			public TextMeshProUGUI Rank;
			public TextMeshProUGUI RankHighlighted;
		}
		
		public GameObject CanvasRoot;
		public RowDefinition[] RowDefinitions;
		private bool continueButtonDown;
		
		/// <summary>
		/// GetRank's value is shown as is after "#"; a negative best weight is displayed as "-".
		/// </summary>
		public interface IDataModel
		{
			int PlayerCount { get; }
			BaseGameLogicMode.PlayerDescription GetPlayerDescription( int index);
			int GetPlayerBestWeightInKilogram( int index);
			int GetRank( int index);
		}
		public IEnumerator Show( IDataModel data)
		{
			// Cleared first so a press left over from an earlier run does not skip the wait.
			continueButtonDown = false;

			for( int i = 0; i < RowDefinitions.Length; i++)
			{
				bool playerWasActive = (i < data.PlayerCount);
				RowDefinition rowDefinition = RowDefinitions[i];
				rowDefinition.RowRoot.SetActive( playerWasActive);

				if( playerWasActive)
				{
					rowDefinition.Rank.text = "#" + data.GetRank( i);
					rowDefinition.RankHighlighted.text = "#" + data.GetRank( i);
					BaseGameLogicMode.PlayerDescription desc = data.GetPlayerDescription( i);
					rowDefinition.PlayerName.text = desc.Name;
					
					// Only the colour at index desc.Flag and the icon at index desc.Icon stay
					// active; indices outside the lists leave all off.
					for( int j = 0; j < rowDefinition.PlayerColors.Count; j++)
					{
						if( j == desc.Flag)
							rowDefinition.PlayerColors[j].SetActive( true);
						else
							rowDefinition.PlayerColors[j].SetActive( false);
					}
					
					for( int j = 0; j < rowDefinition.TeamIcons.Count; j++)
					{
						if( j == desc.Icon)
							rowDefinition.TeamIcons[j].SetActive( true);
						else
							rowDefinition.TeamIcons[j].SetActive( false);
					}

					// Zero counts as a result and shows "0kg"; any negative value shows "-".
					int result = data.GetPlayerBestWeightInKilogram( i);
					if( result >= 0)
						rowDefinition.BestResult.text = string.Format( "{0}kg", result);
					else
						rowDefinition.BestResult.text = "-";
				}
			}

			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
			
			// Polled once per frame until ContinueButtonPressed sets the flag.
			while( !continueButtonDown)
				yield return null;

			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
			yield return new WaitForSecondsRealtime( 2);

			CanvasRoot.SetActive (false);
		}
		
		public void ContinueButtonPressed()
		{
			continueButtonDown = true;
		}
	}
}
