using System;
using System.IO;
using System.Reflection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;
using Steamworks;
using UnityEngine;
using VALTERO.Platform;
using VALTERO.Steam;
using Xunit;
using SaveProfile = SportGamesCollection.Profile.Profile;

namespace Tests.Session
{
    // 006 Profile, ProfileManager on ProfileManagerSteam (SteamCloud) and ProfileManagerPC.
    public class ProfileTests
    {
        static readonly SaveProfile.DisciplineVariant Dash = new SaveProfile.DisciplineVariant
            { DisciplineName = "Dash100m", Difficulty = DifficultLevel.Difficult03 };

        static SaveProfile Play(SaveProfile profile)
        {
            profile.MusicVolume = 0.25f;
            profile.SfxVolume = 0.5f;
            profile.CurrentUnlockedLevel = DifficultLevel.Difficult04;
            profile.MostRecentSelectedDifficulty = DifficultLevel.Difficult02;
            profile.SetFlag("TutorialSeen", true);
            profile.ChangeCounter("SkiJumps", 3);
            profile.ChangeCounter("SkiJumps", 4);
            profile.SetBestDisciplineResult(Dash, new SaveProfile.DisciplineScore { Score = 9.58, Placement = 0 });
            profile.LastBreakDownData = new BreakDownData();
            profile.LastBreakDownData.AddPlayer(new BaseGameLogicMode.PlayerDescription { Name = "P1", Flag = 0 });
            profile.LastBreakDownData.Rows[0].AddPoints(10);
            return profile;
        }

        static void AssertPlayed(SaveProfile profile)
        {
            Assert.Equal(0.25f, profile.MusicVolume);
            Assert.Equal(0.5f, profile.SfxVolume);
            Assert.Equal(DifficultLevel.Difficult04, profile.CurrentUnlockedLevel);
            Assert.Equal(DifficultLevel.Difficult02, profile.MostRecentSelectedDifficulty);
            Assert.True(profile.GetFlag("TutorialSeen"));
            Assert.Equal(7, profile.GetCounter("SkiJumps"));
            Assert.Equal(9.58, profile.GetBestDisciplineResult(Dash, default).Score);
            Assert.Equal("P1", profile.LastBreakDownData.Rows[0].Player.Name);
            Assert.Equal(10, profile.LastBreakDownData.Rows[0].GetSum());
        }

        // The platform as SteamPlatform leaves it once Steam has let the game in: its cloud on the bridge.
        internal static string NewCloudFolder()
        {
            return Path.Combine(Path.GetTempPath(), "sgc-h8-" + Guid.NewGuid().ToString("N"));
        }

        internal static void SteamWithCloud(string folder)
        {
            SteamworksHost.Reset();
            SteamworksHost.RemoteStorageFolder = folder;
            var platform = new SteamPlatform(new SteamConfiguration { AppId = 480, UsesSteamCloud = true });
            typeof(SteamPlatform).GetProperty("SteamCloud").SetValue(platform,
                new GameObject("SteamPlatformBridge").AddComponent<SteamCloud>());
            CurrentPlatform.Instance = platform;
        }

        internal static void SteamGone(string folder)
        {
            CurrentPlatform.Instance = null;
            SteamworksHost.Reset();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static bool Saving()
        {
            return (bool)typeof(ProfileManager).GetField("isCurrentlySavingAProfile", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(ProfileManager.Instance);
        }

        [Fact]
        public void TheSessionSavesItsProfileToTheSteamCloudAndTheNextSessionLoadsIt()
        {
            string folder = NewCloudFolder();
            try
            {
                EngineHost.Reset();
                SteamWithCloud(folder);
                var session = SessionHost.Start();
                SessionHost.UntilStarted();
                Assert.Same(session.PlayerProfile, ProfileManager.Instance.CurrentProfile);
                Assert.Equal(1f, session.PlayerProfile.MusicVolume); // no slot yet: a new player
                Play(session.PlayerProfile);
                session.SaveGame();
                SessionHost.StepWhile(Saving);
                Assert.True(((SteamPlatform)CurrentPlatform.Instance).SteamCloud.GetStorageElement("slot0.bin") != null, string.Join("\n", SessionHost.Log));

                EngineHost.Reset();
                SteamWithCloud(folder);
                session = SessionHost.Start();
                SessionHost.UntilStarted();
                AssertPlayed(session.PlayerProfile);
                Assert.Equal(-1, ProfileManager.Instance.LastSlot);
            }
            finally
            {
                SteamGone(folder);
            }
        }

        [Fact]
        public void ProfileManagerPCWritesTheSlotFileAndAMissingSlotLoadsAsANewProfile()
        {
            EngineHost.Reset();
            string folder = NewCloudFolder();
            SteamWithCloud(folder);
            SessionHost.Start(); // the breakdown's players are saved by character id through it
            EngineHost.Step();
            var pc = new GameObject("_profileManager").AddComponent<ProfileManagerPC>();
            IProfileManager manager = pc;
            File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
            manager.Init();
            try
            {
                var written = new MemoryStream();
                Play(new SaveProfile()).Save(written);
                bool done = false;
                var runner = new GameObject("Session").AddComponent<CoroutineRunner>();
                runner.Run(manager.SaveGame(2, new MemoryStream(written.ToArray())), () => done = true);
                SessionHost.StepWhile(() => !done);
                manager.LastSlot = 2;

                var read = new MemoryStream();
                done = false;
                runner.Run(manager.GetSaveGame(2, read), () => done = true);
                SessionHost.StepWhile(() => !done);
                read.Position = 0;
                var loaded = new SaveProfile();
                loaded.Load(read);
                AssertPlayed(loaded);
                Assert.Equal(2, PlayerPrefs.GetInt("LastSlot", -1));

                // A slot never written reads as nothing: the profile keeps a new player's state.
                File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
                read = new MemoryStream();
                done = false;
                runner.Run(manager.GetSaveGame(2, read), () => done = true);
                SessionHost.StepWhile(() => !done);
                read.Position = 0;
                var fresh = new SaveProfile();
                fresh.Load(read);
                Assert.Equal(1f, fresh.MusicVolume);
                Assert.Equal(DifficultLevel.Difficult01, fresh.CurrentUnlockedLevel);
                Assert.Empty(fresh.LastBreakDownData.Rows);
            }
            finally
            {
                File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
                SteamGone(folder);
            }
        }
    }

    // What a scene object waiting on the game's YieldInstructions does.
    public class CoroutineRunner : MonoBehaviour
    {
        public void Run(object instruction, Action then)
        {
            StartCoroutine(Wait(instruction, then));
        }

        System.Collections.IEnumerator Wait(object instruction, Action then)
        {
            yield return instruction;
            then();
        }
    }
}
