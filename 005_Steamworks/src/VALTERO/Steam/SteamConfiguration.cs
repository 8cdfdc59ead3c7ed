using System;
using System.Collections.Generic;
using VALTERO.Achievements;

namespace VALTERO.Steam
{
    /// <summary>
    /// The game's Steam settings, set on the startup object (ApplicationStartupDataSteam) and
    /// handed to SteamPlatform.
    /// </summary>
    [Serializable]
    public class SteamConfiguration
    {
        /// <summary>
        /// The game's Steam app id, checked by the start-through-Steam test.
        /// </summary>
        public uint AppId;

        /// <summary>
        /// Whether the platform adds a SteamCloud for the save games.
        /// </summary>
        public bool UsesSteamCloud;

        /// <summary>
        /// The int stat that holds how often the achievements were reset; empty turns the check
        /// off.
        /// </summary>
        public string AchievementsResetCounterStatId;

        /// <summary>
        /// When the stat differs from this, all stats and achievements are cleared once and the
        /// stat is set to it.
        /// </summary>
        public int AchievementsResetCounter;

        /// <summary>
        /// The Steam id of each achievement whose id differs on Steam; an achievement not listed
        /// unlocks under its own Id.
        /// </summary>
        public List<AchievementMapping> Achievements = new List<AchievementMapping> ();

        [Serializable]
        public class AchievementMapping
        {
            public Achievement Achievement;
            public string SteamAchievementId;
        }
    }
}
