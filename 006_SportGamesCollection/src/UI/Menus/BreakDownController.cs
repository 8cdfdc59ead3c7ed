using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    /// <summary>
    /// Standings shown after each discipline of a competition or multiplayer run: the points table
    /// plus the progress of each discipline in the playlist, filled as the pause screens do.
    /// </summary>
    public class BreakDownController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;

        bool isOpen;

        public List<ScoreRow> ScoreRows = new List<ScoreRow>();

        public List<Animator> DisciplineList = new List<Animator>();

        /// <summary>
        /// The caller only turns the event system on, so the default button is selected here once
        /// the opening delay is over.
        /// </summary>
        public IEnumerator Open(BreakDownData data, List<DisciplineDescription> disciplines, int currentDiscipline)
        {
            this.Root.SetActive(true);

            this.MenuChange.SetBool("Enable", true);

            // Every row is hidden first, so rows beyond the current player count stay hidden.
            foreach (ScoreRow row in ScoreRows)
            {
                row.DisableRow();
            }

            // The rows arrive sorted by standing; human players' rows are highlighted.
            for (int i = 0; i < this.ScoreRows.Count && i < data.Rows.Count; i++)
            {
                ScoreRow row = this.ScoreRows[i];
                BreakDownData.BreakDownRow rowData = data.Rows[i];
                row.EnableRow(!rowData.Player.IsComputer, rowData);
            }

            for (int i = 0; i < this.DisciplineList.Count; i++)
            {
                Animator animator = this.DisciplineList[i];

                // Clears every discipline flag so a reused Animator shows only the one set below.
                animator.SetBool("JavalinThrow", false);
                animator.SetBool("HammerThrow", false);
                animator.SetBool("ShotPut", false);
                animator.SetBool("Archery", false);
                animator.SetBool("100Metres", false);
                animator.SetBool("400MetresHurdles", false);
                animator.SetBool("800Metres", false);
                animator.SetBool("4x100MetresRelay", false);
                animator.SetBool("LongJump", false);
                animator.SetBool("HighJump", false);
                animator.SetBool("PoleVault", false);
                animator.SetBool("Weightlifting", false);

                if (i < disciplines.Count)
                {
                    animator.SetBool(disciplines[i].AnimationName, true);
                    // PlaylistProcess is 0 for finished, 1 for current and 2 for upcoming. The
                    // breakdown opens before the index moves on, so the current slot is the
                    // discipline just played.
                    if (i == currentDiscipline) {
                        animator.SetInteger("PlaylistProcess", 1);
                    } else if (i < currentDiscipline) {
                        animator.SetInteger("PlaylistProcess", 0);
                    } else {
                        animator.SetInteger("PlaylistProcess", 2);
                    }
                } else
                {
                    // Slots with no discipline in the playlist get the Normal trigger.
                    animator.SetTrigger("Normal");
                }
            }

            this.isOpen = true;

            yield return this.Opening();
        }

        /// <summary>
        /// Shows the screen again with what the last Open filled in, after the player chose to
        /// stay instead of leaving for the main menu.
        /// </summary>
        public IEnumerator ReOpen()
        {
            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);
            this.isOpen = true;

            yield return this.Opening();
        }

        IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1.0f);
            this.SelectDefaultButton();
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
            yield return new WaitForSecondsRealtime(1.0f);

            if (this.isOpen)
            {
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

            UIController.Instance.BreakDown = this;
        }

        public void GoToMainMenu()
        {
            PersistentApplicationManager.Instance.GotoMainMenuFromBreakDown();
        }

        public void Continue()
        {
            PersistentApplicationManager.Instance.CloseBreakDown();
        }
    }
}
