/*
 * Shows which attempt is about to start, together with the current player's colour and team icon.
 * It holds for two real-time seconds and then switches the canvas off. Show is a coroutine the
 * caller can yield on.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI AttemptNumber;
        private bool continueButtonDown;
        public List<GameObject> PlayerColors = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();

        public IEnumerator Show(int attempt, int totalAttemptCount, GameLogic.BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // attempt is zero-based and shown plus one, so index 2 with 3 attempts in total reads
            // as 3 of 3.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Leaves only the colour object at the player's Flag index active, and the next loop
            // does the same for Icon. An index outside a list leaves that whole list off.
            for (int j = 0; j < PlayerColors.Count; j++)
            {
                if (j == currentPlayer.Flag)
                {
                    PlayerColors[j].SetActive(true);
                }
                else
                {
                    PlayerColors[j].SetActive(false);
                }
            }
            for (int j = 0; j < TeamIcons.Count; j++)
            {
                if (j == currentPlayer.Icon)
                {
                    TeamIcons[j].SetActive(true);
                }
                else
                {
                    TeamIcons[j].SetActive(false);
                }
            }
            // A real-time wait, so the banner lasts two seconds whatever the time scale is.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }
    }
}
