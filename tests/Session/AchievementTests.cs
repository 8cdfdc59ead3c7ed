/*
 * Plays a single 100m dash with the debug achievement backend installed, then calls the master
 * achievement check directly with the race's results. Unlocks are read as the JSON string the
 * debug backend stores in PlayerPrefs. Asset and Unlocked are also used by CompetitionTests.
 */
using SportGamesCollection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;
using UnityEngine;
using VALTERO.Achievements;
using Xunit;
using SaveProfile = SportGamesCollection.Profile.Profile;

namespace Tests.Session
{
    // 006 the game's achievement unlockers: the dash record (SG) and a master achievement (WG).
    public class AchievementTests
    {
        /// <summary>
        /// Sets the name to the id, so every id can be found in the stored JSON.
        /// </summary>
        internal static Achievement Asset(string id)
        {
            var achievement = ScriptableObject.CreateInstance<Achievement>();
            achievement.Id = id;
            achievement.DescriptiveName = id;
            return achievement;
        }

        internal static string Unlocked()
        {
            return PlayerPrefs.GetString("achievements");
        }

        [Fact]
        public void ASingleDashUnlocksTheRecordAndTheMasterNeedsFirstPlaceOnEveryDifficulty()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                // The debug backend is installed after the Steam setup, so unlocks land in
                // PlayerPrefs under "achievements".
                Achievements.Instance = new VALTERO.Achievements.DebugBackend.AchievementHandler("achievements");
                Achievements.Instance.Initialize();
                // The callback gets the session and gives the SG unlocker the dash-record asset
                // and a 60-second limit, which the single dash is expected to earn.
                var race = SingleEventTests.PlaySingleDash(DifficultLevel.Difficult05, session =>
                {
                    var sg = (SGAchievementUnlocker)CommonAchievementUnlocker.Instance;
                    sg.SG_DashRecord = Asset("SG_DashRecord");
                    sg.SG_DashRecordSeconds = 60f;
                });
                Assert.Contains("SG_DashRecord", Unlocked());

                // As the winter disciplines' screens ask it when their results are in.
                var master = new GameObject("WinterUnlocker").AddComponent<WGAchievementUnlocker>();
                master.WG_BobMaster = Asset("WG_BobMaster");
                var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.LowIsBest);
                foreach (var state in race.PlayerStates)
                    result.AddPlayerScore(state.Description, ((BaseGameLogicModeRunning.BaseRunningPlayerState)state).FinalTimeSeconds, false);
                var profile = (SaveProfile)ProfileManager.Instance.CurrentProfile;
                // Records first place (Placement 0) on three difficulties; the race itself was run
                // at Difficult05.
                foreach (var level in new[] { DifficultLevel.Difficult01, DifficultLevel.Difficult02, DifficultLevel.Difficult04 })
                    profile.SetBestDisciplineResult(new SaveProfile.DisciplineVariant { DisciplineName = "Dash100m", Difficulty = level },
                        new SaveProfile.DisciplineScore { Score = 12, Placement = 0 });
                PersistentApplicationManager.CheckMasterAchievementUnlock(result, master.WG_BobMaster, race);
                Assert.DoesNotContain("WG_BobMaster", Unlocked()); // Difficult03 was never won

                profile.SetBestDisciplineResult(new SaveProfile.DisciplineVariant { DisciplineName = "Dash100m", Difficulty = DifficultLevel.Difficult03 },
                    new SaveProfile.DisciplineScore { Score = 12, Placement = 0 });
                // With Difficult03 also won, the same check now unlocks the master achievement.
                PersistentApplicationManager.CheckMasterAchievementUnlock(result, master.WG_BobMaster, race);
                Assert.Contains("WG_BobMaster", Unlocked());
            }
            finally
            {
                Achievements.Instance = null;
                // Undoes the Steam and cloud setup made for this folder.
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
