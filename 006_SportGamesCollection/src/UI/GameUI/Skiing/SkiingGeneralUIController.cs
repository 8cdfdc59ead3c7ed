/*
 * Drives the in-run skiing HUD: the attempt counter and per-attempt time slots, the general panels
 * and the control hints, each shown and hidden through animator bools. Show and Hide each wait two
 * real-time seconds for their animations. Hide only clears the bools and leaves both canvases
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Skiing
{
    public class SkiingGeneralUIController : MonoBehaviour
    {
        [Tooltip("GeneralUICanvas")]
        public GameObject CanvasRoot;
        
        [Tooltip("ControlsUICanvas")]
        public GameObject ControlsRoot;

        public TextMeshProUGUI AttemptCounter;
        public TextMeshProUGUI[] MinsNSec;
        public TextMeshProUGUI[] Hundredth;

        /// <summary>
        /// attempt is zero-based and shown plus one against the total through the localized
        /// SetCount format, so 0 and 2 become 1 and 2.
        /// </summary>
        public void UpdateData(int attempt, int totalAttempts, IList<float> timeAttempts)
        {
            AttemptCounter.text = string.Format(Localizer.Translated(Localization.Terms.UI.Game.SetCount), attempt + 1, totalAttempts);

            UpdateTimeAttempts(timeAttempts);
        }

        /// <summary>
        /// Fills slot i of MinsNSec and Hundredth from timeAttempts[i], so Hundredth needs at least
        /// as many entries. Missing or negative times show dashes. For example, 125.5 s gives 2
        /// minutes and 5 seconds, and (125.5 - 120 - 5) * 100 = 50, shown as 2:05 and 50.
        /// </summary>
        public void UpdateTimeAttempts(IList<float> timeAttempts) {
            for (int i = 0; i < MinsNSec.Length; ++i) {
                if (i < timeAttempts.Count && timeAttempts[i] >= 0.0f) { 
                    int timeMinutes = (int)(timeAttempts[i]) / 60;
                    int timeSeconds = (int)(timeAttempts[i]) % 60;
                    int timeHundredths = (int)((timeAttempts[i] - timeMinutes * 60 - timeSeconds) * 100.0f);
                    MinsNSec[i].text = string.Format("{0}:{1}", timeMinutes, timeSeconds.ToString("00"));
                    Hundredth[i].text = string.Format("{0}", timeHundredths.ToString("00"));
                }
                else {
                    MinsNSec[i].text = "--:--";
                    Hundredth[i].text = "---";
                }
            }
        }


        /// <summary>
        /// Sets the four panel bools on the general canvas's animator and enables the controls
        /// canvas, then waits two real-time seconds.
        /// </summary>
        public IEnumerator Show()
        {
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelSetsEnabled", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelSpeedEnabled", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("TimerEnabled", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelGatesEnabled", true);
            
            ControlsRoot.SetActive(true);                
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);

            yield return new WaitForSecondsRealtime(2.0f);
        }

        /// <summary>
        /// Turns on both slalom hints; ShowHideSlalomAccControls toggles only the accelerate hint.
        /// </summary>
        public void ShowSlalomControls() {
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("AccelerateEnabled", true);
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("CarveEnabled", true);
        }
        
        public void ShowHideSlalomAccControls(bool show) {
            if (show) {
                ControlsRoot.GetComponentInChildren<Animator>().SetBool("AccelerateEnabled", true);
            }
            else {
                ControlsRoot.GetComponentInChildren<Animator>().SetBool("AccelerateEnabled", false);
            }
        }

        /// <summary>
        /// Turns off the same four panel bools and the controls' Enabled bool, leaving the slalom
        /// hint bools as they were.
        /// </summary>
        public IEnumerator Hide()
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelSetsEnabled", false);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelSpeedEnabled", false);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("TimerEnabled", false);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("PanelGatesEnabled", false);
            
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);    
            
            yield return new WaitForSecondsRealtime(2.0f);
        }
        
        /// <summary>
        /// Clears both slalom hints that ShowSlalomControls sets.
        /// </summary>
        public void HideSlalomControls() {
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("AccelerateEnabled", false);
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("CarveEnabled", false);
        }
    }
}
