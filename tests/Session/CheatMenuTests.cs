/*
 * Drives the in-game cheat menu through a stubbed IMGUI host. Draw clears the recorded labels,
 * queues a click on a control by its label and sends OnGUI, so each call makes one click. The test
 * loads a stadium scene with a nested light, and sets up an FPS overlay and a conditional version
 * overlay. It opens the menu with the End key, uses the hierarchy pane to switch a scene object
 * off, and turns both overlays on through the tweaking pane. Finally it closes the menu with
 * player 0's Rewired button.
 */
using BrireTec.CheatMenu;
using SportGamesCollection.CheatMenu;
using SportGamesCollection.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Benchmark.UI;
using VALTERO.Versioning;
using Xunit;
using CheatMenu = VALTERO.CheatMenu.CheatMenu;

namespace Tests.Session
{
    // 006 the in-game cheat menu: its activator, the hierarchy pane, the FPS meter and version overlay.
    public class CheatMenuTests
    {
        static void Draw(GameObject menu, string click)
        {
            GUIHost.Clear();
            // The click is queued before OnGUI, so the control with that label reports a click
            // during this draw.
            GUIHost.Click(click);
            menu.SendMessage("OnGUI");
        }

        [Fact]
        public void TheCheatMenuOpensOnItsKeyAndItsPanesBrowseTheSceneAndSwitchTheOverlays()
        {
            Fresh.Start();
            SessionHost.Rewired(1);
            EngineHost.SetSceneContent("Assets/Scenes/Stadium.unity", scene =>
                new GameObject("Floodlight").transform.SetParent(new GameObject("Lights").transform));
            var fps = new GameObject("FPS").AddComponent<FPSOverlay>();
            fps.gameObject.AddComponent<FPSMeterActivator>().FPS = fps;
            // The FPS overlay starts off, so the tweak below can be seen turning it on.
            fps.enabled = false;
            var version = new GameObject("Version");
            // While the object is inactive, its added components are not awakened, so the display
            // gets its Overlay reference before it first runs.
            version.SetActive(false);
            version.AddComponent<ConditionalGameVersionOverlayDisplay>().Overlay = version.AddComponent<GameVersionOverlay>();
            version.SetActive(true);
            SceneManager.LoadScene("Assets/Scenes/Stadium.unity", LoadSceneMode.Additive);
            EngineHost.Step();
            try
            {
                // Not in the editor and no "-developer" on the command line: no menu at start.
                Assert.Null(GameObject.Find("$CheatMenu"));
                // Without the always-display flag, the version overlay stays disabled.
                Assert.False(version.GetComponent<GameVersionOverlay>().enabled);

                // The menu as the activator builds it where it is allowed.
                var root = new GameObject("$CheatMenu");
                // As above, the root stays inactive until both components are added and the menu
                // is disabled.
                root.SetActive(false);
                root.AddComponent<CheatMenu>().enabled = false;
                root.AddComponent<CheatMenuActivator>();
                root.SetActive(true);
                // A key press spans two frames: down on one, up on the next.
                InputHost.SetKey(KeyCode.End, true);
                EngineHost.Step();
                InputHost.SetKey(KeyCode.End, false);
                EngineHost.Step();
                Assert.True(root.GetComponent<CheatMenu>().enabled);

                Draw(root, "Hierarchy");
                Draw(root, "Stadium");
                Draw(root, "Lights");
                Draw(root, "(nothing)");
                Assert.Contains("Properties", GUIHost.Labels);
                Draw(root, "Active");
                // Clicking Active switched Lights off, and Find skips inactive objects, so it now
                // returns null.
                Assert.False(GameObject.Find("Lights") != null);

                Draw(root, "General Tweaking");
                Draw(root, "Root");
                Draw(root, "FPS Overlay");
                Draw(root, "FPS Overlay.Enabled");
                Assert.True(fps.enabled);
                // This toggle sets a static flag, so finally puts it back.
                Draw(root, "AlwaysDisplayVersionOverlay");
                Assert.True(version.GetComponent<GameVersionOverlay>().enabled);
                EngineHost.Step();
                GUIHost.Clear();
                // Only the overlay's own OnGUI is drawn, after clearing the labels, so the version
                // text comes from it alone.
                version.SendMessage("OnGUI");
                Assert.Contains(GameVersion.VersionNameExtended, GUIHost.Labels);

                // Player 0's cheat-menu button closes it again.
                Rewired.ReInputHost.SetButton(0, SportGamesCollection.RewiredConsts.Action.CheatMenu, true);
                EngineHost.Step();
                Assert.False(root.GetComponent<CheatMenu>().enabled);
            }
            finally
            {
                // Resets the static flag so later tests start with the version overlay hidden.
                ConditionalGameVersionOverlayDisplay.AlwaysDisplayVersionOverlay = false;
                Rewired.ReInputHost.Reset();
                InputHost.Reset();
                GUIHost.Clear();
            }
        }
    }
}
