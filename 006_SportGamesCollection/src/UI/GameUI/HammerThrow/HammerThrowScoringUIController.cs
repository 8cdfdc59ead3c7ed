/*
 * Coroutine that shows the thrown distance for three real-time seconds and then hides the canvas;
 * the throwing controller yields on it, so the attempt waits until it finishes.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowScoringUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI Meters;

        public IEnumerator Show(int centimeters)
        {
            // Centimeters become meters with two decimals, so 4567 is shown as "45.67m".
            Meters.text = string.Format("{0:F2}m", centimeters / 100.0);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            // Real-time seconds are used so the wait is unaffected by Time.timeScale.
            yield return new WaitForSecondsRealtime(3);
            CanvasRoot.SetActive(false);
        }
    }
}
