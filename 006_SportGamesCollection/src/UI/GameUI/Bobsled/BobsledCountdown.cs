/*
 * Controls the start countdown graphic through an Animator cached in Awake. Show activates the
 * canvas, sets "Enable" and clears "AutoDisable", then yields one frame. Three, Two, One and Go
 * each fire a trigger and leave the timing to the caller. Hide fires "Disable".
 */
using System.Collections;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Bobsled
{
    public class BobsledCountdown : MonoBehaviour
    {
        public GameObject CanvasRoot;
        Animator uiAnimator;
        private void Awake()
        {
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);
            CanvasRoot.SetActive(true);
        }

        public IEnumerator Show()
        {
            CanvasRoot.SetActive(true);
            // Looks up the Animator again among active children; by this point the canvas has just
            // been activated.
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("AutoDisable", false);
            yield return null;
        }
        public void Go()
        {
            uiAnimator.SetTrigger("Go");
        }
        public void One()
        {
            uiAnimator.SetTrigger("One");
        }
        public void Two()
        {
            uiAnimator.SetTrigger("Two");
        }
        public void Three()
        {
            uiAnimator.SetTrigger("Three");
        }
        public void Hide()
        {
            uiAnimator.SetTrigger("Disable");
        }
    }
}
