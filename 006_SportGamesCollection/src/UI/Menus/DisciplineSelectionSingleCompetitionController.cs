/*
 * Drives the discipline picker for a single competition. Open first pre-selects a discipline
 * button: either the one matching the discipline passed in, or the default target. It then stores
 * the character and team, shows the root and raises the shared menu background once. After a
 * one-second real-time wait it starts listening for the cancel button on Rewired player 0. Close
 * clears the animator's Enable flag and drops that listener, then after another second lowers the
 * background and hides the root. SelectCourse hands the chosen discipline, with the stored
 * character and team, to the application manager.
 */
using Rewired;
using SportGamesCollection.Discipline;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using VALTERO.Localization;

namespace SportGamesCollection.UI.Menus
{

    public class DisciplineSelectionSingleCompetitionController : DisciplineOnSelectReceiver
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public TextMeshProUGUI Title;
        public AudioSource ClickSound;

        /// <summary>
        /// Guards the shared background counter: Open raises it only on the first call without a
        /// matching Close, and Closeing lowers it once.
        /// </summary>
        bool isOpen;
        int playerCharacter;
        int team;
        Player rewiredPlayer;

        public List<DisciplineOnSelect> Disciplines = new List<DisciplineOnSelect>();
        /// <summary>
        /// Set by Open when a button matches the given discipline, so SelectDefaultButton can focus
        /// it; null means the default target is used instead.
        /// </summary>
        GameObject buttonToSelect;

        private void GetRewiredPlayer()
        {
            this.rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
        }

        public IEnumerator Open(int playerCharacter, int team, DisciplineDescription discipline)
        {
            // Cleared first so a button remembered by an earlier Open is not reused when this call
            // finds no match.
            this.buttonToSelect = null;

            if (discipline != null)
            {
                foreach (DisciplineOnSelect onSelect in this.Disciplines)
                {
                    if (onSelect.Discipline.Description == discipline)
                    {
                        // Calling OnSelect with null event data runs that button's selection
                        // handling directly, before the EventSystem focuses anything.
                        onSelect.OnSelect(null);
                        this.buttonToSelect = onSelect.gameObject;
                        break;
                    }
                }
            } else
            {
                // With no discipline given, the default target's DisciplineOnSelect, if it has
                // one, is selected the same way.
                DisciplineOnSelect select = this.ToSelect.Target.GetComponent<DisciplineOnSelect>();

                if (select != null)
                {
                    select.OnSelect(null);
                }
            }

            this.GetRewiredPlayer();

            this.playerCharacter = playerCharacter;
            this.team = team;

            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            if (!this.isOpen)
            {
                this.isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            // The cancel delegate is added only after the one-second opening wait, so a cancel
            // press during the transition does not trigger GoBack.
            yield return this.Opening();

            this.rewiredPlayer.AddInputEventDelegate(this.OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UICancel");
        }

        IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1.0f);
        }

        public void SelectDefaultButton()
        {
            // Focuses the remembered discipline button when Open found one; otherwise the
            // configured default target. Nothing is focused if there is no current EventSystem.
            if (this.buttonToSelect == null)
            {
                this.ToSelect.SelectTarget();
            } else
            {
                EventSystem eventSystem = EventSystem.current;

                if (eventSystem != null)
                {
                    eventSystem.SetSelectedGameObject(this.buttonToSelect);
                }
            }
        }

        public IEnumerator Close()
        {
            this.MenuChange.SetBool("Enable", false);
            // Removes the delegate added at the end of Open, so cancel stops acting once closing
            // begins.
            this.rewiredPlayer.RemoveInputEventDelegate(this.OnBackUpdate);
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the close animation gets its full
            // second even when the game is paused.
            yield return new WaitForSecondsRealtime(1.0f);

            if (this.isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                this.isOpen = false;
            }

            this.Root.SetActive(false);
        }

        IEnumerator ConnectToUIController()
        {
            // Polls once per frame until the UIController singleton exists and then registers this
            // menu, so it does not matter which object is enabled first.
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.DisciplineSelectionSingleCompetition = this;
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            this.ClickSound.Play();
            this.GoBack();
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromDisciplineSelectionSingleCompetitionToCharacterTeamSelectionSinglePlayer();
        }

        public void SelectCourse(DisciplineDescription discipline)
        {
            PersistentApplicationManager.Instance.SetSingleCompetition(discipline, this.playerCharacter, this.team);
        }

        /// <summary>
        /// Replaces the title with the localized title of the discipline just selected.
        /// </summary>
        public override void OnSelectDiscipline(DisciplineData data)
        {
            this.Title.text = Localizer.Translated(data.Description.Title);
        }
    }
}
