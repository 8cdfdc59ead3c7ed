/*
 * Checks which Rewired players the game's extended standalone input module reads for UI
 * navigation. A submit press should reach the selected object only from a player the module
 * listens to, and only while processing is enabled. MakeMenu builds an event system holding the
 * module and selects a button that counts its submits. Press holds an action down for one frame
 * and releases it on the next.
 */
using Rewired;
using SportGamesCollection.UI.RewiredExt;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Platform
{
    // 004 the game's Rewired UI input module.
    public class RewiredInputModuleTests
    {
        /// <summary>
        /// Action ids registered below under the names UISubmit and UICancel, and used again when
        /// pressing.
        /// </summary>
        const int UISubmit = 5, UICancel = 6;

        class MenuButton : MonoBehaviour, ISubmitHandler
        {
            public int Submits;
            public void OnSubmit(BaseEventData eventData) { Submits++; }
        }

        static (RewiredStandaloneInputModuleExtended, MenuButton) MakeMenu()
        {
            EngineHost.Reset();
            // Three game players, with ids 0 to 2.
            ReInputHost.Initialize(3);
            ReInputHost.AddAction(UISubmit, "UISubmit");
            ReInputHost.AddAction(UICancel, "UICancel");
            ReInputHost.AddAction(7, "UIHorizontal");
            ReInputHost.AddAction(8, "UIVertical");
            var module = new GameObject("EventSystem").AddComponent<RewiredStandaloneInputModuleExtended>();
            var button = new GameObject("Button").AddComponent<MenuButton>();
            // Submit events go to the selected object, so the button is selected before any press.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            EngineHost.Step();
            return (module, button);
        }

        static void Press(int playerId, int action)
        {
            ReInputHost.SetButton(playerId, action, true);
            EngineHost.Step();
            ReInputHost.SetButton(playerId, action, false);
            EngineHost.Step();
        }

        [Fact]
        public void OnlyTheUsedPlayersAreReadAndNothingWhileProcessingIsOff()
        {
            var (module, button) = MakeMenu();
            // By default only player 0 is read, so the press from player 1 below does not count.
            Assert.Equal(new[] { 0 }, module.CurrentlyUsedPlayerIds);
            Press(1, UISubmit);
            Assert.Equal(0, button.Submits);

            module.UseAllRewiredGamePlayers = true;
            module.UseRewiredSystemPlayer = true;
            // With both flags set, every game player is listed, followed by the system player's
            // id.
            Assert.Equal(new[] { 0, 1, 2, 9999999 }, module.CurrentlyUsedPlayerIds);
            ReInput.players.GetPlayer(1).isPlaying = false;
            module.UsePlayingPlayersOnly = true;
            // With playing-only set, player 1 drops out because its isPlaying is false.
            Assert.Equal(new[] { 0, 2, 9999999 }, module.CurrentlyUsedPlayerIds);

            module.UseAllRewiredGamePlayers = false;
            module.UseRewiredSystemPlayer = false;
            module.UsePlayingPlayersOnly = false;
            // With the flags cleared, the explicit list applies, so player 1 alone is read and its
            // press now submits.
            module.RewiredPlayerIds = new[] { 1 };
            Press(1, UISubmit);
            Assert.Equal(1, button.Submits);

            module.ProcessEnabled = false;
            // While ProcessEnabled is false the press is ignored, and the count stays at 1.
            Press(1, UISubmit);
            Assert.Equal(1, button.Submits);
            module.ProcessEnabled = true;
            Press(1, UISubmit);
            Assert.Equal(2, button.Submits);
            ReInputHost.Reset();
        }
    }
}
