using System.Collections;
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
            Assert.True(LoadingScreen.IsLoading);

            LoadingScreen.FinishLoading("UnloadDiscipline");
            Assert.False(LoadingScreen.IsLoading);
            Assert.Equal(0, screen.StateMachine.GetInteger("LoadingOperations"));
        }

        private class Waiter : MonoBehaviour
        {
            public bool Visible;

            public IEnumerator Prepare()
            {
                // As a discipline's preparation does: time is frozen, then the screen awaited.
                Time.timeScale = 0;
                LoadingScreen.BeginLoading("DisciplineSetup");
                yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
                Visible = true;
                LoadingScreen.FinishLoading("DisciplineSetup");
            }
        }

        [Fact]
        public void WaitingForTheScreenEndsWhileTimeIsFrozen()
        {
            Fresh.Start();
            var waiter = new GameObject("Waiter").AddComponent<Waiter>();
            waiter.StartCoroutine(waiter.Prepare());
            EngineHost.Step();
            EngineHost.Step();
            Assert.True(waiter.Visible);
            Assert.False(LoadingScreen.IsLoading);
        }
    }
}
