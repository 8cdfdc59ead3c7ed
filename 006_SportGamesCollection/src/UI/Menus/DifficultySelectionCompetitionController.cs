/*
 * Drives the competition difficulty menu. Open stores the chosen character and team, shows the
 * menu, sets which difficulty buttons can be pressed from the profile's unlock state, and only
 * then listens for the cancel action. Close stops listening and, after a one-second real-time
 * wait, closes the shared background and hides the root. Selecting a button updates the title and
 * an unlock subtitle, starting a game hands over the difficulty, the discipline list, the
 * character and the team, and cancel returns to character and team selection. The component
 * registers itself with the UIController singleton once that exists.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Discipline;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;
using Rewired;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;

namespace SportGamesCollection.UI.Menus
{
    public class DifficultySelectionCompetitionController : DifficultOnSelectReceiver
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;
        /// <summary>
        /// True from opening the shared menu background until closing it, so repeated Open calls
        /// open it once and Closeing closes it only if this menu opened it.
        /// </summary>
        private bool isOpen = false;

        // Custom Rewired GamePlayer based on number of players
        private Rewired.Player rewiredPlayer;

        // HUD:
        public Button Difficulty01Btn;
        public Button Difficulty02Btn;
        public Button Difficulty03Btn;
        public Button Difficulty04Btn;
        public Button Difficulty05Btn;
        public GameObject Subtitle;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI SubtitleText;

        /// <summary>
        /// Written by Open and read by OnStartGame, so a game always starts with the values of the
        /// latest Open.
        /// </summary>
        private int PlayerCharacter;
        private int Team;

        public List<DisciplineDescription> Disciplines = new List<DisciplineDescription>();

        private void GetRewiredPlayer()
        {
            rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            StartCoroutine(ConnectToUIController());
        }

        /// <summary>
        /// Callers yield on this coroutine. The cancel listener is added only after Opening has
        /// finished, so cancel is not handled here during the opening transition.
        /// </summary>
        public IEnumerator Open(int playerCharacter, int team)
        {
            GetRewiredPlayer();

            PlayerCharacter = playerCharacter;
            Team = team;

            Root.SetActive(true);
            MenuChange.SetBool("Enable", true);
            if (!isOpen)
            {
                isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }
            yield return Opening();
            rewiredPlayer.AddInputEventDelegate(OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UICancel");
        }

        /// <summary>
        /// Applies the button unlock state twice, one frame apart. The first pass uses the level
        /// whose unlock was already shown, and the second uses the current unlocked level, so a
        /// level unlocked since the last visit switches its button to interactable while the menu
        /// is visible.
        /// </summary>
        private IEnumerator Opening()
        {
            yield return null;
            Profile.Profile profile = ProfileManager.Instance.CurrentProfile as Profile.Profile;
            // After each switch, Difficulty02Btn to Difficulty05Btn are interactable up to the
            // given level and not above it. For example, Difficult03 leaves 02 and 03 interactable
            // and 04 and 05 not. A value matched by no case leaves the buttons as they were.
            switch (profile.CurrentUnlockedLevelAnimationPlayed)
            {
                case DifficultLevel.Difficult01:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = false;
                    Difficulty03Btn.interactable = false;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult02:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = false;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult03:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult04:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = true;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult05:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = true;
                    Difficulty05Btn.interactable = true;
                    break;
            }

            yield return null;

            switch (profile.CurrentUnlockedLevel)
            {
                case DifficultLevel.Difficult01:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = false;
                    Difficulty03Btn.interactable = false;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult02:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = false;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult03:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = false;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult04:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = true;
                    Difficulty05Btn.interactable = false;
                    break;

                case DifficultLevel.Difficult05:
                    Difficulty02Btn.interactable = true;
                    Difficulty02Btn.interactable = true;
                    Difficulty03Btn.interactable = true;
                    Difficulty04Btn.interactable = true;
                    Difficulty05Btn.interactable = true;
                    break;
            }
            // Marking the current level as shown makes later openings apply the same state in both
            // passes. The save runs only when the marker actually changed.
            if (profile.CurrentUnlockedLevelAnimationPlayed != profile.CurrentUnlockedLevel)
            {
                profile.CurrentUnlockedLevelAnimationPlayed = profile.CurrentUnlockedLevel;
                PersistentApplicationManager.Instance.SaveGame();
            }
            yield return new WaitForSecondsRealtime(1f);
        }

        public void SelectDefaultButton()
        {
            ToSelect.SelectTarget();
        }

        /// <summary>
        /// The cancel listener is removed at once, so cancel is ignored during the closing
        /// animation. The null check covers Close running before any Open has fetched the player.
        /// </summary>
        public IEnumerator Close()
        {
            MenuChange.SetBool("Enable", false);
            if (rewiredPlayer != null)
            {
                rewiredPlayer.RemoveInputEventDelegate(OnBackUpdate);
            }
            yield return Closeing();
        }

        /// <summary>
        /// Waits one second of real time, unaffected by Time.timeScale. It then closes the
        /// background if this menu opened it and deactivates the root.
        /// </summary>
        private IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1f);

            if (isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                isOpen = false;
            }

            Root.SetActive(false);
        }

        /// <summary>
        /// Waits frame by frame until the UIController singleton exists, then registers this menu
        /// in it. It is started from OnEnable, so it runs each time the object is enabled.
        /// </summary>
        private IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.DifficultySelectionCompetition = this;
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            ClickSound.Play();
            GoBack();
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromDifficultySelectionCompetitionToCharacterTeamSelectionSinglePlayer();
        }

        /// <summary>
        /// Shows the translated title of the selected difficulty. The subtitle appears only for the
        /// current unlocked level below Difficult05, which relies on the enum's order. With
        /// Difficult03 unlocked, selecting Difficult03 shows it and selecting Difficult02 hides it;
        /// with Difficult05 unlocked it never shows.
        /// </summary>
        public override void OnSelectDifficult(DifficultData data)
        {
            Title.text = Localizer.Translated(data.Title);
            Subtitle.SetActive(false);

            Profile.Profile currentsProfile = ProfileManager.Instance.CurrentProfile as Profile.Profile;
            if (currentsProfile.CurrentUnlockedLevel == data.Difficult &&
                currentsProfile.CurrentUnlockedLevel < DifficultLevel.Difficult05)
            {
                Subtitle.SetActive(true);
            }
        }

        /// <summary>
        /// Starts the game with the chosen difficulty, this component's Disciplines list, and the
        /// character and team saved by the last Open.
        /// </summary>
        public void OnStartGame(DifficultData data)
        {
            PersistentApplicationManager.Instance.StartSwitchFromDifficultySelectionCompetitionToGame(data.Difficult, Disciplines, PlayerCharacter, Team);
        }
    }
}
