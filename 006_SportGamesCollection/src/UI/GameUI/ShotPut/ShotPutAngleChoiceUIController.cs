/*
 * Shows the shot put angle picker. Show activates the canvas and its animation, UpdateAngle moves
 * the slider and prints the angle, and Hide animates out and then deactivates the canvas after two
 * real-time seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.ShotPut {

    public class ShotPutAngleChoiceUIController : MonoBehaviour {
        public GameObject CanvasRoot;
        public Slider AngleArrow;
        public TextMeshProUGUI AngleText;
        public float AngleArrowMinRotation;
        public float AngleArrowMaxRotation = 90.0f;

        public void Show() {
            this.CanvasRoot.SetActive(true);
            this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
        }

        public void Hide() {
            this.StartCoroutine(this.HideRoutine(foul: false));
        }

        /// <summary>
        /// The slider takes the normalized value while the label shows the actual angle to one
        /// decimal, so 42.37 appears as 42.4°.
        /// </summary>
        public void UpdateAngle(float normalizedAngle, float actualAngle) {
            this.AngleArrow.value = normalizedAngle;
            this.AngleText.text = string.Format("{0:F1}°", actualAngle);
        }

        private IEnumerator HideRoutine(bool foul) {
            this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);

            // This is a real-time wait, so the delay holds whatever the game time scale is.
            yield return new WaitForSecondsRealtime(2.0f);

            this.CanvasRoot.SetActive(false);
        }
    }

}
