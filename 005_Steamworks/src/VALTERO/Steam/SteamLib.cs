using System;
using UnityEngine;

using Steamworks;

#if STEAM_BUILD

namespace VALTERO.Steam {
	public class SteamLib : MonoBehaviour
	{
		public class SteamOverlayActivatedEvent
		{

		}

		public class Achievement
		{
			uint mMax = 0;

			public Achievement(uint id)
			{
				this.MID = string.Format("NEW_ACHIEVEMENT_1_{0}", id);
				this.mMax = 0;
			}

			public Achievement(uint id, uint max)
			{
				this.MID = id.ToString();
				this.mMax = max;
			}

			public Achievement(string mid)
			{
				this.MID    = mid;
				this.mMax   = 0;
			}

			public Achievement(string mid, uint max)
			{
				this.MID    = mid;
				this.mMax   = max;
			}

			public string MID
			{
				get;
				private set;
			}

			public bool Achieved
			{
				get
				{
					return Achievement.GetAchievementState(MID);
				}
				set
				{
					if (value)
						Achievement.SetAchievementState(MID);
					else
						Achievement.ClearAchievement(MID);
				}
			}

			public int Progress
			{
				get
				{
					if (mMax == 0)
						return 0;
					return (int)GetAchievementState(MID, mMax);
				}
				set
				{
					if (value > mMax)
						return;
					SetAchievementState(MID, (uint)value, mMax);
				}
			}

			public static void ClearAchievement(string mid)
			{
				SteamUserStats.ClearAchievement(mid);
			}

			public static void SetAchievementState(string mid)
			{
				bool prev;
				if (SteamUserStats.GetAchievement(mid, out prev))
				{
					if (!prev)
						Debug.Log("STEAMLIB: Achievement unlocked: " + mid);
					SteamUserStats.SetAchievement(mid);
					Steam.SteamLib.Stat.Sync();
				}
			}

			public static void SetAchievementState(string mid, uint progress, uint max)
			{
				SteamUserStats.IndicateAchievementProgress(mid, progress, max);
			}

			public static bool GetAchievementState(string mid)
			{
				bool r = false;
				SteamUserStats.GetAchievement(mid, out r);
				return r;
			}

			public static uint GetAchievementState(string mid, uint max)
			{
				bool a = false;
				SteamUserStats.GetAchievement(mid, out a);
				return a ? max : 0;
			}
		}

		public abstract class Stat
		{
			public Stat(string mid)
			{
				this.MID = mid;
			}

			public string MID
			{
				get;
				private set;
			}

			public static bool ClearStats(bool withAchievements = false)
			{
				return SteamUserStats.ResetAllStats(withAchievements);
			}

			public static bool Sync()
			{
				bool ret = SteamUserStats.StoreStats();
				if (Steam.SteamLib.instance != null)
					Steam.SteamLib.instance.StatsSyncing = ret;
				if (ret == false)
					Debug.LogError("STEAMLIB: Could not synchronize statistics");

				return ret;
			}
		}

		public class Int_Stat : Stat
		{
			public Int_Stat(string mid) : base(mid)
			{
			}

			public int Value
			{
				get
				{
					return GetStat (MID);
				}
				set
				{
					SetStat (MID, value, true);
				}
			}

			public static void SetStat(string mid, int value, bool autoSync = false)
			{
				Debug.LogFormat("STEAM INTSTAT {0} -> {1}", mid, value);
				if (SteamUserStats.SetStat (mid, value) == true)
				{
					if (autoSync)
						Steam.SteamLib.instance.StatsSyncing = SteamUserStats.StoreStats();
				}
				else
				{
					throw new System.InvalidOperationException("Could not set steam stat " + mid + "!");
				}
			}

			public static int GetStat(string mid)
			{
				int ret = 0;
				if (SteamUserStats.GetStat (mid, out ret) == false)
				{
					throw new System.InvalidOperationException("Could not retrieve steam stat " + mid + "!");
				}
				return ret;
			}
		}

		public class Float_Stat : Stat
		{
			public Float_Stat(string mid) : base(mid)
			{
			}

			public float Value
			{
				get
				{
					return GetStat (MID);
				}
				set
				{
					SetStat (MID, value, true);
				}
			}

			public static void SetStat(string mid, float value, bool autoSync = false)
			{
				Debug.LogFormat("STEAM FLTSTAT {0} -> {1}", mid, value);
				if (SteamUserStats.SetStat (mid, value) == true)
				{
					if (autoSync)
						Steam.SteamLib.instance.StatsSyncing = SteamUserStats.StoreStats();
				}
				else
				{
					throw new System.InvalidOperationException("Could not set steam stat " + mid + "!");
				}
			}

			public static float GetStat(string mid)
			{
				float ret = 0.0f;
				if (SteamUserStats.GetStat (mid, out ret) == false)
				{
					throw new System.InvalidOperationException("Could not retrieve steam stat " + mid + "!");
				}
				return ret;
			}
		}

		private static SteamLib instance   = null;

		private CGameID m_GameID;
		private Callback<GameOverlayActivated_t> m_OverlayActivatedCB;
		private Callback<UserStatsStored_t> m_UserStatsStoredCB;
		private Callback<UserStatsReceived_t> m_UserStatsReceivedCB;
		private Callback<UserAchievementStored_t> m_UserAchievementStoredCB;

		private bool m_bStoreStats  = false;

		public bool StatsSyncing
		{
			get
			{
				return m_bStoreStats;
			}

			internal set
			{
				m_bStoreStats   = value;
			}
		}

		private void Awake()
		{
			if (SteamLib.instance != null)
			{
				Destroy(this.gameObject);
				return;
			}
		}

		private void OnEnable()
		{
			if (instance == null)
				instance	= this;
			m_GameID = new CGameID(SteamUtils.GetAppID());
			Debug.Log("[Steamworks] App-ID " + m_GameID.ToString());
			m_OverlayActivatedCB = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);
			m_UserStatsStoredCB = Callback<UserStatsStored_t>.Create(OnStatsStored);
			m_UserAchievementStoredCB = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
			m_UserStatsReceivedCB = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
			StoreStatsIfNecessary();
		}

		private void StoreStatsIfNecessary()
		{
			m_bStoreStats = SteamUserStats.StoreStats();
		}

		private void OnOverlayActivated(GameOverlayActivated_t pCallback)
		{
			if (Convert.ToBoolean(pCallback.m_bActive))
			{
			}
			else
			{
			}
		}

		private void OnStatsStored(UserStatsStored_t statsStored)
		{
			if (statsStored.m_nGameID == m_GameID.m_GameID)
			{
				Debug.LogFormat ("STEAMLIB: Stored user stats, result={0}", statsStored.m_eResult);
			}
		}

		private void OnStatsReceived(UserStatsReceived_t statsReceived)
		{
			if (statsReceived.m_nGameID == m_GameID.m_GameID)
			{
				Debug.LogFormat ("STEAMLIB: Received user {1} stats, result={0}", statsReceived.m_eResult, statsReceived.m_steamIDUser);
			}
		}

		private void OnAchievementStored(UserAchievementStored_t achievementStored)
		{
			if (achievementStored.m_nGameID == m_GameID.m_GameID)
			{
				Debug.LogFormat (@"STEAMLIB: Stored user achievement, id={0}", achievementStored.m_rgchAchievementName);
			}
		}
	}

}
#endif
