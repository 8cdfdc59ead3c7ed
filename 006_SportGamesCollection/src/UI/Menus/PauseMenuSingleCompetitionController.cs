/*
 * Shows the single-competition pause screen for one discipline. Open activates only the matching
 * discipline panel and difficulty marker. It then reads the current profile's best result for that
 * discipline and difficulty and prints it. Opening and closing use the same one-second real-time
 * delays as the other pause menus. Besides Continue and returning to the main menu, it offers a
 * restart through the application manager.
 */
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public class PauseMenuSingleCompetitionController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public TextMeshProUGUI BestResult;

        bool isOpen;

        public List<DisciplineData> DiscipleList = new List<DisciplineData>();
        public List<GameObject> Difficulties = new List<GameObject>();

        public IEnumerator Open(DisciplineDescription discipline, DifficultLevel difficult)
        {
            this.Root.SetActive(true);

            this.MenuChange.SetBool("Enable", true);

            // Panels are matched by reference to the description, so only panels sharing that
            // description are shown.
            foreach (DisciplineData data in this.DiscipleList)
            {
                if (data.Description == discipline)
                {
                    data.gameObject.SetActive(true);
                } else
                {
                    data.gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < this.Difficulties.Count; i++)
            {
                // The difficulty's enum value indexes the marker list: a level with value 1 shows
                // only Difficulties[1], and a value outside the list hides them all.
                if (i != (int)difficult)
                {
                    this.Difficulties[i].gameObject.SetActive(false);
                }
                else
                {
                    this.Difficulties[i].gameObject.SetActive(true);
                }
            }

            if (!this.isOpen)
            {
                this.isOpen = true;
            }

            // The current profile is cast to this game's profile type to reach the per-discipline
            // results.
            Profile.Profile profile = ProfileManager.Instance.CurrentProfile as Profile.Profile;

            // Results are keyed by the discipline asset's name together with the difficulty; the
            // second argument is a score object with Score -1.0.
            Profile.Profile.DisciplineScore result = profile.GetBestDisciplineResult(
                new Profile.Profile.DisciplineVariant
                {
                    Difficulty = difficult,
                    DisciplineName = discipline.name
                },
                new Profile.Profile.DisciplineScore
                {
                    Score = -1.0
                });

            // GetScoreString formats the score and placement according to the discipline's score
            // type.
            this.BestResult.text = DisciplineDescription.GetScoreString(result.Score, result.Placement, discipline.ScoreType);

            yield return this.Opening();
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
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            // Unscaled wait, so closing completes while the game is paused.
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

            UIController.Instance.PauseMenuSingleCompetition = this;
        }

        public void GoToMainMenu()
        {
            PersistentApplicationManager.Instance.GoToMainMenuFromPause();
        }

        public void Restart()
        {
            // Restart is offered only on this pause screen.
            PersistentApplicationManager.Instance.StartRestart();
        }

        public void Continue()
        {
            PersistentApplicationManager.Instance.ClosePause();
        }
    }

}
