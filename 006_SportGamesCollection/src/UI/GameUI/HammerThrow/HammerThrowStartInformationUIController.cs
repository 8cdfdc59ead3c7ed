/*
 * Shows the attempt number and the current player's color marker and team icon for two real-time
 * seconds, then hides the canvas. The hammer throw controller starts it without yielding, so it
 * runs alongside the throwing sequence.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI AttemptNumber;
        public List<GameObject> PlayerColors = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();
        private bool continueButtonDown;

        public IEnumerator Show(int attempt, int totalAttemptCount,
            BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // attempt is zero-based, so the first attempt appears as 1 of totalAttemptCount.
            AttemptNumber.text = string.Format(Localizer.Translated(Localization.Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Only the entry whose index equals currentPlayer.Flag is activated and all others are
            // deactivated; if no index matches, every marker stays hidden.
            for (int i = 0; i < PlayerColors.Count; i++)
            {
                if (i == currentPlayer.Flag)
                {
                    PlayerColors[i].SetActive(true);
                }
                else
                {
                    PlayerColors[i].SetActive(false);
                }
            }

            // The team icons follow the same rule as the colors, using currentPlayer.Icon as the
            // index.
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

            yield return new WaitForSecondsRealtime(2);
            CanvasRoot.SetActive(false);
        }
    }
}
