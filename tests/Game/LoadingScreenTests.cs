/*
 * Checks how the loading screen counts open loading requests. Each BeginLoading adds one, even for
 * a tag that is already open, and the animator integer LoadingOperations follows the count. Each
 * FinishLoading releases one begin of its tag, a tag with none open is ignored, and IsLoading
 * holds until the count is back to zero.
 */
using SportGamesCollection.UI;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class LoadingScreenTests
    {
        [Fact]
        public void LoadingLastsUntilEveryBegunTagIsFinished()
        {
            Fresh.Start();
            // Begun before the screen exists, as the boot does: the screen shows it once it awakes.
            LoadingScreen.BeginLoading("Boot");
            var screen = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
            screen.StateMachine = screen.gameObject.AddComponent<Animator>();
            LoadingScreen.BeginLoading("UnloadDiscipline");
            LoadingScreen.BeginLoading("UnloadDiscipline");
            Assert.Equal(3, screen.StateMachine.GetInteger("LoadingOperations"));

            LoadingScreen.FinishLoading("Boot");
            LoadingScreen.FinishLoading("Boot");   // not loading any more: ends nothing
            LoadingScreen.FinishLoading("UnloadDiscipline");
            // Three begins and two effective finishes leave one UnloadDiscipline open.
            Assert.True(LoadingScreen.IsLoading);

            LoadingScreen.FinishLoading("UnloadDiscipline");
            Assert.False(LoadingScreen.IsLoading);
            Assert.Equal(0, screen.StateMachine.GetInteger("LoadingOperations"));
        }
    }
}
