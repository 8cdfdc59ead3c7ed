/*
 * Shows a start banner for one attempt, then deactivates it. The banner holds a localized "attempt
 * X of Y" text plus the current player's color and team icon. The attempt index is zero-based and
 * shown one-based. In PlayerColors only the entry whose index equals the player's Flag is enabled,
 * and in TeamIcons only the entry matching Icon. When no index matches, every entry stays
 * disabled. The wait is real-time, so a changed Time.timeScale does not shorten or stretch it.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

#pragma warning disable 649


namespace SportGamesCollection.UI.GameUI.LongJump
{
    public class LongJumpStartInformationUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI AttemptNumber;

        bool continueButtonDown;

        public List<GameObject> PlayerColors = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();

        public IEnumerator Show(int attempt, int totalAttemptCount, BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // The translated term is used as a format string with {0} as the one-based attempt and
            // {1} as the total; for example, index 2 of 3 gives 3 and 3.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount), attempt + 1,
                totalAttemptCount);
            CanvasRoot.SetActive(true);
            Animator animator = CanvasRoot.GetComponentInChildren<Animator>();
            animator.SetBool("Enable", true);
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

            yield return new WaitForSecondsRealtime(2);

            CanvasRoot.SetActive(false);
        }
    }
}
