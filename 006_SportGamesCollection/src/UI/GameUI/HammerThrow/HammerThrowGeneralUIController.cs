/*
 * Drives the in-game hammer throw panel: it shows the set counter and each attempt's distance, and
 * fades the panel in and out through an animator bool. The canvas is switched on once in Awake, so
 * afterwards only Show and Hide change what is seen.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using static SportGamesCollection.GameLogic.BaseGameLogicMode;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowGeneralUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI AttemptCounter;
        public TextMeshProUGUI[] AttemptDistances;
        Animator uiAnimator;

        private void Awake()
        {
            // Passing true also finds an animator that sits on an inactive child.
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);

            CanvasRoot.SetActive(true);
        }

        public void UpdateData(int attempt, int totalAttempts, IList<int> attemptDistances)
        {
            AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attempt + 1, totalAttempts);

            for (int i = 0; i < AttemptDistances.Length; ++i)
            {
                // A slot with no recorded attempt, or with a distance of zero or less, stays
                // blank; 1234 cm shows as 12.34.
                if (i < attemptDistances.Count && attemptDistances[i] > 0)
                {
                    AttemptDistances[i].text = string.Format("{0:F2}", attemptDistances[i]/100.0);
                }
                else
                {
                    AttemptDistances[i].text = string.Empty;
                }
            }
        }

        public void Show()
        {
            uiAnimator.SetBool("Enabled", true);
        }

        public void Hide()
        {
            uiAnimator.SetBool("Enabled", false);
        }
    }
}
