/*
 * Shows a ranked table of both attempt times for each player and waits for the continue button.
 * Show copies the player states, sorts the copy by final time and fills one row per player. It
 * then blocks until ContinueButtonPressed sets the flag, after which it plays the hide animation
 * and turns the canvas off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using SportGamesCollection.GameLogic;
using VALTERO.Localization;
using SportGamesCollection.Character;


namespace SportGamesCollection.UI.GameUI.Skiing
{

public class SkiingIntermediateResultUIController : MonoBehaviour
{
	[Tooltip("IntermediateUICanvas")]
	public GameObject CanvasRoot;
	/// <summary>
	/// Needs at least as many rows as there are player states, since Show indexes one row for each
	/// player.
	/// </summary>
	public RowDefinition[] RowDefinitions;

	[Serializable]
	public struct RowDefinition
	{
		public GameObject RowRoot;
		public TextMeshProUGUI PlayerName;
		public TextMeshProUGUI TimeMinsNSeconds1;
		public TextMeshProUGUI TimeHunderedth1;
		public TextMeshProUGUI TimeMinsNSeconds2;
		public TextMeshProUGUI TimeHunderedth2;
		
		public List<GameObject> PlayerColors;
		public List<GameObject> TeamIcons;
	}

	/// <summary>
	/// Reset at the start of Show and set by ContinueButtonPressed; Show polls it every frame.
	/// </summary>
	private bool continueButtonDown = false;

	public IEnumerator Show(BaseGameLogicModeSkiing skiingLogic)
	{
		continueButtonDown = false;
		int playersToShow = 0;

		// sort all players based on the time they achieved
		BaseGameLogicModeSkiing.SkiingPlayerState[] sortedPlayers = new BaseGameLogicModeSkiing.SkiingPlayerState[skiingLogic.PlayerStates.Length];
		// Only the copy is sorted, so the logic's own player array keeps its order.
		System.Array.Copy(skiingLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);
		int[] finalTimeSortKeys = new int[sortedPlayers.Length];
		for (int i = 0; i < sortedPlayers.Length; i++) 
		{
			
			// Keys are final times in hundredths, e.g. 65.43 s becomes 6543; a DNF or a zero time
			// becomes 100000, which ranks those players after any time below 1000 seconds.
			if (sortedPlayers[i].FinalTimeSeconds == -1 /*DNF*/) 
			{
				finalTimeSortKeys[i] = 0;
			} 
			else 
			{
				finalTimeSortKeys[i] = (int) (sortedPlayers[i].FinalTimeSeconds * 100);
			}
			if (finalTimeSortKeys[i] == 0)
			{
				finalTimeSortKeys[i] = 100000;
			}
		}

		// Reorders the players together with their keys, fastest first.
		System.Array.Sort(finalTimeSortKeys, sortedPlayers);

		// Hides every row first, so rows beyond the player count stay hidden.
		for (int i = 0; i < RowDefinitions.Length; i++) 
		{
			RowDefinition row = RowDefinitions[i];
			row.RowRoot.SetActive(false);
		}
		playersToShow = skiingLogic.PlayerStates.Length;

		for (int i = 0; i < playersToShow; i++) 
		{
			RowDefinition row = RowDefinitions[i];
			row.RowRoot.SetActive(true);
			if (row.RowRoot.activeSelf) 
			{
				BaseGameLogicModeSkiing.SkiingPlayerState playerResults = sortedPlayers[i];
				BaseGameLogicMode.PlayerDescription playerDescription = playerResults.Description;
				row.PlayerName.text = playerDescription.Name;

				// Shows only the color whose index equals the player's Flag and hides the rest;
				// the team icons follow the same rule with Icon.
				for (int j = 0; j < row.PlayerColors.Count; j++)
				{
					if (j == playerDescription.Flag)
					{
						row.PlayerColors[j].SetActive(true);
					}
					else
					{
						row.PlayerColors[j].SetActive(false);
					}
				}

				for (int j = 0; j < row.TeamIcons.Count; j++)
				{
					if (j == playerDescription.Icon)
					{
						row.TeamIcons[j].SetActive(true);
					}
					else
					{
						row.TeamIcons[j].SetActive(false);
					}
				}

				// A zero time shows "X" and a negative one shows dashes; otherwise 75.25 s shows
				// as 1:15 with 25 hundredths.
				float seconds = playerResults.TimePerAttempt[0];
				if (seconds != 0)
				{
					if (seconds >= 0)
					{
						int minute = (int) (seconds / 60);
						int stillSeconds = (int) (seconds % 60);
						int hunderedth =(int) ((seconds - (minute * 60) - stillSeconds) * 100);
						row.TimeMinsNSeconds1.text = string.Format("{0}:{1}", minute, stillSeconds.ToString("00"));
						row.TimeHunderedth1.text = string.Format("{0}",hunderedth.ToString("00"));
					}
					else
					{
						row.TimeMinsNSeconds1.text = "--:--";
						row.TimeHunderedth1.text = "---";
					}
				}
				else
				{
					row.TimeMinsNSeconds1.text = "X";
					row.TimeHunderedth1.text = string.Empty;
				}

				// The second attempt is formatted by the same rules as the first.
				seconds = playerResults.TimePerAttempt[1];
				if (seconds != 0)
				{
					if (seconds >= 0)
					{
						int minute = (int) (seconds / 60);
						int stillSeconds = (int) (seconds % 60);
						int hunderedth =(int) ((seconds - (minute * 60) - stillSeconds) * 100);
						row.TimeMinsNSeconds2.text = string.Format("{0}:{1}", minute, stillSeconds.ToString("00"));
						row.TimeHunderedth2.text = string.Format("{0}",hunderedth.ToString("00"));
					}
					else
					{
						row.TimeMinsNSeconds2.text = "--:--";
						row.TimeHunderedth2.text = "---";
					}
				}
				else
				{
					row.TimeMinsNSeconds2.text = "X";
					row.TimeHunderedth2.text = string.Empty;
				}
			}
		}

		CanvasRoot.SetActive(true);

		CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

		// Waits frame by frame until the continue button sets the flag.
		while(!continueButtonDown)
		{
			yield return null;
		}

		CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
		// Real-time wait for the hide animation before the canvas is turned off.
		yield return new WaitForSecondsRealtime(2.0f);

		CanvasRoot.SetActive(false);


	}


	public void ContinueButtonPressed()
	{
		continueButtonDown = true;
	}
}

}
