/*
 * Shows a jump distance given in centimeters as meters with two decimals for three real-time
 * seconds, then hides the canvas. For example, 4067 is shown as "40.67m"; the caller yields on it
 * to wait until it is gone.
 */
using System.Collections;
using TMPro;
using UnityEngine;

#pragma warning disable 649

namespace SportGamesCollection.UI.GameUI.LongJump
{
    public class LongJumpScoringUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public TextMeshProUGUI Meters;


        public IEnumerator Show(int centimeters)
        {
            Meters.text = $"{centimeters / 100.0:F2}m";
            CanvasRoot.SetActive(true);
            Animator animator = CanvasRoot.GetComponentInChildren<Animator>();
            animator.SetBool("Enable", true);

            yield return new WaitForSecondsRealtime(3);

            CanvasRoot.SetActive(false);
        }
    }
}
