/*
 * Sets up and shows the information card before each arrow, then hides it again. It writes the set
 * and arrow counters from localized format strings. It switches on the canvas, sets the animator's
 * "Enable" flag, and shows only the player colour and team icon that belong to the current player.
 * Show is a coroutine, so a caller that yields on it waits the full display time.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using System.Collections;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Archery
{
    public class ArcheryStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public ArcheryUIController ArcheryUIController;
        public TMPro.TextMeshProUGUI SetNumber;
        public TMPro.TextMeshProUGUI ArrowNumber;
        private bool continueButtonDown;
        public System.Collections.Generic.List<GameObject> PlayerColors = new System.Collections.Generic.List<GameObject>();
        public System.Collections.Generic.List<GameObject> TeamIcons = new System.Collections.Generic.List<GameObject>();

        public IEnumerator Show(int set, int totalSetCount, int arrow, int totalArrowCount, BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // The set and arrow indices are zero-based, so one is added before formatting. For
            // example, set 0 of 3 is passed to the format as 1 and 3.
            SetNumber.text = string.Format(VALTERO.Localization.Localizer.Translated(Terms.UI.Game.SetCount), set + 1, totalSetCount);
            ArrowNumber.text = string.Format(VALTERO.Localization.Localizer.Translated(Terms.UI.Game.AttemptCount), arrow + 1, totalArrowCount);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // PlayerColors is indexed by the player's Flag value. At most one entry ends up
            // active, and none does if Flag is outside the list.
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

            // TeamIcons is indexed by the player's Icon value in the same way. Every other icon is
            // switched off.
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

            // Uses realtime, so the card still disappears after 2 seconds while Time.timeScale is
            // 0.
            yield return new WaitForSecondsRealtime(2f);
            CanvasRoot.SetActive(false);
        }
    }
}
