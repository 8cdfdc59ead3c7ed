/*
 * Keeps the javelin heads-up display showing the set counter and one distance slot per attempt.
 * Awake caches the canvas animator and activates the canvas once. After that, visibility changes
 * only through the animator's "Enabled" bool in Show and Hide. UpdateData can be called at any
 * time to refresh the texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

using SportGamesCollection.Localization;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinGeneralUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI AttemptCounter;

        public TextMeshProUGUI[] AttemptDistances;

        private Animator uiAnimator;



        private void Awake()
        {
            // Passing true finds the Animator even when CanvasRoot is still inactive at this
            // point.
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);

            CanvasRoot.SetActive(true);
        }

        public void UpdateData(int attempt, int totalAttempts, IList<int> attemptDistances)
        {
            // The attempt index is zero-based and uses the set-count term, so attempt 1 of 3 reads
            // as 2 and 3.
            AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attempt + 1, totalAttempts);
            for (int i = 0; i < AttemptDistances.Length; ++i)
            {
                // Slots with no recorded attempt or a distance of 0 or less are blanked. For
                // example, [7210, 0] across three slots shows "72.10", "" and "", with no unit
                // suffix.
                if (i < attemptDistances.Count && attemptDistances[i] > 0)
                {
                    AttemptDistances[i].text = string.Format("{0:F2}", attemptDistances[i] / 100.0);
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
