/*
 * Shows a throw's distance for three real-time seconds and then switches its canvas off. The
 * caller can yield on Show to wait for it to finish.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutScoringUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI Meters;

        public IEnumerator Show(int centimeters)
        {
            // For example, 4268 centimetres shows as "42.68m".
            Meters.text = string.Format("{0:F2}m", centimeters / 100.0);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            yield return new WaitForSecondsRealtime(3.0f);

            CanvasRoot.SetActive(false);
        }
    }
}
