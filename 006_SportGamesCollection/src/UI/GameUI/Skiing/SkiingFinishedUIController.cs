/*
 * Shows the finish overlay: the canvas is enabled and its animator triggered, then it is switched
 * off after two real-time seconds, so a caller yielding on Show waits that long.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Skiing
{
    public class SkiingFinishedUIController : MonoBehaviour
    {
        [Tooltip("FinishUICanvas")]
        public GameObject CanvasRoot;

        public SkiingGeneralUIController GeneralUI;
        public BaseGameLogicModeSkiing GameLogic;

        public IEnumerator Show()
        {
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enabled");
            // Real-time wait, unaffected by Time.timeScale.
            yield return new WaitForSecondsRealtime(2.0f);
            CanvasRoot.SetActive(false);
        }
    }
}
