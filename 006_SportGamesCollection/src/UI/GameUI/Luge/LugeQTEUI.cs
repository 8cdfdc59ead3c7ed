/*
 * Shows a quick-time-event gauge whose timing value is forwarded to the animator. Hide plays a
 * foul or success trigger, then deactivates the canvas 0.5 scaled seconds later. Show cancels a
 * pending hide so a quick re-show stays visible.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable CS0649

namespace SportGamesCollection.UI.GameUI.Luge
{
    public class LugeQTEUI : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public Animator Animator;



        void Awake()
        {
            CanvasRoot.SetActive(false);
        }

        public void Show()
        {
            // Without this, a hide routine still waiting from an earlier Hide would deactivate the
            // freshly shown canvas.
            StopAllCoroutines();
            CanvasRoot.SetActive(true);
            Animator.SetBool("Enabled", true);
        }

        public void UpdateTiming(float timing)
        {
            Animator.SetFloat("ThrowPoint", timing);
        }

        public void Hide(bool foul)
        {
            Animator.SetBool("Enabled", false);
            if (foul)
            {
                Animator.SetTrigger("Foul");
            }
            else
            {
                Animator.SetTrigger("QuickTimeEvent");
            }

            StartCoroutine(HideRoutine());
        }

        private IEnumerator HideRoutine()
        {
            // Scaled-time wait, so it runs longer in slow motion and never completes while
            // Time.timeScale is 0.
            yield return new WaitForSeconds(0.5f);
            CanvasRoot.SetActive(false);
        }
    }
}
