/*
 * Shows one shot's points on its own canvas and sets the animator's Enable flag. After three
 * real-time seconds it hides the canvas, so callers that yield on Show resume then.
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
    public class ArcheryScoringUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public ArcheryUIController ArcheryUIController;
        public TextMeshProUGUI Points;

        public IEnumerator Show(int points)
        {
            Points.text = string.Format("{0}", points);
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            yield return new WaitForSecondsRealtime(3);
            CanvasRoot.SetActive(false);
        }
    }
}
