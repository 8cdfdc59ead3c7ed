using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    /// <summary>
    /// Character and team picker for one player. The character comes from the character buttons,
    /// the team from the TeamSelection picker, which player 0 drives; going forward leads to the
    /// competition difficulty screen or to the single event discipline screen.
    /// </summary>
    public class CharacterTeamSelectionSinglePlayerController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;

        public TeamSelection TeamSelection;

        /// <summary>
        /// One entry per character in PersistentApplicationManager.AvailableCharacters, in the same
        /// order; only the chosen one is active.
        /// </summary>
        public List<GameObject> Characters = new List<GameObject>();

        bool isOpen;
        bool isCompetition;
        int currentCharacter;
        Player rewiredPlayer;

        private void GetRewiredPlayer()
        {
            this.rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// The chosen character and team are kept from the last visit.
        /// </summary>
        public IEnumerator Open(bool isCompetition)
        {
            this.isCompetition = isCompetition;
            yield return this.Show();
        }

        /// <summary>
        /// Shows the screen again as it was left, after the player chose not to leave it.
        /// </summary>
        public IEnumerator Resume()
        {
            yield return this.Show();
        }

        /// <summary>
        /// Activating the root restarts the team picker (TeamSelection starts on enable). The back
        /// handler is added only after the opening delay, and Close removes it.
        /// </summary>
        IEnumerator Show()
        {
            this.GetRewiredPlayer();

            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            if (!this.isOpen)
            {
                this.isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            this.UpdateCharacters();

            yield return this.Opening();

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
        }

        IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.CharacterTeamSelectionSinglePlayer = this;
        }

        public void SelectCharacter(int character)
        {
            this.currentCharacter = character;
            this.UpdateCharacters();
        }

        void UpdateCharacters()
        {
            for (int i = 0; i < this.Characters.Count; i++)
            {
                this.Characters[i].SetActive(i == this.currentCharacter);
            }
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            this.ClickSound.Play();
            this.GoBack();
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromCharacterTeamSelectionSinglePlayerToMainMenu();
        }

        /// <summary>
        /// Ends the team picker, which keeps its team reserved, and hands character and team on.
        /// </summary>
        public void GoForward()
        {
            this.ClickSound.Play();

            this.TeamSelection.TeamSelected = true;
            this.TeamSelection.FinishSelection();
            int team = this.TeamSelection.CurrentSelection;

            if (this.isCompetition)
            {
                PersistentApplicationManager.Instance.StartSwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionCompetition(this.currentCharacter, team);
            }
            else
            {
                PersistentApplicationManager.Instance.StartSwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionSingleCompetition(this.currentCharacter, team);
            }
        }
    }
}
