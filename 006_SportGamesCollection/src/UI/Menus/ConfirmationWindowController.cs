using Rewired;
using System.Collections;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.Menus
{
    /// <summary>
    /// Yes/no question over the current screen. The caller opens it with a title and subtitle key,
    /// waits while IsOpen, then reads the answer from BackVal: true for yes, false for no or back.
    /// </summary>
    public class ConfirmationWindowController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Subtitle;

        bool isOpen;
        bool backVal;
        Player rewiredPlayer;

        /// <summary>
        /// Stays true until the closing animation has finished, so a caller waiting on it moves on
        /// only once the window is gone.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
        }

        /// <summary>
        /// The answer given: true for yes. Every Open resets it to no.
        /// </summary>
        public bool BackVal
        {
            get
            {
                return this.backVal;
            }
        }

        private void GetRewiredPlayer()
        {
            this.rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// The caller does not select a button after opening, so the window selects its own
        /// default once the opening delay is over.
        /// </summary>
        public IEnumerator Open(string titleKey, string subtitleKey)
        {
            this.GetRewiredPlayer();

            this.backVal = false;
            this.isOpen = true;

            this.Title.text = Localizer.Translated(titleKey);
            this.Subtitle.text = Localizer.Translated(subtitleKey);

            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            yield return this.Opening();

            this.SelectDefaultButton();
            this.rewiredPlayer.AddInputEventDelegate(this.OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UICancel");
        }

        IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1.0f);
        }

        public void SelectDefaultButton()
        {
            this.ToSelect.SelectTarget();
        }

        public IEnumerator Close()
        {
            this.MenuChange.SetBool("Enable", false);
            if (this.rewiredPlayer != null)
            {
                this.rewiredPlayer.RemoveInputEventDelegate(this.OnBackUpdate);
            }
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1.0f);

            this.Root.SetActive(false);
            this.isOpen = false;
        }

        private void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
        }

        IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.ConfirmationWindow = this;
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            this.ClickSound.Play();
            this.No();
        }

        public void Yes()
        {
            this.Answer(true);
        }

        public void No()
        {
            this.Answer(false);
        }

        /// <summary>
        /// The answer is stored before the close starts, so it is ready when IsOpen turns false.
        /// </summary>
        void Answer(bool value)
        {
            this.backVal = value;
            PersistentApplicationManager.Instance.StartCloseConfirmation();
        }
    }
}
