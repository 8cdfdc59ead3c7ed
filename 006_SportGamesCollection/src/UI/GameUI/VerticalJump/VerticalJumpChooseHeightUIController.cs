/*
 * Lets a player pick a bar height in centimetres with More and Less, moving in fixed steps within
 * a clamped range. Show runs as a coroutine: it marks the player's icon and colour, clamps the
 * starting height, opens the canvas and waits for ContinueButtonPressed. Only after the two-second
 * close does it write the chosen height into outResult, so callers read it once the coroutine has
 * finished.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpChooseHeightUIController : MonoBehaviour
	{
		public class Result
		{
			public int HeightInCentimeters;
		}

		public GameObject CanvasRoot;
		public TextMeshProUGUI ValueDisplay;

		public GameObject[] PlayerIcons;
		public GameObject[] PlayerColors;
		
		private bool continueButtonDown;
		/// <summary>
		/// Shared between Show and the button handlers; More and Less rely on Show having set the
		/// range and step first.
		/// </summary>
		private int currentlyChosenHeight;
		private int minHeight, maxHeight;
		private int step;

		public IEnumerator Show( BaseGameLogicMode.PlayerDescription playerDescription, int choosenHeightInCentimeters, int minHeightInCentimeters, int maxHeightInCentimeters, int step, Result outResult)
		{
			for( int i = 0; i < PlayerIcons.Length; i++)
				PlayerIcons[i].SetActive( playerDescription.Icon == i);
			for( int i = 0; i < PlayerColors.Length; i++)
				PlayerColors[i].SetActive( playerDescription.Flag == i);
			
			continueButtonDown = false;
			this.step = step;
			this.minHeight = minHeightInCentimeters;
			this.maxHeight = maxHeightInCentimeters;
			// Example: with a 100–250 range, a requested 260 starts at 250.
			currentlyChosenHeight = Mathf.Clamp( choosenHeightInCentimeters, minHeight, maxHeight);
			UpdateDisplay();

			CanvasRoot.SetActive (true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
			
			while( !continueButtonDown)
				yield return null;
			
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);
			yield return new WaitForSecondsRealtime( 2);

			CanvasRoot.SetActive (false);

			// Written after the canvas is hidden, so outResult holds the final choice including
			// any late button presses.
			outResult.HeightInCentimeters = currentlyChosenHeight;
		}

		private void UpdateDisplay()
		{
			ValueDisplay.text = string.Format("{0:F2}m", currentlyChosenHeight / 100.0);
		}
		
		public void ContinueButtonPressed()
		{
			continueButtonDown = true;
		}

		public void More()
		{
			// Example: step 5 at 248 gives 253, which is clamped to 250.
			currentlyChosenHeight = Mathf.Clamp( currentlyChosenHeight + step, minHeight, maxHeight);
			UpdateDisplay();
		}

		public void Less()
		{
			currentlyChosenHeight = Mathf.Clamp( currentlyChosenHeight - step, minHeight, maxHeight);
			UpdateDisplay();
		}
	}
}
