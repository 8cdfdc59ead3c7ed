/*
 * Checks three achievement backends that sit behind the shared Achievements.Instance slot. The
 * dummy handler accepts unlocks and stores nothing. The debug AchievementHandler keeps unlocked
 * ids as JSON under a PlayerPrefs key and shows an on-screen notice. Steam's nested handler
 * unlocks either a mapped Steam id or the achievement's own id. Each test builds Achievement
 * assets in memory, installs or constructs a handler, and calls Initialize before Unlock. It then
 * reads the result back from PlayerPrefs, from the debug notificator's GUI labels or from Steam's
 * achievement state.
 */
using System;
using Steamworks;
using UnityEngine;
using VALTERO.Achievements;
using VALTERO.Achievements.DebugBackend;
using VALTERO.Achievements.DummyBackend;
using VALTERO.Steam;
using Xunit;

namespace Tests.Platform
{
    // 007 achievements and their backends; 005's Steam handler.
    public class AchievementTests
    {
        /// <summary>
        /// Builds an Achievement in memory rather than loading an asset. Id is what the backends
        /// store and look up; DescriptiveName only appears in the notice text.
        /// </summary>
        static Achievement MakeAchievement(string id, string name)
        {
            var achievement = ScriptableObject.CreateInstance<Achievement>();
            achievement.Id = id;
            achievement.DescriptiveName = name;
            return achievement;
        }

        static DebugAchievementUnlockNotificator Notificator()
        {
            // Looks up the notificator by its scene object name, which the debug backend's display
            // is expected to carry.
            return GameObject.Find("DebugAchievementNotificationDisplay").GetComponent<DebugAchievementUnlockNotificator>();
        }

        // The notice shown on the next frame.
        static string ShownNotice()
        {
            // Clears the recorded labels so only this frame's output counts, then steps one frame
            // so a pending unlock can reach the notificator. It draws the notificator by hand and
            // returns the first label, or null when nothing was drawn.
            GUIHost.Clear();
            EngineHost.Step();
            Notificator().OnGUI();
            return GUIHost.Labels.Count == 0 ? null : GUIHost.Labels[0];
        }

        [Fact]
        public void UnlockThroughTheDummyAndTheDebugBackend()
        {
            EngineHost.Reset();
            var win = MakeAchievement("first_win", "First win");
            try
            {
                Achievements.Instance = new DummyAchievementHandler();
                // A null result from Initialize is treated as success, here and for the other
                // handlers.
                Assert.Null(Achievements.Instance.Initialize());
                Achievements.Instance.Unlock(win);
                // The dummy accepts the unlock without writing the key the debug backend uses.
                Assert.False(PlayerPrefs.HasKey("achievements"));

                Achievements.Instance = new AchievementHandler("achievements");
                Assert.Null(Achievements.Instance.Initialize());
                Achievements.Instance.Unlock(win);
                // Example: a single unlock of "first_win" stores a JSON object whose
                // AchievementNames array holds just that id.
                Assert.Equal("{\"AchievementNames\":[\"first_win\"]}", PlayerPrefs.GetString("achievements"));
                // The notice is "Achievement unlocked: ", then the descriptive name, then the id
                // after a hash sign in brackets.
                Assert.Equal("Achievement unlocked: First win (#first_win)", ShownNotice());
            }
            finally
            {
                // Clears the shared backend in finally so a failed assert does not leave a handler
                // installed for later tests.
                Achievements.Instance = null;
            }
        }

        [Fact]
        public void DebugBackendShowsAndStoresEachAchievementOnceAcrossRuns()
        {
            EngineHost.Reset();
            var win = MakeAchievement("first_win", "First win");
            var first = new AchievementHandler("achievements");
            first.Initialize();
            first.Unlock(win);
            // The second Unlock of the same id must not add a duplicate to the stored list.
            first.Unlock(win);
            Assert.Equal("{\"AchievementNames\":[\"first_win\"]}", PlayerPrefs.GetString("achievements"));

            // The next start reads the stored ids: a known one is neither shown nor stored again.
            string stored = PlayerPrefs.GetString("achievements");
            // The saved string is written back after the engine reset, as a new launch would find
            // it.
            EngineHost.Reset();
            PlayerPrefs.SetString("achievements", stored);
            var second = new AchievementHandler("achievements");
            second.Initialize();
            second.Unlock(win);
            // Null means no label was drawn, so the already stored id produced no notice.
            Assert.Null(ShownNotice());
            second.Unlock(MakeAchievement("ten_wins", "Ten wins"));
            // A new id is appended after the stored ones, and the stored ones keep their order.
            Assert.Equal("{\"AchievementNames\":[\"first_win\",\"ten_wins\"]}", PlayerPrefs.GetString("achievements"));
            Assert.Equal("Achievement unlocked: Ten wins (#ten_wins)", ShownNotice());

            // Reset empties the list but still writes the key, holding an empty array.
            second.Reset();
            Assert.Equal("{\"AchievementNames\":[]}", PlayerPrefs.GetString("achievements"));
        }

        [Fact]
        public void SteamHandlerUnlocksTheMappedSteamAchievementOrTheOwnId()
        {
            EngineHost.Reset();
            SteamworksHost.Reset();
            SteamworksHost.DefineAchievement("ACH_WIN_ONE_GAME");
            SteamworksHost.DefineAchievement("first_run");
            // The stats are requested and the callbacks pumped so Steam has handed over the user's
            // stats before the handler sets achievements.
            SteamUserStats.RequestCurrentStats();
            SteamAPI.RunCallbacks();
            var win = MakeAchievement("first_win", "First win");
            var firstRun = MakeAchievement("first_run", "First run");
            var configuration = new SteamConfiguration();
            // Only first_win gets a mapping. first_run is left unmapped to check that the handler
            // falls back to the achievement's own id.
            configuration.Achievements.Add(new SteamConfiguration.AchievementMapping { Achievement = win, SteamAchievementId = "ACH_WIN_ONE_GAME" });
            // The handler is what SteamPlatform installs once Steam is up; the licence check keeps
            // it from getting there, so it is made here.
            Type handlerType = typeof(SteamPlatform).GetNestedType("SteamAchievementHandler", System.Reflection.BindingFlags.NonPublic);
            try
            {
                // The handler type is non-public, so reflection creates it, passing the
                // configuration as the only constructor argument.
                Achievements.Instance = (IAchievements)Activator.CreateInstance(handlerType, configuration);
                Assert.Null(Achievements.Instance.Initialize());
                Achievements.Instance.Unlock(win);
                Achievements.Instance.Unlock(firstRun);

                Assert.True(SteamLib.Achievement.GetAchievementState("ACH_WIN_ONE_GAME"));
                Assert.True(SteamLib.Achievement.GetAchievementState("first_run"));
                // A mapped achievement is set under its Steam id only, so the game-side id
                // "first_win" stays locked in Steam.
                Assert.False(SteamLib.Achievement.GetAchievementState("first_win"));
            }
            finally
            {
                Achievements.Instance = null;
            }
        }
    }
}
