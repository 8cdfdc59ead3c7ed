/*
 * Shows a timed banner before a hammer throw attempt. It fills in the attempt counter, shows only
 * the current player's color marker and team icon, and activates the canvas. It then waits two
 * seconds and hides the canvas again. Show is a coroutine, so it only runs when started as one.
 */
using SportGamesCollection.Localization;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using static SportGamesCollection.GameLogic.BaseGameLogicMode;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI AttemptNumber;
        public List<GameObject> PlayerColors = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();

        bool continueButtonDown = false;


        public IEnumerator Show(
            int attempt,
            int totalAttemptCount,
            PlayerDescription currentPlayer)
        {
            // The attempt index is zero-based, so attempt 0 of 3 puts 1 and 3 into the translated
            // counter text.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount),
                attempt + 1,
                totalAttemptCount);

            CanvasRoot.SetActive(true);

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // When Flag is a valid index, exactly one marker stays active; an out-of-range Flag
            // hides them all. The icon loop below follows the same rule with Icon.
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

            // The realtime wait still ends when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(2);

            CanvasRoot.SetActive(false);
        }
    }
}
