/*
 * Plays a 2- to 4-player session from the main menu, on a Steam cloud folder with four input
 * players. Players join and ready on character selection, player 0 moves on, and the dash is added
 * to discipline selection and started. DashScene.Race then mashes for every player. Once player 0
 * passes 20 m, the condition callback checks the split-screen cameras and layout once, pauses from
 * the last player, checks the score table and resumes. The race ends when the breakdown appears.
 */
using System.Linq;
using SportGamesCollection;
using SportGamesCollection.Camera;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using SportGamesCollection.UI.Menus;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Session
{
    // 006 PersistentApplicationManager: multiplayer from the main menu, its split screen and pause.
    public class MultiplayerTests
    {
        /// <summary>
        /// Holds the button for two frames and releases it on a third, so one press costs three
        /// frames. PauseTests uses this too.
        /// </summary>
        internal static void Press(int player, int action)
        {
            Rewired.ReInputHost.SetButton(player, action, true);
            SessionHost.Frame();
            SessionHost.Frame();
            Rewired.ReInputHost.SetButton(player, action, false);
            SessionHost.Frame();
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void PlayersJoinSplitTheScreenPauseOnTheScoreTableAndFinish(int count)
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                SessionHost.Rewired(4);
                SessionHost.UiScene();
                SessionHost.SplashScene();
                var dash = DashScene.Description("Dash100m");
                var session = SessionHost.Start();
                DashScene.Athletes(session.AvailableCharacters[0], dash);
                SessionHost.UntilStarted();
                var ui = SessionHost.ToMainMenu();

                ui.MainMenu.OnMultiplayer();
                SessionHost.StepFor(2.5f);
                Assert.True(ui.CharacterTeamSelectionMultiplayer.Root.activeSelf);
                // Player 0 is already in. Each further player submits once to join and again to be
                // ready. With count 3: P1 readies, then P2 joins and readies, then P3 joins and
                // readies.
                for (int p = 0; p < count; p++)
                {
                    if (p > 0)
                        Press(p, Action.UISubmit); // joins
                    Press(p, Action.UISubmit);     // ready
                }
                // Player 0's alternative button moves on to discipline selection.
                Press(0, Action.UIAlternativButton1);
                SessionHost.StepFor(2.5f);
                Assert.True(ui.DisciplineSelectionMultiplayer.Root.activeSelf);
                // The dash is added to discipline selection as a new entry pointing at the
                // description made above.
                var entry = new GameObject("100m").AddComponent<DisciplineData>();
                entry.Description = dash;
                ui.DisciplineSelectionMultiplayer.AddDiscipline(entry);
                ui.DisciplineSelectionMultiplayer.GoForward();

                bool paused = false, resumed = false;
                var race = DashScene.Race(count, () =>
                {
                    // The paused flag makes the checks below run only once, on the first frame
                    // where player 0 is past 20 m.
                    var run = (BaseGameLogicModeRunning.BaseRunningPlayerState)BaseGameLogicMode.Instance.PlayerStates[0];
                    if (!paused && run.Distance > 20)
                    {
                        paused = true;
                        var cameras = Object.FindObjectOfType<SplitscreenCameraManager>();
                        // One camera is active per player.
                        Assert.Equal(count, cameras.Cameras.Count(c => c.gameObject.activeSelf));
                        // Two players each get a full-width camera, while three or four get
                        // half-width ones. For example, count 4 expects 0.5.
                        Assert.Equal(count == 2 ? 1f : 0.5f, cameras.Cameras[0].rect.width);
                        // Index count - 2 picks the layout: 2 players use Screen2Player, 3 use
                        // Screen3Player, 4 use Screen4Player.
                        Assert.True(new[] { ui.SplitScreen.Screen2Player, ui.SplitScreen.Screen3Player, ui.SplitScreen.Screen4Player }[count - 2].activeSelf);
                        // The last player pauses.
                        Press(count - 1, Action.UIPause);
                        SessionHost.StepFor(1.5f);
                        Assert.Equal(0f, Time.timeScale);
                        Assert.True(ui.PauseMenuMultiplayer.Root.activeSelf);
                        // The rows shown in the pause menu name exactly the first count players in
                        // order, for example P1, P2, P3 for three.
                        Assert.Equal(new[] { "P1", "P2", "P3", "P4" }.Take(count), ui.PauseMenuMultiplayer.ScoreRows.Where(r => r.RowRoot.activeSelf).Select(r => r.PlayerNameText.text));
                        ui.PauseMenuMultiplayer.Continue();
                        SessionHost.StepFor(1.5f);
                        // Resumed counts only if the time scale is back to 1 and the pause menu is
                        // hidden.
                        resumed = Time.timeScale == 1f && !ui.PauseMenuMultiplayer.Root.activeSelf;
                    }
                    // The race stops once the breakdown appears.
                    return ui.BreakDown.Root.activeSelf;
                });
                Assert.True(resumed);
                // No player state belongs to a computer player.
                Assert.All(race.PlayerStates, s => Assert.False(s.Description.IsComputer));
                Assert.Equal(count, ui.BreakDown.ScoreRows.Count(r => r.RowRoot.activeSelf));
                // Passes whether LastBreakDownData is null, through ?., or holds no rows, through
                // FirstOrDefault.
                Assert.Null(((SportGamesCollection.Profile.Profile)SportGamesCollection.Profile.ProfileManager.Instance.CurrentProfile).LastBreakDownData?.Rows.FirstOrDefault());
            }
            finally
            {
                // Removes the cloud folder and resets input even when an assertion fails.
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
