/*
 * Shows the start screen as a coroutine. In single-player it lights only the marker for the
 * current difficulty; otherwise it hides the difficulty group. It then plays the canvas in, waits
 * for ContinueButtonPressed, plays it out, and hides the canvas. The waits use real time, so they
 * still run when the time scale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Common
{
	public class CommonGameStartUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public GameObject DifficultyRoot;
		public List<GameObject> DifficultyLevel = new List<GameObject>();

		private bool continueButtonDown;

		public IEnumerator Show()
		{
			if (PersistentApplicationManager.Instance.IsSingleplayer)
			{
				GameLogic.DifficultLevel difficult = PersistentApplicationManager.Instance.CurrentDifficult;
				for (int i = 0; i < DifficultyLevel.Count; i++)
				{
					// The difficulty value indexes DifficultyLevel, so the list order must match
					// the enum values; a value outside the list leaves every marker inactive.
					if (i == (int)difficult)
					{
						DifficultyLevel[i].SetActive(true);
					}
					else
					{
						DifficultyLevel[i].SetActive(false);
					}
				}
			}
			else if (DifficultyRoot != null)
			{
				DifficultyRoot.SetActive(false);
			}
			
			CanvasRoot.SetActive(true);
			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Disable", false);

			yield return new WaitForSecondsRealtime(1);

			// Cleared after the one-second delay, so a press during the intro animation is
			// ignored.
			continueButtonDown = false;

			while (!continueButtonDown)
			{
				yield return null;
			}

			continueButtonDown = false;

			CanvasRoot.GetComponentInChildren<Animator>().SetBool("Disable", true);

			yield return new WaitForSecondsRealtime(1);

			CanvasRoot.SetActive(false);
		}

		public void ContinueButtonPressed()
		{
			continueButtonDown = true;
		}
	}
}
