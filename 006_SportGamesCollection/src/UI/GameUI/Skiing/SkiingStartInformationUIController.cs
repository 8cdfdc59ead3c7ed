/*
 * Shows the attempt number and the current player's color and team icon for two real-time seconds,
 * then turns the panel off.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using SportGamesCollection.GameLogic;
using VALTERO.Localization;





namespace SportGamesCollection.UI.GameUI.Skiing
{
public class SkiingStartInformationUIController : MonoBehaviour
{
	[Tooltip("StartInformationDisplayCanvas")]
	public GameObject CanvasRoot;

	public BaseGameLogicModeSkiing GameLogic;

	public TextMeshProUGUI AttemptNumber;

	public List<GameObject> PlayerColors = new List<GameObject>();
	public List<GameObject> TeamIcons = new List<GameObject>();




	public IEnumerator Show(int attempt, int totalAttemptCount, BaseGameLogicMode.PlayerDescription currentPlayer)
	{
		// The attempt index is zero-based, so attempt 0 of 2 fills the localized text with 1 and
		// 2.
		AttemptNumber.text = string.Format(Localizer.Translated(SportGamesCollection.Localization.Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);

		CanvasRoot.SetActive(true);

		CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);



		for (int i = 0; i < PlayerColors.Count; i++)
		{
			// Only the entry whose index equals the player's Flag is shown; Icon selects the team
			// icon the same way.
			if (i == currentPlayer.Flag)
			{
				PlayerColors[i].SetActive(true);
			}
			else
			{
				PlayerColors[i].SetActive(false);
			}
		}
		for (int i = 0; i < TeamIcons.Count; i++)
		{
			if (i == currentPlayer.Icon)
			{
				TeamIcons[i].SetActive(true);
			}
			else
			{
				TeamIcons[i].SetActive(false);
			}
		}



		yield return new WaitForSecondsRealtime(2.0f);

		CanvasRoot.SetActive(false);
	}
}

}
