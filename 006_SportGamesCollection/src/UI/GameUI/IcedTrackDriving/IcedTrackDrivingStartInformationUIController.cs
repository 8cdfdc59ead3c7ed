/*
 * Shows the start banner before an iced-track attempt. It writes the localized attempt text,
 * activates the canvas and sets its animator's "Enable" flag. It then turns on only the colour and
 * team-icon objects whose list index equals the player's Flag and Icon. After two realtime seconds
 * it deactivates the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

using SportGamesCollection.Localization;

namespace SportGamesCollection.UI.GameUI.IcedTrackDriving
{
    public class IcedTrackDrivingStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI AttemptNumber;

        private bool continueButtonDown = false;

        public List<GameObject> PlayerColors = new List<GameObject>();

        public List<GameObject> TeamIcons = new List<GameObject>();

        public IEnumerator Show(int attempt, int totalAttemptCount, GameLogic.BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // The attempt index is zero-based, so attempt 0 with a total of 3 passes 1 and 3 into
            // the translated pattern.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount), attempt + 1, totalAttemptCount);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            //Setting player colors
            for (int i = 0; i < PlayerColors.Count; i++)
            {
                // One entry is active when Flag lies in 0..Count-1. Any other Flag value hides
                // every entry, and the icon loop below follows the same rule.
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


            // A realtime wait keeps the banner up for two seconds even when Time.timeScale is zero
            // or reduced.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }
    }
}
