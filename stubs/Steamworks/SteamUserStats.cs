// Stand-in for Steamworks.NET's SteamUserStats (the Steam client cannot be had here): the user's
// stats and achievements, kept in memory. Only the stats and achievements the app defines exist
// (SteamworksHost.DefineStat/DefineAchievement, as on Steam's side); none of them can be read or
// changed before RequestCurrentStats' UserStatsReceived_t is handed out by SteamAPI.RunCallbacks.
// An int stat takes only ints, a float stat only floats. StoreStats queues UserStatsStored_t, and a
// UserAchievementStored_t for each achievement unlocked since the last store.
using System.Collections.Generic;

namespace Steamworks {
    /// <summary>
    /// Keeps each defined stat as a double with its default, and each achievement as unlocked and
    /// stored flags, in dictionaries under one lock. Nothing reaches Steam's servers, so, unlike
    /// Steam, the values last only as long as the process, and Reset clears them. All getters and
    /// setters go through FindStat or FindAchievement, which give null until the received flag is
    /// set. That flag is set by the RequestCurrentStats callback as it is handed out, before its
    /// listeners run.
    /// </summary>
    public static class SteamUserStats {
        private sealed class Stat {
            public bool IsFloat;
            public double Default;
            public double Value;
        }

        private sealed class Achievement {
            public bool Achieved;
            public bool Stored;
        }

        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, Stat> s_Stats = new Dictionary<string, Stat>();
        private static readonly Dictionary<string, Achievement> s_Achievements = new Dictionary<string, Achievement>();
        private static bool s_Received;

        internal static void Define(string name, bool isFloat, double defaultValue, bool achievement = false) {
            if (string.IsNullOrEmpty(name)) {
                throw new System.ArgumentException("A stat or achievement needs a name.", "name");
            }
            lock (s_Lock) {
                if (achievement) {
                    s_Achievements[name] = new Achievement();
                } else {
                    s_Stats[name] = new Stat { IsFloat = isFloat, Default = defaultValue, Value = defaultValue };
                }
            }
        }

        internal static void Reset() {
            lock (s_Lock) {
                s_Stats.Clear();
                s_Achievements.Clear();
                s_Received = false;
            }
        }

        private static ulong GameId() {
            return new CGameID(SteamUtils.GetAppID()).m_GameID;
        }

        public static bool RequestCurrentStats() {
            // The user id in this callback is 0 here, unlike Steam, which gives the Steam ID of
            // the user whose stats were received; the result here is always OK.
            CallbackQueue.Post(new UserStatsReceived_t { m_nGameID = GameId(), m_eResult = EResult.k_EResultOK, m_steamIDUser = new CSteamID(0UL) },
                () => { lock (s_Lock) { s_Received = true; } });
            return true;
        }

        public static bool GetStat(string pchName, out int pData) {
            lock (s_Lock) {
                Stat stat = FindStat(pchName, false);
                pData = stat == null ? 0 : (int)stat.Value;
                return stat != null;
            }
        }

        public static bool GetStat(string pchName, out float pData) {
            lock (s_Lock) {
                Stat stat = FindStat(pchName, true);
                pData = stat == null ? 0f : (float)stat.Value;
                return stat != null;
            }
        }

        public static bool SetStat(string pchName, int nData) {
            lock (s_Lock) {
                Stat stat = FindStat(pchName, false);
                if (stat != null) {
                    stat.Value = nData;
                }
                return stat != null;
            }
        }

        public static bool SetStat(string pchName, float fData) {
            lock (s_Lock) {
                Stat stat = FindStat(pchName, true);
                if (stat != null) {
                    stat.Value = fData;
                }
                return stat != null;
            }
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved) {
            lock (s_Lock) {
                Achievement achievement = FindAchievement(pchName);
                pbAchieved = achievement != null && achievement.Achieved;
                return achievement != null;
            }
        }

        public static bool SetAchievement(string pchName) {
            lock (s_Lock) {
                Achievement achievement = FindAchievement(pchName);
                if (achievement != null) {
                    achievement.Achieved = true;
                }
                return achievement != null;
            }
        }

        public static bool ClearAchievement(string pchName) {
            lock (s_Lock) {
                Achievement achievement = FindAchievement(pchName);
                if (achievement != null) {
                    achievement.Achieved = false;
                    achievement.Stored = false;
                }
                return achievement != null;
            }
        }

        // Shows the progress (here: nowhere); neither sets nor unlocks anything. Fails for an
        // achievement already unlocked or progress that is not below the maximum.
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) {
            lock (s_Lock) {
                Achievement achievement = FindAchievement(pchName);
                return achievement != null && !achievement.Achieved && nCurProgress < nMaxProgress;
            }
        }

        public static bool ResetAllStats(bool bAchievementsToo) {
            lock (s_Lock) {
                if (!s_Received) {
                    return false;
                }
                foreach (Stat stat in s_Stats.Values) {
                    stat.Value = stat.Default;
                }
                if (bAchievementsToo) {
                    foreach (Achievement achievement in s_Achievements.Values) {
                        achievement.Achieved = false;
                        achievement.Stored = false;
                    }
                }
                return true;
            }
        }

        public static bool StoreStats() {
            ulong gameId = GameId();
            lock (s_Lock) {
                if (!s_Received) {
                    return false;
                }
                CallbackQueue.Post(new UserStatsStored_t { m_nGameID = gameId, m_eResult = EResult.k_EResultOK });
                foreach (KeyValuePair<string, Achievement> pair in s_Achievements) {
                    if (pair.Value.Achieved && !pair.Value.Stored) {
                        pair.Value.Stored = true;
                        CallbackQueue.Post(new UserAchievementStored_t { m_nGameID = gameId, m_rgchAchievementName = pair.Key });
                    }
                }
                return true;
            }
        }

        private static Stat FindStat(string name, bool isFloat) {
            Stat stat;
            if (!s_Received || name == null || !s_Stats.TryGetValue(name, out stat) || stat.IsFloat != isFloat) {
                return null;
            }
            return stat;
        }

        private static Achievement FindAchievement(string name) {
            Achievement achievement;
            if (!s_Received || name == null || !s_Achievements.TryGetValue(name, out achievement)) {
                return null;
            }
            return achievement;
        }
    }
}
