/*
 * Shows a jump result in metres for three real seconds: 250 centimetres appears as "2.50m" while
 * the canvas is active with its animator's Enable flag set, then the canvas is hidden again.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.HighJump {
    public class HighJumpScoringUIController : MonoBehaviour {
        public GameObject CanvasRoot;

        public TextMeshProUGUI Meters;

        public IEnumerator Show(int centimeters) {
            Meters.text = $"{(double)centimeters / 100.0:F2}m";
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            yield return new WaitForSecondsRealtime(3f);

            CanvasRoot.SetActive(false);
            yield break;
        }
    }
}
