/*
 * Runs whole competitions through the menus, using the persistent application manager. Four
 * players race over two dash disciplines, a heat and a final, with Steam cloud saves in a temp
 * folder so a later session can resume. Session sets up one launch: a fresh engine, Steam with
 * cloud, four Rewired players, the UI and splash scenes, the debug achievement backend and the
 * wood-cup asset. It then brings the game to the main menu. The first test leaves after the heat,
 * resumes, wins the cup and unlocks the next difficulty; the second loses the competition and gets
 * neither.
 */
using System.Linq;
using SportGamesCollection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using SportGamesCollection.UI.Menus;
using UnityEngine;
using VALTERO.Achievements;
using Xunit;
using SaveProfile = SportGamesCollection.Profile.Profile;

namespace Tests.Session
{
    // 006 PersistentApplicationManager: a competition over two disciplines, left after the first and
    // continued in a later session, to its cup.
    public class CompetitionTests
    {
        static PersistentApplicationManager Session(string folder)
        {
            Fresh.Start();
            SessionHost.SteamWithCloud(folder);
            SessionHost.Rewired(4);
            // The heat and the final, in play order, make up the competition.
            var heats = new[] { DashScene.Description("DashHeat"), DashScene.Description("DashFinal") };
            SessionHost.UiScene(ui => ui.DifficultySelectionCompetition.Disciplines.AddRange(heats));
            SessionHost.SplashScene();
            var session = SessionHost.Start();
            DashScene.Athletes(session.AvailableCharacters[0], heats);
            Achievements.Instance = new VALTERO.Achievements.DebugBackend.AchievementHandler("achievements");
            Achievements.Instance.Initialize();
            // The cup achievement is set on the common unlocker before start-up completes and
            // before any menu is used.
            var cups = (CommonAchievementUnlocker)CommonAchievementUnlocker.Instance;
            cups.WoodCupWinner = AchievementTests.Asset("WoodCup");
            SessionHost.UntilStarted();
            SessionHost.ToMainMenu();
            return session;
        }

        /// <summary>
        /// Read on every access, since each session loads its own current profile.
        /// </summary>
        static SaveProfile Profile => (SaveProfile)ProfileManager.Instance.CurrentProfile;

        /// <summary>
        /// Checks 4 rows, each with one point entry per discipline played, sums in descending order
        /// and row 0 ranked first. It also checks that the break-down screen's top row shows that
        /// same sum and name.
        /// </summary>
        static void AssertStandings(BreakDownData standings, int played)
        {
            Assert.Equal(4, standings.Rows.Count);
            Assert.All(standings.Rows, r => Assert.Equal(played, r.Points.Count));
            var sums = standings.Rows.Select(r => r.GetSum()).ToArray();
            // A match with its own descending sort means the rows are ordered best first; equal
            // sums may come in any order.
            Assert.Equal(sums.OrderByDescending(s => s), sums);
            Assert.Equal(1, standings.Rows[0].Rank);
            var shown = UIController.Instance.BreakDown.ScoreRows[0];
            Assert.Equal(sums[0].ToString(), shown.ScoreSumText.text);
            Assert.Equal(standings.Rows[0].Player.Name, shown.PlayerNameText.text);
        }

        [Fact]
        public void ACompetitionIsLeftAfterItsFirstDisciplineAndWonInALaterSession()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Session(folder);
                var ui = UIController.Instance;
                ui.MainMenu.OnCompetition();
                SessionHost.StepFor(2.5f);
                ui.CharacterTeamSelectionSinglePlayer.GoForward();
                SessionHost.StepFor(2.5f);
                Assert.True(ui.DifficultySelectionCompetition.Root.activeSelf);
                Assert.False(ui.DifficultySelectionCompetition.Difficulty02Btn.interactable); // only the first is unlocked
                // A fresh DifficultData component is handed to OnStartGame to start the
                // competition.
                ui.DifficultySelectionCompetition.OnStartGame(new GameObject("Wood").AddComponent<DifficultData>());
                // Races until the break-down screen becomes active.
                DashScene.Race(1, () => ui.BreakDown.Root.activeSelf);
                SessionHost.StepFor(3f);
                AssertStandings(Profile.LastBreakDownData, 1);
                Assert.Equal("P1", Profile.LastBreakDownData.Rows[0].Player.Name);

                ui.BreakDown.GoToMainMenu();
                SessionHost.StepFor(2.5f);
                // Leaving mid-competition asks for confirmation. After Yes the standings survive
                // into the next session, as the resume below shows.
                Assert.True(ui.ConfirmationWindow.IsOpen);
                ui.ConfirmationWindow.Yes();
                SessionHost.StepFor(4f);
                Assert.True(ui.MainMenu.Root.activeSelf);

