/*
 * Runs the options menu with music and effects volume sliders backed by the AudioOptions
 * singleton. Open loads the stored volumes into the sliders, shows the root and raises the shared
 * background once. After a one-second real-time wait it binds cancel to going back and an
 * alternative button to resetting both volumes. Moving a slider writes its value straight to
 * AudioOptions. Close removes both input delegates and saves the audio options before the closing
 * delay hides the menu.
 */
using Rewired;
using SportGamesCollection.Audio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.Menus
{
    public class OptionsMenuController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;

        public AudioSource ClickSound;

        public SelectionTarget ToSelect;

        public Slider MusicSlider;
        public Slider EffectsSlider;

        bool isOpen;
        Player rewiredPlayer;

        private void GetRewiredPlayer()
        {
            this.rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        public IEnumerator Open()
        {
            
            // The OnEnable listeners may already be attached, so these assignments can write the
            // loaded values back into AudioOptions unchanged.
            this.MusicSlider.value = AudioOptions.Instance.GetMusicVolume();
            this.EffectsSlider.value = AudioOptions.Instance.GetSFXVolume();

            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            if (!this.isOpen)
            {
                this.isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            this.GetRewiredPlayer();

            yield return this.Opening();

            // Bound only after the opening wait; both handlers fire on button release rather than
            // press.
            this.rewiredPlayer.AddInputEventDelegate(this.OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "UICancel");
            this.rewiredPlayer.AddInputEventDelegate(this.OnResetUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "UIAlternativButton1");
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
            this.rewiredPlayer.RemoveInputEventDelegate(this.OnBackUpdate);
            this.rewiredPlayer.RemoveInputEventDelegate(this.OnResetUpdate);
            // Saved on every Close, so volume changes made by slider or reset persist when the
            // menu is left.
            AudioOptions.Instance.SaveAudioOptions();
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1.0f);

            if (this.isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                this.isOpen = false;
            }

            this.Root.SetActive(false);
        }

        private void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
            // The listeners ignore the float argument and reread the slider value in the handlers.
            this.MusicSlider.onValueChanged.AddListener(a => this.OnMusicChanged());
            this.EffectsSlider.onValueChanged.AddListener(a => this.OnSFXChanged());
        }

        IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.OptionsMenu = this;
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            this.ClickSound.Play();
            this.GoBack();
        }

        public void Reset()
        {
            // Restores both volumes to 1.0. The explicit calls push the values to AudioOptions
            // even when a slider already stood at 1.0, where no change event would fire.
            this.MusicSlider.value = 1.0f;
            this.EffectsSlider.value = 1.0f;
            OnMusicChanged();
            OnSFXChanged();
        }

        public void OnResetUpdate(InputActionEventData data)
        {
            this.ClickSound.Play();
            // Reset is reached here from the input delegate added in Open.
            this.Reset();
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromOptionsMenuToMainMenu();
        }

        public void OnMusicChanged()
        {
            AudioOptions.Instance.SetMusicVolume(this.MusicSlider.value);
        }

        public void OnSFXChanged()
        {
            AudioOptions.Instance.SetSFXVolume(this.EffectsSlider.value);
        }
    }
}
