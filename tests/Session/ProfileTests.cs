/*
 * Play fills a profile with known values, and AssertPlayed checks all of them: volumes, difficulty
 * levels, a flag, a counter, a best result and a one-player breakdown. The first test fills the
 * session's profile, saves it to slot 0 in a Steam cloud folder, and checks that a second session
 * loads the same values. The second test drives ProfileManagerPC on slot 2. It writes a saved
 * profile, reads it back, then deletes the file and reads again to get a new player's defaults.
 * CoroutineRunner lets the test wait on the manager's YieldInstructions by stepping frames until a
 * callback fires.
 */
using System;
using System.IO;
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
        /// <summary>
        /// Key for the best result: discipline name together with difficulty.
        /// </summary>
        static readonly SaveProfile.DisciplineVariant Dash = new SaveProfile.DisciplineVariant
            { DisciplineName = "Dash100m", Difficulty = DifficultLevel.Difficult03 };

        static SaveProfile Play(SaveProfile profile)
        {
            profile.MusicVolume = 0.25f;
            profile.SfxVolume = 0.5f;
            profile.CurrentUnlockedLevel = DifficultLevel.Difficult04;
            profile.MostRecentSelectedDifficulty = DifficultLevel.Difficult02;
            profile.SetFlag("TutorialSeen", true);
            // Two changes of 3 and 4, which AssertPlayed expects to read back as 7.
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
            // default is passed as the fallback result for when none is stored.
            Assert.Equal(9.58, profile.GetBestDisciplineResult(Dash, default).Score);
            Assert.Equal("P1", profile.LastBreakDownData.Rows[0].Player.Name);
            Assert.Equal(10, profile.LastBreakDownData.Rows[0].GetSum());
        }

        [Fact]
        public void TheSessionSavesItsProfileToTheSteamCloudAndTheNextSessionLoadsIt()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                var session = SessionHost.Start();
                SessionHost.UntilStarted();
                Assert.Same(session.PlayerProfile, ProfileManager.Instance.CurrentProfile);
                // Before anything is saved, the profile has a new player's music volume of 1.
                Assert.Equal(1f, session.PlayerProfile.MusicVolume); // no slot yet: a new player
                Play(session.PlayerProfile);
                session.SaveGame();
                // Steps frames while the saving screen reports saving.
                SessionHost.StepWhile(() => SportGamesCollection.UI.SavingScreen.IsSaving);
                // Slot 0 in the cloud folder now holds data.
                Assert.True(((SteamPlatform)CurrentPlatform.Instance).SteamCloud.GetStorageElement("slot0.bin").Size > 0);

                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                session = SessionHost.Start();
                SessionHost.UntilStarted();
                AssertPlayed(session.PlayerProfile);
                Assert.Equal(-1, ProfileManager.Instance.LastSlot);
            }
            finally
            {
                SessionHost.SteamGone(folder);
            }
        }

        [Fact]
        public void ProfileManagerPCWritesTheSlotFileAndAMissingSlotLoadsAsANewProfile()
        {
            Fresh.Start();
            string folder = SessionHost.NewCloudFolder();
            SessionHost.SteamWithCloud(folder);
            SessionHost.Start(); // the breakdown's players are saved by character id through it
            EngineHost.Step();
            IProfileManager manager = new GameObject("_profileManager").AddComponent<ProfileManagerPC>();
            // Removes any slot-2 file left from earlier runs before the manager starts.
            File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
            manager.Init();
            var runner = new GameObject("Session").AddComponent<CoroutineRunner>();
            // Starts the instruction on the runner and steps frames until its callback sets done.
            void Await(YieldInstruction instruction)
            {
                bool done = false;
                runner.Run(instruction, () => done = true);
                SessionHost.StepWhile(() => !done);
            }
            SaveProfile Read()
            {
                // GetSaveGame writes into the stream. Position is reset to 0 so Load reads from
                // the first byte.
                var read = new MemoryStream();
                Await(manager.GetSaveGame(2, read));
                read.Position = 0;
                var loaded = new SaveProfile();
                loaded.Load(read);
                return loaded;
            }
            try
            {
                var written = new MemoryStream();
                Play(new SaveProfile()).Save(written);
                // ToArray copies all bytes no matter where the position is, and the new stream
                // starts at 0.
                Await(manager.SaveGame(2, new MemoryStream(written.ToArray())));
                // Setting LastSlot is expected to store 2 under "LastSlot" in PlayerPrefs.
                manager.LastSlot = 2;
                AssertPlayed(Read());
                Assert.Equal(2, PlayerPrefs.GetInt("LastSlot", -1));

                // A slot never written reads as nothing: the profile keeps a new player's state.
                File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
                var fresh = Read();
                // A missing file gives music volume 1, Difficult01 and an empty breakdown.
                Assert.Equal(1f, fresh.MusicVolume);
                Assert.Equal(DifficultLevel.Difficult01, fresh.CurrentUnlockedLevel);
                Assert.Empty(fresh.LastBreakDownData.Rows);
            }
            finally
            {
                // The slot-2 file is removed even when an assertion fails.
                File.Delete(Path.Combine(Application.persistentDataPath, "slot2.bin"));
                SessionHost.SteamGone(folder);
            }
        }
    }

    // What a scene object waiting on the game's YieldInstructions does.
    public class CoroutineRunner : MonoBehaviour
    {
        /// <summary>
        /// Starts a coroutine on this object that yields the instruction once and then calls then.
        /// Unity resumes it only after the instruction completes.
        /// </summary>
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
