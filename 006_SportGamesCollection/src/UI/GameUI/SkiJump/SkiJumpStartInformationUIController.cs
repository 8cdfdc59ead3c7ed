/*
 * Shows a brief start card before an attempt: the attempt number (shown one-based) out of the
 * total, plus the current player's flag and team icon. Only the list entries whose indices match
 * the player's Flag and Icon are activated. After two real-time seconds the canvas is hidden
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpStartInformationUIController : MonoBehaviour
    {
        [Tooltip("StartInformationDisplayCanvas")]
        public GameObject CanvasRoot;

        public BaseGameLogicModeSkiJump GameLogic;

        public TextMeshProUGUI AttemptNumber;

        public List<GameObject> PlayerColors = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();

        public IEnumerator Show(int attempt, int totalAttemptCount, BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // Attempt arrives zero-based, so attempt 0 of 2 is shown as 1 and 2 in the translated
            // template.
            AttemptNumber.text = string.Format(Localizer.Translated(Terms.UI.Game.AttemptCount), (attempt + 1), totalAttemptCount);
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            for (int f = 0; f < PlayerColors.Count; f++)
            {
                if (f == currentPlayer.Flag)
                {
                    PlayerColors[f].SetActive(true);
                }
                else
                {
                    PlayerColors[f].SetActive(false);
                }
            }

            for (int c = 0; c < TeamIcons.Count; c++)
            {
                if (c == currentPlayer.Icon)
                {
                    TeamIcons[c].SetActive(true);
                }
                else
                {
                    TeamIcons[c].SetActive(false);
                }
            }

            // A real-time wait, so the card disappears on schedule even while the game's time
            // scale is zero.
            yield return new WaitForSecondsRealtime(2f);

            CanvasRoot.SetActive(false);
        }
    }
}
