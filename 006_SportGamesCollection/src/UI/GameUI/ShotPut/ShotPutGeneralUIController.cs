/*
 * Keeps the attempt counter and the list of attempt distances on screen during a throw. Awake
 * caches the canvas animator and turns the canvas on once. After that, Show and Hide only toggle
 * the animator's Enabled flag, and UpdateData rewrites the texts.
 */
using System.Collections.Generic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutGeneralUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI AttemptCounter;
        public TextMeshProUGUI[] AttemptDistances;

        private Animator uiAnimator;

        private void Awake()
        {
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>();
            CanvasRoot.SetActive(true);
        }

        public void UpdateData(int attempt, int totalAttempts, IList<int> attemptDistances)
        {
            // attempt is zero-based, so attempt 0 of 3 is shown as 1 of 3 through the localized
            // format.
            AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attempt + 1, totalAttempts);
            for (int i = 0; i < AttemptDistances.Length; ++i)
            {
                // Only positive distances are shown, so a foul stored as 0 or a missing entry
                // leaves the slot blank. For example, 1050 shows as "10.50".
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
