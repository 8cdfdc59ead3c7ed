/*
 * Tests the Steam platform layer against a simulated Steamworks host. It covers SteamPlatform's
 * startup on the frame loop, SteamCloud file writes under a storage quota, SteamLib's stat and
 * achievement wrappers, and the reset counter that clears progress when it changes. Components are
 * added to a GameObject named SteamPlatformBridge, the same name the platform's startup is
 * expected to create. Steam data only becomes readable after stats are requested and the callbacks
 * pumped. The cloud tests point remote storage at a fresh temp folder and delete it in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using VALTERO.Achievements;
using VALTERO.Platform;
using VALTERO.Steam;
using Xunit;

namespace Tests.Platform
{
    // 005 SteamPlatform, SteamLib, SteamCloud, SteamConfiguration; 025 CurrentPlatform.
    public class SteamTests
    {
        /// <summary>
        /// Runs the platform's Initialize coroutine from Start, the way a startup object in a scene
        /// would.
        /// </summary>
        class PlatformStartup : MonoBehaviour
        {
            public bool Finished;

            IEnumerator Start()
            {
                yield return CurrentPlatform.Instance.Initialize();
                Finished = true;
            }
        }

        // Steam's side of the app, and the user's stats as Steam hands them over.
        static void SteamUserWithStats()
        {
            // Stats and achievements are defined before the request, so the pumped callback hands
            // them all over with their starting values.
            SteamworksHost.Reset();
            SteamworksHost.AppId = 480;
            SteamworksHost.DefineStat("ResetCounter", 0);
            SteamworksHost.DefineStat("Wins", 0);
            SteamworksHost.DefineStat("LongestJump", 0f);
            SteamworksHost.DefineAchievement("ACH_WIN_ONE_GAME");
            SteamworksHost.DefineAchievement("first_run");
            SteamUserStats.RequestCurrentStats();
            SteamAPI.RunCallbacks();
        }

        // What the game logs while it is alive.
        internal sealed class LogCapture : IDisposable
        {
            public readonly List<string> Lines = new List<string>();

            public LogCapture() { Application.logMessageReceived += OnLog; }

            void OnLog(string message, string stack, LogType type) { Lines.Add(type + ": " + message); }

            public void Dispose() { Application.logMessageReceived -= OnLog; }
        }

        [Fact]
        public void SteamPlatformStartedOnTheFrameLoopQuitsAtTheLicenceCheck()
        {
            EngineHost.Reset();
            SteamworksHost.Reset();
            Achievements.Instance = null;
            // The configuration asks for cloud storage, yet the test expects startup to stop
            // before any Steam component is set.
            var platform = new SteamPlatform(new SteamConfiguration { AppId = 480, UsesSteamCloud = true });
            CurrentPlatform.Instance = platform;
            try
            {
                var startup = new GameObject("ApplicationStartup").AddComponent<PlatformStartup>();
                // Runs many frames so the startup coroutine can get as far as it goes.
                EngineHost.Run(600);

                // Expected end state: a quit was requested and the bridge object exists, but
                // SteamLib, SteamCloud and the achievement backend were never set.
                Assert.True(EngineHost.QuitRequested);
                Assert.NotNull(GameObject.Find("SteamPlatformBridge"));
                Assert.Null(platform.SteamLib);
                Assert.Null(platform.SteamCloud);
                Assert.Null(Achievements.Instance);
            }
            finally
            {
                CurrentPlatform.Instance = null;
            }
            // A null configuration is rejected by the constructor.
            Assert.Throws<ArgumentNullException>(() => new SteamPlatform(null));
        }

        [Fact]
        public void SteamCloudWritesAFileAndReadsItBack()
        {
            EngineHost.Reset();
            SteamworksHost.Reset();
            // A unique temp folder per run keeps files left from other runs out of the results.
            string folder = Path.Combine(Path.GetTempPath(), "sgc-cloud-" + Guid.NewGuid().ToString("N"));
            SteamworksHost.RemoteStorageFolder = folder;
            try
            {
                var cloud = new GameObject("SteamPlatformBridge").AddComponent<SteamCloud>();
                // A file that was never written comes back as null, not as an empty file.
                Assert.Null(cloud.GetStorageElement("profiles.bin"));

                var file = new SteamCloud.CloudFile("profiles.bin");
                // Write takes a buffer and a length. Only the first 4 of the 5 bytes are kept, as
                // the read below shows.
                Assert.True(file.Write(new byte[] { 2, 0, 0, 0, 99 }, 4));
                // Each accepted Write is followed by Update(true) before the content is read back
                // through the cloud component.
                Assert.True(file.Update(true));

                SteamCloud.CloudFile stored = cloud.GetStorageElement("profiles.bin");
                Assert.Equal(4, stored.Size);
                Assert.Equal(new byte[] { 2, 0, 0, 0 }, stored.Read());
            }
            finally
            {
                SteamworksHost.Reset();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CloudFileRefusesWhatDoesNotFitTheQuotaAndKeepsItsContent()
        {
            EngineHost.Reset();
            SteamworksHost.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "sgc-cloud-" + Guid.NewGuid().ToString("N"));
            SteamworksHost.RemoteStorageFolder = folder;
            // A 10-byte quota shared by every file in remote storage.
            SteamworksHost.RemoteStorageQuota = 10;
            try
            {
                var cloud = new GameObject("SteamPlatformBridge").AddComponent<SteamCloud>();
                var other = new SteamCloud.CloudFile("slot1.bin");
                Assert.True(other.Write(new byte[6], 6));
                Assert.True(other.Update(true));

                var slot = new SteamCloud.CloudFile("slot0.bin");
                Assert.True(slot.Write(new byte[] { 1, 2, 3, 4 }, 4));
                Assert.True(slot.Update(true));
                // 10 bytes of quota: slot1 keeps 6, so slot0 may take 4 but not 5; replacing its
                // own 4 bytes counts them as free.
                Assert.False(slot.Write(new byte[5], 5));
                // A length of 4 with a 3-byte buffer is refused, and neither refused write changes
                // the stored 4 bytes.
                Assert.False(slot.Write(new byte[3], 4));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, slot.Read());
                Assert.True(slot.Write(new byte[] { 9, 9, 9, 9 }, 4));
                Assert.True(slot.Update(true));
                Assert.Equal(new byte[] { 9, 9, 9, 9 }, cloud.GetStorageElement("slot0.bin").Read());
                // An empty slot file exists but has no size.
                Assert.True(other.Write(new byte[0], 0));
                Assert.True(other.Update(true));
                // The file is still listed, with Size 0.
                Assert.Equal(0, cloud.GetStorageElement("slot1.bin").Size);
            }
            finally
            {
                SteamworksHost.Reset();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SteamLibSetsStatsAndUnlocksAchievementsAndSyncsThem()
        {
            EngineHost.Reset();
            SteamUserWithStats();
            using var log = new LogCapture();
            var lib = new GameObject("SteamPlatformBridge").AddComponent<SteamLib>();

            var wins = new SteamLib.Int_Stat("Wins");
            // Setting a stat reads back at once and leaves SteamLib syncing the stats.
            wins.Value = 3;
            Assert.Equal(3, wins.Value);
            Assert.True(lib.StatsSyncing);
            var longestJump = new SteamLib.Float_Stat("LongestJump");
            longestJump.Value = 8.95f;
            Assert.Equal(8.95f, longestJump.Value);

            var achievement = new SteamLib.Achievement("ACH_WIN_ONE_GAME");
            Assert.False(achievement.Achieved);
            achievement.Achieved = true;
            Assert.True(achievement.Achieved);
            // Pumping callbacks delivers Steam's store result, which SteamLib logs with its
            // STEAMLIB prefix.
            SteamAPI.RunCallbacks();
            Assert.Contains(log.Lines, l => l.Contains("STEAMLIB: Achievement unlocked: ACH_WIN_ONE_GAME"));
            Assert.Contains(log.Lines, l => l.Contains("STEAMLIB: Stored user achievement, id=ACH_WIN_ONE_GAME"));

            // Setting Achieved to false clears the unlock again.
            achievement.Achieved = false;
            Assert.False(achievement.Achieved);
        }

        [Fact]
        public void SteamLibStatErrorsAreReported()
        {
            EngineHost.Reset();
            SteamworksHost.Reset();
            SteamworksHost.DefineStat("Wins", 0);
            using var log = new LogCapture();
            // Before Steam has handed over the user's stats nothing can be read or stored.
            Assert.Throws<InvalidOperationException>(() => SteamLib.Int_Stat.GetStat("Wins"));
            // Sync returns false and logs an error while the stats are not loaded.
            Assert.False(SteamLib.Stat.Sync());
            Assert.Contains(log.Lines, l => l == "Error: STEAMLIB: Could not synchronize statistics");

            SteamUserStats.RequestCurrentStats();
            SteamAPI.RunCallbacks();
            Assert.Equal(0, SteamLib.Int_Stat.GetStat("Wins"));
            // An unknown stat name throws instead of creating the stat.
            Assert.Throws<InvalidOperationException>(() => SteamLib.Int_Stat.SetStat("NoSuchStat", 1));
            // An achievement Steam does not know is not unlocked.
            SteamLib.Achievement.SetAchievementState("NO_SUCH_ACHIEVEMENT");
            Assert.False(SteamLib.Achievement.GetAchievementState("NO_SUCH_ACHIEVEMENT"));
        }

        [Fact]
        public void ChangedResetCounterClearsStatsAndAchievementsOnce()
        {
            EngineHost.Reset();
            SteamUserWithStats();
            new GameObject("SteamPlatformBridge").AddComponent<SteamLib>();
            SteamLib.Int_Stat.SetStat("Wins", 5);
            SteamLib.Achievement.SetAchievementState("first_run");
            // The wanted counter is 2 and the stored ResetCounter is 0, so the first check sees a
            // change.
            var platform = new SteamPlatform(new SteamConfiguration { AchievementsResetCounterStatId = "ResetCounter", AchievementsResetCounter = 2 });
            // CheckStatisticsVersion is non-public, so reflection reaches it and calls it with no
            // arguments.
            MethodInfo check = typeof(SteamPlatform).GetMethod("CheckStatisticsVersion", BindingFlags.Instance | BindingFlags.NonPublic);

            check.Invoke(platform, null);
            // Example: stored counter 0, wanted 2. Wins 5 drops to 0, first_run is locked again,
            // and the counter ends at 2.
            Assert.Equal(2, SteamLib.Int_Stat.GetStat("ResetCounter"));
            Assert.Equal(0, SteamLib.Int_Stat.GetStat("Wins"));
            Assert.False(SteamLib.Achievement.GetAchievementState("first_run"));

            // With the counter up to date nothing is cleared.
            SteamLib.Int_Stat.SetStat("Wins", 5);
            // The counter is now already 2, so this call leaves Wins at 5.
            check.Invoke(platform, null);
            Assert.Equal(5, SteamLib.Int_Stat.GetStat("Wins"));
        }
    }
}
