/*
 * Lets a player pick a barbell weight in whole kilograms with MoreWeight and LessWeight, one
 * kilogram per press, within a clamped range. Show marks the player's icon and colour, clamps the
 * starting weight, opens the canvas and waits for ContinueButtonPressed. The chosen weight is
 * written into outResult only after the two-second close, so callers read it once the coroutine
 * has finished.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingChooseWeightUIController : MonoBehaviour
	{
		public class Result
		{
			public int WeightInKilograms;
		}

		public GameObject CanvasRoot;
		public TextMeshProUGUI WeightDisplay;
		
		public GameObject[] PlayerIcons;
		public GameObject[] PlayerColors;
		
		private bool continueButtonDown;
		private int currentlyChosenWeight;
		/// <summary>
		/// Set by Show; the button handlers clamp against these fields, so they only behave as
		/// intended once Show has started.
		/// </summary>
		private int minWeight, maxWeight;

		public IEnumerator Show( BaseGameLogicMode.PlayerDescription playerDescription, int chosenWeightKilograms, int minWeightKilograms, int maxWeightKilograms, Result outResult)
		{
			for( int i = 0; i < PlayerIcons.Length; i++)
				PlayerIcons[i].SetActive( playerDescription.Icon == i);
			for( int i = 0; i < PlayerColors.Length; i++)
				PlayerColors[i].SetActive( playerDescription.Flag == i);
			
			continueButtonDown = false;
			this.minWeight = minWeightKilograms;
			this.maxWeight = maxWeightKilograms;
			// Example: with a 40–60 kg range, a requested 70 starts at 60.
			currentlyChosenWeight = Mathf.Clamp( chosenWeightKilograms, minWeight, maxWeight);
			UpdateDisplay();

			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
			
			while( !continueButtonDown)
				yield return null;
			
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);
			yield return new WaitForSecondsRealtime( 2);

			CanvasRoot.SetActive (false);

			outResult.WeightInKilograms = currentlyChosenWeight;
		}

		private void UpdateDisplay()
		{
			WeightDisplay.text = string.Format( "{0}kg", currentlyChosenWeight);
		}
		
		public void ContinueButtonPressed()
		{
			continueButtonDown = true;
		}

		public void MoreWeight()
		{
			// At the bound the clamp keeps the value, e.g. 60 stays 60 with a 60 kg maximum.
			currentlyChosenWeight = Mathf.Clamp( currentlyChosenWeight + 1, minWeight, maxWeight);
			UpdateDisplay();
		}

		public void LessWeight()
		{
			currentlyChosenWeight = Mathf.Clamp( currentlyChosenWeight - 1, minWeight, maxWeight);
			UpdateDisplay();
		}
	}
}
