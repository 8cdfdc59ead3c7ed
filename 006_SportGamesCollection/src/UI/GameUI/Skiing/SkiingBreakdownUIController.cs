/*
 * Shows the skiing results breakdown. Show fills one row per player from an IDataModel and hides
 * rows past the player count. It then animates the canvas in and waits until ContinueButtonPressed
 * is called. Finally it animates the canvas out and switches it off after two real-time seconds,
 * so a caller yielding on Show waits through all of this.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Skiing
{
    public class SkiingBreakdownUIController : MonoBehaviour
    {
        [Tooltip("BreakdownUICanvas")]
        public GameObject CanvasRoot;
        public RowDefinition[] RowDefinitions;

        /// <summary>
        /// Set by ContinueButtonPressed and polled every frame by Show; it is cleared when Show
        /// starts, so a press before then does not skip the screen.
        /// </summary>
        private bool continueButtonDown;

        /// <summary>
        /// Row i shows the player at index i, so the model decides the order the breakdown
        /// displays.
        /// </summary>
        public interface IDataModel
        {
            int PlayerCount { get; }
            BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
            float GetPlayerTotalTimeInSeconds(int index);
            int GetRank(int index);
        }

        [System.Serializable]
        public struct RowDefinition
        {
            public GameObject RowRoot;

            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI TotalTimeMinsNSeconds;
            public TextMeshProUGUI TotalTimeHunderedth;
            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
        }

        public IEnumerator Show(IDataModel data)
        {
            continueButtonDown = false;

            for (int i = 0; i < RowDefinitions.Length; ++i)
            {
                var showRow = (i < data.PlayerCount);
                var def = RowDefinitions[i];

                def.RowRoot.SetActive(showRow);

                if (showRow)
                {
                    var description = data.GetPlayerDescription(i);
                    def.PlayerName.text = description.Name;

                    // Only the colour object whose index equals the player's Flag is active;
                    // TeamIcons is handled the same way with the Icon value.
                    for (int j = 0; j < def.PlayerColors.Count; ++j)
                    {
                        if (j == description.Flag)
                            def.PlayerColors[j].SetActive(true);
                        else
                            def.PlayerColors[j].SetActive(false);
                    }
                    
                    for (int j = 0; j < def.TeamIcons.Count; ++j)
                    {
                        if (j == description.Icon)
                            def.TeamIcons[j].SetActive(true);
                        else
                            def.TeamIcons[j].SetActive(false);
                    }

                    
                    // A zero time shows X with an empty hundredths field, a negative time shows
                    // dashes, and a positive time shows minutes:seconds plus hundredths.
                    float timeInSeconds = data.GetPlayerTotalTimeInSeconds(i);
                    if (timeInSeconds != 0.0f) {
                        if (timeInSeconds >= 0.0f) {
                            // Worked example: 83.456 s gives 1 minute and 23 seconds, and (83.456
                            // - 60 - 23) * 100 = 45.6 truncates to 45, shown as 1:23 and 45.
                            int timeMinutes = (int) (timeInSeconds) / 60;
                            int timeSeconds = (int) (timeInSeconds) % 60;
                            int timeHundredths =
                                (int) ((timeInSeconds - timeMinutes * 60 - timeSeconds) * 100.0f);
                            def.TotalTimeMinsNSeconds.text = string.Format("{0}:{1}",
                                timeMinutes, timeSeconds.ToString("00"));
                            def.TotalTimeHunderedth.text = string.Format("{0}",
                                timeHundredths.ToString("00"));
                        }
                        else {
                            def.TotalTimeMinsNSeconds.text = "--:--";
                            def.TotalTimeHunderedth.text = "---";
                        }
                    }
                    else {
                        def.TotalTimeMinsNSeconds.text = "X";
                        def.TotalTimeHunderedth.text = string.Empty;
                    }
                }
            }
            
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            
            
            while (!continueButtonDown) {
                yield return null;
            }
            
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            
            // Real-time wait, so the outro delay does not depend on Time.timeScale.
            yield return new WaitForSecondsRealtime(2.0f);
            
            CanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Ends the wait loop in Show.
        /// </summary>
        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
