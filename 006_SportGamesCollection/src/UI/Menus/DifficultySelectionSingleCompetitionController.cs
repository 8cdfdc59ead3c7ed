/*
 * Drives the difficulty menu for one discipline in single competition. Open stores the character
 * and team, shows only the panel of the chosen discipline, and fills five labels with the
 * profile's best result per difficulty. After a one-second real-time wait it adds the cancel
 * listener. Close removes that listener and hides the root after another second. Each of the five
 * difficulty handlers starts the game at a fixed level, and cancel returns to discipline
 * selection; both pass on the stored character and team. It registers itself with the UIController
 * singleton once that exists.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Discipline;
using SportGamesCollection.Localization;
using SportGamesCollection.Profile;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using Rewired;

namespace SportGamesCollection.UI.Menus
{
    public class DifficultySelectionSingleCompetitionController : MonoBehaviour
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;
        /// <summary>
        /// True from opening the shared background until Closeing closes it, so the background is
        /// opened and closed once per cycle.
        /// </summary>
        private bool isOpen = false;

        // Custom Rewired GamePlayer based on number of players
        private Rewired.Player rewiredPlayer;

        // HUD:
        public List<DisciplineData> Disciplines = new List<DisciplineData>();

        public TextMeshProUGUI Difficulty01Text;
        public TextMeshProUGUI Difficulty02Text;
        public TextMeshProUGUI Difficulty03Text;
        public TextMeshProUGUI Difficulty04Text;
        public TextMeshProUGUI Difficulty05Text;

        // Settings:
        private int playerCharacter;
        private int team;

        private void GetRewiredPlayer()
        {
            rewiredPlayer = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            StartCoroutine(ConnectToUIController());
        }

        /// <summary>
        /// Waits each frame until the UIController singleton exists, then registers this menu in
        /// it; this runs on every OnEnable.
        /// </summary>
        private IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.DifficultySelectionSingleCompetition = this;
        }

        public IEnumerator Open(DisciplineDescription discipline, int playerCharacter, int team)
        {
            GetRewiredPlayer();
            Root.SetActive(true);

            this.playerCharacter = playerCharacter;
            this.team = team;

            MenuChange.SetBool("Enable", true);
            if (!isOpen)
            {
                isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            // Activates only the DisciplineData entries whose Description is the given discipline
            // and deactivates all others, so the panel matches the discipline of this call.
            foreach (DisciplineData data in Disciplines)
            {
                if (data.Description == discipline)
                {
                    data.gameObject.SetActive(true);
                }
                else
                {
                    data.gameObject.SetActive(false);
                }
            }

            Profile.Profile profile = ProfileManager.Instance.CurrentProfile as Profile.Profile;

            // Looks up the profile's best result for each of the five difficulties, keyed by the
            // discipline's name. Each lookup passes a DisciplineScore with Score -1 as its second
            // argument.
            Profile.Profile.DisciplineScore bestScore1 =
                profile.GetBestDisciplineResult(
                    new Profile.Profile.DisciplineVariant
                    { DisciplineName = discipline.name, Difficulty = GameLogic.DifficultLevel.Difficult01 },
                new Profile.Profile.DisciplineScore() { Score = -1 });
            Profile.Profile.DisciplineScore bestScore2 =
                profile.GetBestDisciplineResult(
                    new Profile.Profile.DisciplineVariant
                    { DisciplineName = discipline.name, Difficulty = GameLogic.DifficultLevel.Difficult02 },
                new Profile.Profile.DisciplineScore() { Score = -1 });
            Profile.Profile.DisciplineScore bestScore3 =
                profile.GetBestDisciplineResult(
                    new Profile.Profile.DisciplineVariant
                    { DisciplineName = discipline.name, Difficulty = GameLogic.DifficultLevel.Difficult03 },
                new Profile.Profile.DisciplineScore() { Score = -1 });
            Profile.Profile.DisciplineScore bestScore4 =
                profile.GetBestDisciplineResult(
                    new Profile.Profile.DisciplineVariant
                    { DisciplineName = discipline.name, Difficulty = GameLogic.DifficultLevel.Difficult04 },
                new Profile.Profile.DisciplineScore() { Score = -1 });
            Profile.Profile.DisciplineScore bestScore5 =
                profile.GetBestDisciplineResult(
                    new Profile.Profile.DisciplineVariant
                    { DisciplineName = discipline.name, Difficulty = GameLogic.DifficultLevel.Difficult05 },
                new Profile.Profile.DisciplineScore() { Score = -1 });

            // Each label formats score and placement with the discipline's score type, so label N
            // shows the result for Difficult0N.
            Difficulty01Text.text = DisciplineDescription.GetScoreString(bestScore1.Score, bestScore1.Placement, discipline.ScoreType);
            Difficulty02Text.text = DisciplineDescription.GetScoreString(bestScore2.Score, bestScore2.Placement, discipline.ScoreType);
            Difficulty03Text.text = DisciplineDescription.GetScoreString(bestScore3.Score, bestScore3.Placement, discipline.ScoreType);
            Difficulty04Text.text = DisciplineDescription.GetScoreString(bestScore4.Score, bestScore4.Placement, discipline.ScoreType);
            Difficulty05Text.text = DisciplineDescription.GetScoreString(bestScore5.Score, bestScore5.Placement, discipline.ScoreType);

            // The cancel listener is added only after the opening wait, so cancel is not handled
            // during the transition.
            yield return Opening();
            rewiredPlayer.AddInputEventDelegate(OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UICancel");
        }

        private IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        public void SelectDefaultButton()
        {
            ToSelect.SelectTarget();
        }

        /// <summary>
        /// Removes the cancel listener at once. rewiredPlayer is set only by Open, so Close expects
        /// Open to have run first.
        /// </summary>
        public IEnumerator Close()
        {
            MenuChange.SetBool("Enable", false);
            rewiredPlayer.RemoveInputEventDelegate(OnBackUpdate);
            yield return Closeing();
        }

        /// <summary>
        /// After one real-time second, closes the background if this menu opened it, then hides the
        /// root.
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

        public void OnBackUpdate(InputActionEventData data)
        {
            ClickSound.Play();
            GoBack();
        }

        /// <summary>
        /// Hands the stored character and team on to the switch back to discipline selection.
        /// </summary>
        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromDifficultySelectionToDisciplineSelectionSingleCompetition(playerCharacter, team);
        }

        /// <summary>
        /// Each of these five button handlers starts the game at its fixed difficulty with the
        /// character and team from the last Open.
        /// </summary>
        public void OnDifficult1()
        {
            PersistentApplicationManager.Instance.StartSwitchDifficultySelectionSingleCompetitionToGame(GameLogic.DifficultLevel.Difficult01, playerCharacter, team);
        }

        public void OnDifficult2()
        {
            PersistentApplicationManager.Instance.StartSwitchDifficultySelectionSingleCompetitionToGame(GameLogic.DifficultLevel.Difficult02, playerCharacter, team);
        }

        public void OnDifficult3()
        {
            PersistentApplicationManager.Instance.StartSwitchDifficultySelectionSingleCompetitionToGame(GameLogic.DifficultLevel.Difficult03, playerCharacter, team);
        }

        public void OnDifficult4()
        {
            PersistentApplicationManager.Instance.StartSwitchDifficultySelectionSingleCompetitionToGame(GameLogic.DifficultLevel.Difficult04, playerCharacter, team);
        }

        public void OnDifficult5()
        {
            PersistentApplicationManager.Instance.StartSwitchDifficultySelectionSingleCompetitionToGame(GameLogic.DifficultLevel.Difficult05, playerCharacter, team);
        }
    }
}
