/*
 * Drives the on-screen bobsled control hints through one Animator. Awake caches the first Animator
 * under CanvasRoot, including inactive ones, and switches the canvas on, so Awake must have run
 * before any other method is called. Each method only sets the float "Fail" or toggles a bool for
 * the speed, jump and corner-control hints.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Bobsled
{
    public class BobsledControls : MonoBehaviour
    {
        public GameObject CanvasRoot;
        Animator uiAnimator;
        private void Awake()
        {
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);
            CanvasRoot.SetActive(true);
        }



        /// <summary>
        /// Passes the value straight to the animator's "Fail" float without clamping it.
        /// </summary>
        public void SetFailing(float fail)
        {
            uiAnimator.SetFloat("Fail", fail);
        }
        public void EnableSpeed()
        {
            uiAnimator.SetBool("SpeedEnabled", true);
        }
        public void EnableJump()
        {
            uiAnimator.SetBool("JumpEnabled", true);
        }
        public void EnableCornerControls()
        {
            uiAnimator.SetBool("CornerControlsEnabled", true);
        }
        public void DisableSpeed()
        {
            uiAnimator.SetBool("SpeedEnabled", false);
        }
        public void DisableJump()
        {
            uiAnimator.SetBool("JumpEnabled", false);
        }
        public void DisableCornerControls()
        {
            uiAnimator.SetBool("CornerControlsEnabled", false);
        }
    }
}
