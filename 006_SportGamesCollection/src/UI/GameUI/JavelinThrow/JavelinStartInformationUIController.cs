/*
 * Shows the javelin start banner for the current attempt. It writes the localized one-based
 * attempt number and enables the canvas animation. It shows the colour and team icon picked by the
 * player's Flag and Icon indices. It hides everything again after two realtime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

using SportGamesCollection.Localization;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI AttemptNumber;

        private bool continueButtonDown = false;

        public List<GameObject> PlayerColors = new List<GameObject>();

        public List<GameObject> TeamIcons = new List<GameObject>();

        public IEnumerator Show(int attempt, int totalAttemptCount, GameLogic.BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // A zero-based attempt is shown as one more, e.g. attempt 2 of 3 gives "3" and "3" to
            // the format pattern.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            //Setting player colors
            for (int i = 0; i < PlayerColors.Count; i++)
            {
                // Index equality selects at most one active entry. A Flag or Icon beyond the list
                // leaves the whole list hidden.
                if (i == currentPlayer.Flag)
                {
                    PlayerColors[i].SetActive(true);
                }
                else
                {
                    PlayerColors[i].SetActive(false);
                }
            }

            //Setting player icons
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


            // Realtime seconds are unaffected by Time.timeScale, so the banner times out even
            // while the game is paused.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }
    }
}
