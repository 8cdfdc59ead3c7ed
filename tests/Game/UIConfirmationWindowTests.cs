/*
 * Checks the confirmation window's open, answer and close cycle, driving Rewired input through a
 * test host. Setup registers the UI actions and creates the session manager, input controller, UI
 * controller and window. It then steps one frame so the window registers itself. Ask opens the
 * window with a question and waits until it is shown. The test answers yes by calling the method,
 * then answers no through the cancel button.
 */
using Rewired;
using SportGamesCollection;
using SportGamesCollection.Localization;
using SportGamesCollection.UI;
using SportGamesCollection.UI.Menus;
using SportGamesCollection.UI.RewiredExt;
using TMPro;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Game
{
    public class UIConfirmationWindowTests
    {
        /// <summary>
        /// Registers one player and the four UI actions the window and input module use.
        /// </summary>
        private static ConfirmationWindowController Setup()
        {
            Fresh.Start();
            ReInputHost.Initialize(1);
            ReInputHost.AddAction(Action.UISubmit, "UISubmit");
            ReInputHost.AddAction(Action.UICancel, "UICancel");
            ReInputHost.AddAction(Action.UIHorizontal, "UIHorizontal");
            ReInputHost.AddAction(Action.UIVertical, "UIVertical");
            // The session manager only closes the window here; its own start-up is kept off.
            var app = new GameObject("App").AddComponent<PersistentApplicationManager>();
            app.enabled = false;
            PersistentApplicationManager.Instance = app;

            var input = new GameObject("EventSystem");
            // Unity does not wake components on an inactive object, so UIInputController only
            // starts once CurrentEventSystem has been assigned and the object is turned on.
            input.SetActive(false);
            var inputController = input.AddComponent<UIInputController>();
            inputController.CurrentEventSystem = input.AddComponent<RewiredStandaloneInputModuleExtended>();
            input.SetActive(true);

            // The window registers itself with this controller, as the assertion after the next
            // step confirms.
            new GameObject("UI").AddComponent<UIController>();

            var go = new GameObject("Confirmation");
            var window = go.AddComponent<ConfirmationWindowController>();
            window.Root = new GameObject("Root");
            window.Root.transform.SetParent(go.transform);
            window.MenuChange = go.AddComponent<Animator>();
            window.ToSelect = go.AddComponent<SelectionTarget>();
            window.ClickSound = go.AddComponent<AudioSource>();
            window.Title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
            window.Subtitle = new GameObject("Subtitle").AddComponent<TextMeshProUGUI>();
            // The window hands itself to the UI controller, through which the manager closes it.
            EngineHost.Step();
            Assert.Same(window, UIController.Instance.ConfirmationWindow);
            return window;
        }

        private static void Ask(ConfirmationWindowController window)
        {
            // Open is a coroutine. The 90 frames give its opening animation time to finish before
            // IsOpen and the active Root are checked.
            window.StartCoroutine(window.Open(Terms.UI.Confirmation.Title.LeaveMenu, Terms.UI.Confirmation.Subtitle.LeaveMenu));
            EngineHost.Run(90);
            Assert.True(window.IsOpen);
            Assert.True(window.Root.activeSelf);
        }

        [Fact]
        public void AnswerIsReadyOnceTheWindowHasClosed()
        {
            var window = Setup();
            Ask(window);
            Assert.Equal(Terms.UI.Confirmation.Title.LeaveMenu, window.Title.text);

            // Answering yes starts the closing, but IsOpen stays true until the closing frames
            // have run.
            window.Yes();
            // The asking flow waits while IsOpen, so the window stays open through its closing.
            Assert.True(window.IsOpen);
            EngineHost.Run(90);
            Assert.False(window.IsOpen);
            Assert.False(window.Root.activeSelf);
            Assert.True(window.BackVal);

            // A new question starts unanswered, and backing out answers no.
            Ask(window);
            Assert.False(window.BackVal);
            // The cancel button is held for one frame and then released, which counts as a single
            // press.
            ReInputHost.SetButton(0, Action.UICancel, true);
            EngineHost.Step();
            ReInputHost.SetButton(0, Action.UICancel, false);
            EngineHost.Run(90);
            Assert.False(window.IsOpen);
            Assert.False(window.BackVal);
        }
    }
}
