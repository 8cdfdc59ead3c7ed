/*
 * Plays one single-event session, from the main menu through a 100 m dash, and checks that the
 * result is recorded in the profile and written to Steam's remote storage. PlaySingleDash sets up
 * Rewired and the UI and splash scenes, starts the manager, adds the athletes, and walks each
 * menu, asserting after each wait before handing off to DashScene.Race. The fact wraps this in a
 * fresh cloud folder and removes the Steam and Rewired state in finally.
 */
using System;
using System.Linq;
using SportGamesCollection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using UnityEngine;
using VALTERO.Platform;
using VALTERO.Steam;
using Xunit;
using SaveProfile = SportGamesCollection.Profile.Profile;

namespace Tests.Session
{
    // 006 PersistentApplicationManager: from the main menu to a single event and its recorded result.
    public class SingleEventTests
    {
        // Main menu, character and team, the dash, the difficulty; the race run by a mashing human
        // and three computers until the session is back at the discipline selection.
        internal static GameLogicModeRunningDash PlaySingleDash(DifficultLevel difficulty, Action<PersistentApplicationManager> before = null, Func<bool> over = null)
        {
            SessionHost.Rewired(4);
            SessionHost.UiScene();
            // The scenes are registered before Start so the manager's loads find them. The
            // athletes come after Start because they use its character.
            SessionHost.SplashScene();
            var dash = DashScene.Description("Dash100m");
            var session = SessionHost.Start();
            DashScene.Athletes(session.AvailableCharacters[0], dash);
            SessionHost.UntilStarted();
            // before runs once start-up has settled, just before the main menu opens.
            before?.Invoke(session);
            var ui = SessionHost.ToMainMenu();

            ui.MainMenu.OnSingleCompetition();
            SessionHost.StepFor(2.5f);
            Assert.True(ui.CharacterTeamSelectionSinglePlayer.Root.activeSelf);
            ui.CharacterTeamSelectionSinglePlayer.SelectCharacter(0);
            ui.CharacterTeamSelectionSinglePlayer.GoForward();
            SessionHost.StepFor(2.5f);
            Assert.True(ui.DisciplineSelectionSingleCompetition.Root.activeSelf);
            ui.DisciplineSelectionSingleCompetition.SelectCourse(dash);
            SessionHost.StepFor(2.5f);
            Assert.True(ui.DifficultySelectionSingleCompetition.Root.activeSelf);
            // The handler is picked by name from the level's value plus one: a level whose value
            // were 1 would call OnDifficult2.
            typeof(SportGamesCollection.UI.Menus.DifficultySelectionSingleCompetitionController).GetMethod("OnDifficult" + ((int)difficulty + 1))
                .Invoke(ui.DifficultySelectionSingleCompetition, null);

            // By default the race ends when the discipline selection menu is open again.
            return DashScene.Race(1, over ?? (() => ui.DisciplineSelectionSingleCompetition.Root.activeSelf));
        }

        [Fact]
        public void ASingleDashFromTheMainMenuIsRecordedInTheProfileAndSaved()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                var race = PlaySingleDash(DifficultLevel.Difficult02);

                // Only the first racer is human; the other three are computers.
                Assert.Equal(new[] { false, true, true, true }, race.PlayerStates.Select(p => p.Description.IsComputer));
                var human = (BaseGameLogicModeRunning.BaseRunningPlayerState)race.PlayerStates[0];
                var best = ((SaveProfile)ProfileManager.Instance.CurrentProfile).GetBestDisciplineResult(
                    new SaveProfile.DisciplineVariant { DisciplineName = "Dash100m", Difficulty = DifficultLevel.Difficult02 }, default);
                Assert.True(human.Finished && human.FinalTimeSeconds > 0);
                // The best result is compared with the human's final time to three decimal places.
                Assert.Equal(human.FinalTimeSeconds, (float)best.Score, 3);
                Assert.Equal(0, best.Placement); // the masher beats the computers
                Assert.Null(UnityEngine.Object.FindObjectOfType<GameLogicModeRunningDash>());
                // Three seconds of frames give the save time to reach slot0.bin before its size is
                // checked.
                SessionHost.StepFor(3f);
                Assert.True(((SteamPlatform)CurrentPlatform.Instance).SteamCloud.GetStorageElement("slot0.bin").Size > 0);
            }
            finally
            {
                // Runs even when an assertion fails, so the next test does not inherit the
                // platform, the folder or Rewired's players.
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
