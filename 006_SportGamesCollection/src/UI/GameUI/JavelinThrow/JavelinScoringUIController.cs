/*
 * Shows one throw's distance, converting centimetres to metres with two decimals (5012 becomes
 * "50.12m"). It keeps the canvas up for three realtime seconds and then deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinScoringUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;

        public TextMeshProUGUI Meters;

        public IEnumerator Show(int centimeters)
        {
            Meters.text = string.Format("{0:F2}m", centimeters / 100.0);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            yield return new WaitForSecondsRealtime(3.0f);
            CanvasRoot.SetActive(false);
        }
    }
}
