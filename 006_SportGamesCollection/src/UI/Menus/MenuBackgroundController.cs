/*
 * Keeps the shared menu background visible while at least one menu holds it open. Each Open adds
 * one to a counter, each Close removes one, and the root is shown only while the count is above
 * zero.
 */
using System.Collections;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{

    public class MenuBackgroundController : MonoBehaviour
    {
        public GameObject Root;
        int openCount;

        public void Open()
        {
            ++this.openCount;
            this.SetVisibility();
        }

        public void Close()
        {
            --this.openCount;

            // Clamped at zero: from 0, an extra Close gives -1, which is reset to 0, so the next
            // Open (count 1) still shows the background.
            if (this.openCount < 0)
            {
                this.openCount = 0;
            }

            SetVisibility();
        }

        void SetVisibility()
        {
            if (openCount > 0)
            {
                this.Root.SetActive(true);
            } else
            {
                this.Root.SetActive(false);
            }
        }

        private void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
        }

        IEnumerator ConnectToUIController()
        {
            while(UIController.Instance == null)
            {
                yield return null;
            }

            // Registers with UIController once the singleton exists, which is how the menus reach
            // this object.
            UIController.Instance.MenuBackground = this;
        }
    }

}
