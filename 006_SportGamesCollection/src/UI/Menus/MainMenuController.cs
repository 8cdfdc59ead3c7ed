/*
 * Runs the main menu. Open shows the root, raises the shared background once and sets the Rewired
 * input module to take UI input from every game player. It also invokes the default entry's
 * OnSelectAction directly. After a one-second real-time wait it assigns every joystick to Rewired
 * player 0. Close mirrors this with the same delay before lowering the background and hiding the
 * root. The button handlers either quit or ask the application manager to switch screens, and
 * OnSelect swaps in the localized title and subtitle.
 */
using Rewired;
using SportGamesCollection.UI.RewiredExt;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using VALTERO.Localization;

namespace SportGamesCollection.UI.Menus
{

    public class MainMenuController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Subtitle;

        /// <summary>
        /// Makes repeated Open calls raise the shared background only once, matched by a single
        /// lowering in Closeing.
        /// </summary>
        bool isOpen;

        public IEnumerator Open()
        {
            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            if (!this.isOpen)
            {
                this.isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            if (EventSystem.current != null)
            {
                RewiredStandaloneInputModuleExtended module
                    = EventSystem.current.currentInputModule
                    as RewiredStandaloneInputModuleExtended;

                // Lets input from any game player navigate the main menu.
                module.UseAllRewiredGamePlayers = true;
            }

            // Runs the default entry's select event with null data so it fires before the entry is
            // focused.
            OnSelectAction toSelect = this.ToSelect.Target.GetComponent<OnSelectAction>();

            if (toSelect != null)
            {
                toSelect.OnSelect(null);
            }

            yield return this.Opening();
        }

        IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1.0f);

            // Connect all joysticks to player 0
            Player player = ReInput.players.GetPlayer(0);

            // Passing true to AddController removes each joystick from any other player first, so
            // every pad ends up controlling player 0.
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                player.controllers.AddController(joystick, true);
            }
        }

        public void SelectDefaultButton()
        {
            this.ToSelect.SelectTarget();
        }

        public IEnumerator Close()
        {
            this.MenuChange.SetBool("Enable", false);
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            // Real-time wait, so the fade-out animation plays fully regardless of Time.timeScale.
            yield return new WaitForSecondsRealtime(1.0f);

            if (this.isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                this.isOpen = false;
            }

            this.Root.SetActive(false);
        }

        void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
        }

        IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.MainMenu = this;
        }

        public void OnQuit()
        {
            Application.Quit();
        }

        public void OnMultiplayer()
        {
            PersistentApplicationManager.Instance.StartSwitchFromMainMenuToCharacterTeamSelectionMultiPlayer();
        }

        public void OnCompetition()
        {
            // Opens the same character and team screen as OnSingleCompetition; the flag is true
            // here and false there.
            PersistentApplicationManager.Instance.StartSwitchFromMainMenuToCharacterTeamSelectionSinglePlayer(true);
        }

        public void OnSingleCompetition()
        {
            PersistentApplicationManager.Instance.StartSwitchFromMainMenuToCharacterTeamSelectionSinglePlayer(false);
        }

        public void OnOptions()
        {
            PersistentApplicationManager.Instance.StartSwitchFromMainMenuToOptionsMenu();
        }

        public void OnSelect(string text)
        {
            // Keys are built by prefix: for example, text "Options" looks up UI.Title.Options and
            // UI.Subtitle.Options.
            this.Title.text = Localizer.Translated("UI.Title." + text);
            this.Subtitle.text = Localizer.Translated("UI.Subtitle." + text);
        }
    }
}
