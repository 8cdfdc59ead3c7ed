/*
 * Runs a single dash at Difficult01. At 20 m it pauses and continues, and the run ends at 40 m. It
 * then pauses and restarts, waits for a new game logic instance and runs it past 10 m. Finally it
 * pauses, asks for the main menu, confirms, and checks that the dash logic is gone and time runs
 * normally.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Session
{
    // 006 PersistentApplicationManager: the pause menu of a single event.
    public class PauseTests
    {
        /// <summary>
        /// The distance covered by player 0 in the current game logic.
        /// </summary>
        static float Distance => ((BaseGameLogicModeRunning.BaseRunningPlayerState)BaseGameLogicMode.Instance.PlayerStates[0]).Distance;

        /// <summary>
        /// Pauses from player 0, waits 1.5 seconds, and requires the time scale to be 0 and the
        /// single-competition pause menu to be open.
        /// </summary>
        static void Pause()
        {
            MultiplayerTests.Press(0, Action.UIPause);
            SessionHost.StepFor(1.5f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(UIController.Instance.PauseMenuSingleCompetition.Root.activeSelf);
        }

        [Fact]
        public void PauseContinuesRestartsAndLeavesForTheMainMenuAfterConfirming()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                bool continued = false;
                var first = SingleEventTests.PlaySingleDash(DifficultLevel.Difficult01, over: () =>
                {
                    if (!continued && Distance > 20)
                    {
                        Pause();
                        UIController.Instance.PauseMenuSingleCompetition.Continue();
                        SessionHost.StepFor(1.5f);
                        Assert.Equal(1f, Time.timeScale);
                        Assert.False(UIController.Instance.PauseMenuSingleCompetition.Root.activeSelf);
                        continued = true;
                    }
                    // The 40 m stop applies only after the continue step has run.
                    return continued && Distance > 40;
                });

                Pause();
                UIController.Instance.PauseMenuSingleCompetition.Restart();
                // Steps frames until the game logic mode is a different object from the first
                // race.
                SessionHost.StepWhile(() => ReferenceEquals(BaseGameLogicMode.Instance, first));
                // One human mashes. The race ends once it is running and player 0 passes 10 m.
                var second = DashScene.Race(1, () => BaseGameLogicMode.Instance.IsRunning && Distance > 10);
                Assert.NotSame(first, second);
                Assert.Equal(1f, Time.timeScale);

                Pause();
                UIController.Instance.PauseMenuSingleCompetition.GoToMainMenu();
                SessionHost.StepFor(2.5f);
                // Going to the main menu first opens a confirmation window.
                Assert.True(UIController.Instance.ConfirmationWindow.IsOpen);
                UIController.Instance.ConfirmationWindow.Yes();
                SessionHost.StepFor(5f);
                Assert.True(UIController.Instance.MainMenu.Root.activeSelf);
                Assert.Null(Object.FindObjectOfType<GameLogicModeRunningDash>());
                // The time scale is back to 1 after leaving from a pause.
                Assert.Equal(1f, Time.timeScale);
            }
            finally
            {
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
