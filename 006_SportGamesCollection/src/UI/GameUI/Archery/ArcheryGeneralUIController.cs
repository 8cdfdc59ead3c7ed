/*
 * Updates the archery HUD: wind strength and direction, the set counter, and the points of each
 * shot in the current set. It also forwards named triggers to the canvas animator that Awake
 * caches. ArcheryAimingUIController calls UpdateShotPoints, TriggerDisable and
 * TriggerEnablePanelSets during a shot.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.Localization;
using SportGamesCollection.PuzzleLogic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using static SportGamesCollection.GameLogic.GameLogicModeArchery;

namespace SportGamesCollection.UI.GameUI.Archery
{
    public class ArcheryGeneralUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public ArcheryUIController ArcheryUIController;
        public TextMeshProUGUI SetCounter;
        public TextMeshProUGUI[] ShotPoints;
        public TextMeshProUGUI WindStrength;
        public Transform WindDirectionRotator;

        private Animator uiAnimator;

        private void Awake()
        {
            // Cached once, so every Trigger method depends on Awake having run.
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>();
        }

        public void UpdateConditions(float windStrength, float windDirection)
        {
            // Strength is shown with one decimal, so 3.456 reads "3.5 m/s"; direction in degrees
            // rotates the indicator about Z.
            WindStrength.text = string.Format("{0:F1} m/s", windStrength);
            WindDirectionRotator.localEulerAngles = new Vector3(0, 0, windDirection);
        }

        public void UpdateData(int set, int totalSets, IList<int> shotPoints)
        {
            // set is zero-based and shown one-based, so set 0 of 3 displays as 1 of 3.
            SetCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), set + 1, totalSets);

            UpdateShotPoints(shotPoints);
        }

        public void UpdateShotPoints(IList<int> shotPoints)
        {
            for (int i = 0; i < ShotPoints.Length; i++)
            {
                // Slots beyond the list's end and negative values show "-"; extra list entries
                // beyond the slots are ignored.
                if (i < shotPoints.Count && shotPoints[i] >= 0)
                    ShotPoints[i].text = string.Format("{0}", shotPoints[i]);
                else
                    ShotPoints[i].text = "-";
            }
        }

        public void TriggerEnable()
        {
            uiAnimator.SetTrigger("Enable");
        }

        public void TriggerButtonPress()
        {
            uiAnimator.SetTrigger("ButtonPress");
        }

        public void TriggerDisable()
        {
            uiAnimator.SetTrigger("Disable");
        }

        public void TriggerEnablePanelSets()
        {
            uiAnimator.SetTrigger("EnablePanelSets");
        }

        public void TriggerDisablePanelSets()
        {
            uiAnimator.SetTrigger("DisablePanelSets");
        }
    }
}
