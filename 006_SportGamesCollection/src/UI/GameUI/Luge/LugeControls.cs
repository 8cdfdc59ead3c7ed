/*
 * Keeps a control-hint canvas active from Awake on and shows or hides it only through the
 * animator's "Enabled" flag.
 */
using UnityEngine;

#pragma warning disable CS0649

namespace SportGamesCollection.UI.GameUI.Luge
{
    public class LugeControls : MonoBehaviour
    {
        public GameObject CanvasRoot;

        private Animator uiAnimator;


        void Awake()
        {
            // The true argument also finds an Animator on inactive children, since the canvas may
            // still be inactive at this point.
            uiAnimator = CanvasRoot.GetComponentInChildren<Animator>(true);
            CanvasRoot.SetActive(true);
        }

        public void EnableControls()
        {
            uiAnimator.SetBool("Enabled", true);
        }

        public void DisableControls()
        {
            uiAnimator.SetBool("Enabled", false);
        }
    }
}