                // Later: the saved standings are offered and the competition goes on with the final.
                Session(folder);
                ui = UIController.Instance;
                // A single point entry: only the heat was played.
                Assert.Single(Profile.LastBreakDownData.Rows[0].Points);
                ui.MainMenu.OnCompetition();
                SessionHost.StepFor(2.5f);
                // The confirmation now offers the saved standings; Yes continues with the final.
                Assert.True(ui.ConfirmationWindow.IsOpen);
                ui.ConfirmationWindow.Yes();
                var final = DashScene.Race(1, () => ui.BreakDown.Root.activeSelf);
                Assert.Equal("DashFinal", DashScene.RaceScene);
                // A master achievement is checked against the final's records, not the heat's.
                var won = new DisciplineResult(DisciplineResult.DisciplineResultSortType.LowIsBest);
                won.AddPlayerScore(final.PlayerStates[0].Description, 10, false);
                // Records best results for DashHeat on all five difficulties, 01 to 05, and none
                // for DashFinal.
                for (var level = DifficultLevel.Difficult01; level <= DifficultLevel.Difficult05; level++)
                    Profile.SetBestDisciplineResult(new SaveProfile.DisciplineVariant { DisciplineName = "DashHeat", Difficulty = level }, new SaveProfile.DisciplineScore { Score = 12 });
                PersistentApplicationManager.CheckMasterAchievementUnlock(won, AchievementTests.Asset("Master"), final);
                Assert.DoesNotContain("Master", AchievementTests.Unlocked());
                SessionHost.StepFor(3f);
                AssertStandings(Profile.LastBreakDownData, 2);
                // After both disciplines the leader is the human player, not a computer.
                Assert.False(Profile.LastBreakDownData.Rows[0].Player.IsComputer);

                ui.BreakDown.Continue();
                SessionHost.StepFor(4f);
                // Continuing after the final clears the saved standings, unlocks Difficult02,
                // grants the wood cup and shows the cutscene.
                Assert.Null(Profile.LastBreakDownData);
                Assert.Equal(DifficultLevel.Difficult02, Profile.CurrentUnlockedLevel);
                Assert.Contains("WoodCup", AchievementTests.Unlocked());
                Assert.True(ui.Cutscene.Root.activeSelf);

                // The next competition may be played on the difficulty just unlocked.
                PersistentApplicationManager.Instance.StartCloseCutscene();
                SessionHost.StepFor(3f);
                ui.MainMenu.OnCompetition();
                SessionHost.StepFor(2.5f);
                ui.CharacterTeamSelectionSinglePlayer.GoForward();
                SessionHost.StepFor(2.5f);
                Assert.True(ui.DifficultySelectionCompetition.Difficulty02Btn.interactable);
                Assert.False(ui.DifficultySelectionCompetition.Difficulty03Btn.interactable);
                // Once the selection screen has been reached, the animation-played level catches
                // up to Difficult02.
                Assert.Equal(DifficultLevel.Difficult02, Profile.CurrentUnlockedLevelAnimationPlayed);
            }
            finally
            {
                Achievements.Instance = null;
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    
        [Fact]
        public void ACompetitionLostInItsLastDisciplineGivesNoCupAndUnlocksNothing()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Session(folder);
                var ui = UIController.Instance;
                ui.MainMenu.OnCompetition();
                SessionHost.StepFor(2.5f);
                ui.CharacterTeamSelectionSinglePlayer.GoForward();
                SessionHost.StepFor(2.5f);
                ui.DifficultySelectionCompetition.OnStartGame(new GameObject("Wood").AddComponent<DifficultData>());
                DashScene.MashEvery = 20; // a tired human comes in last, twice
                DashScene.Race(1, () => ui.BreakDown.Root.activeSelf);
                ui.BreakDown.Continue();
                DashScene.Race(1, () => ui.BreakDown.Root.activeSelf);
                SessionHost.StepFor(3f);
                // After both races a computer player leads the standings.
                Assert.True(Profile.LastBreakDownData.Rows[0].Player.IsComputer);

                ui.BreakDown.Continue();
                SessionHost.StepFor(4f);
                Assert.True(ui.Cutscene.Root.activeSelf);
                Assert.Null(Profile.LastBreakDownData);
                // Losing leaves the unlocked level at Difficult01 and grants no cup.
                Assert.Equal(DifficultLevel.Difficult01, Profile.CurrentUnlockedLevel);
                Assert.DoesNotContain("WoodCup", AchievementTests.Unlocked());
            }
            finally
            {
                // Puts MashEvery back so later races use the usual rate.
                DashScene.MashEvery = 3;
                Achievements.Instance = null;
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
