using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Steamworks;
using UnityEngine;
using VALTERO.Achievements;
using VALTERO.Logging;
using VALTERO.Platform;
using VALTERO.Steam;
using VALTERO.Versioning;

namespace VALTERO.Steam
{
    public class SteamPlatform : IPlatform
    {
        private static ILogContext Log = new LogContext (typeof (SteamPlatform).FullName);

        private SteamAPIWarningMessageHook_t SteamAPIWarningMessageHook;
        private readonly SteamConfiguration configuration;
        public SteamCloud SteamCloud { get; private set; }
        public SteamLib SteamLib { get; private set; }
        private SteamPlatformUnityBridge Bridge;
        private bool isInitialized;

        public SteamPlatform (SteamConfiguration configuration)
        {
            if (configuration == null) {
                throw new ArgumentNullException ("configuration", "Steam configuration must be passed to platform!");
            }
            this.configuration = configuration;
        }

		private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
		{
			Log.W (pchDebugText.ToString ());
		}

        public YieldInstruction Initialize ()
        {
			Log.I ("Beginning initialization of steam platform");
            GameObject bridgeObject = new GameObject ("SteamPlatformBridge");
            Bridge = bridgeObject.AddComponent<SteamPlatformUnityBridge> ();
            Bridge.platform = this;
            GameObject.DontDestroyOnLoad (bridgeObject);
            return Bridge.StartCoroutine (InitializationRoutine ());
        }

        public string UserName
        {
            get
            {
                return SteamFriends.GetPersonaName();
            }
        }

        protected IEnumerator InitializationRoutine ()
        {
            try {
                try {
                    if (SteamAPI.RestartAppIfNecessary (new AppId_t (configuration.AppId))) {
                        Application.Quit ();
                        yield break;
                    }
                } catch (DllNotFoundException e) {
                    Log.E("Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
                    Application.Quit ();
                    yield break;
                }

                isInitialized = SteamAPI.Init ();
                if (!isInitialized) {
                    Log.E ("SteamAPI_Init() failed", this);
                    Application.Quit ();
                    yield break;
                }

            } catch (Exception e) {
                Log.X (e);
                Application.Quit ();
            }

            bool statsReceived = false;
            Callback<UserStatsReceived_t> m_UserStatsReceivedCB = new Callback<UserStatsReceived_t> ((x) => { Log.I ("Received stats {0}", x.m_eResult); statsReceived = true; });
            
            try {
                GameVersion.SetSteamVersionSuffix();
                SteamUserStats.RequestCurrentStats();
            } catch (Exception e) {
                Log.X (e);
                Application.Quit ();
            }

            while (!statsReceived)
                yield return null;

            m_UserStatsReceivedCB.Unregister();
            m_UserStatsReceivedCB   = null;
            GC.Collect();

			try {
	            Achievements.Achievements.Instance = new SteamAchievementHandler (configuration);

	            CheckStatisticsVersion ();

	            SteamAPIWarningMessageHook = SteamAPIDebugTextHook;
	            SteamClient.SetWarningMessageHook (SteamAPIWarningMessageHook);

	            SteamUtils.SetOverlayNotificationPosition (ENotificationPosition.k_EPositionBottomRight);

	            if (configuration.UsesSteamCloud) {
	                SteamCloud = Bridge.gameObject.AddComponent<SteamCloud> ();
	            }

	            SteamLib = Bridge.gameObject.AddComponent<SteamLib> ();

	            Log.I ("Steamworks initialized");
			} catch (Exception ex1) {
				Log.X (ex1);
				Application.Quit ();
			}
            yield break;
        }

        [Conditional("STEAM_BUILD")]
        private void CheckStatisticsVersion ()
        {
            if (!string.IsNullOrEmpty (configuration.AchievementsResetCounterStatId)) {
                var currentResetCounter = SteamLib.Int_Stat.GetStat (configuration.AchievementsResetCounterStatId);
                if (currentResetCounter != configuration.AchievementsResetCounter) {
                    SteamLib.Stat.ClearStats (true);
                    SteamLib.Stat.Sync ();
                    SteamLib.Int_Stat.SetStat (configuration.AchievementsResetCounterStatId, configuration.AchievementsResetCounter);
                }
            }
        }

        private class SteamPlatformUnityBridge : MonoBehaviour
        {
            public SteamPlatform platform;

            private void OnDestroy ()
            {
                if (platform.isInitialized)
                    SteamAPI.Shutdown ();
            }

            private void Update ()
            {
                if (platform.isInitialized)
                    SteamAPI.RunCallbacks ();
            }
        }

        private class SteamAchievementHandler : IAchievements
        {
            private readonly SteamConfiguration configuration;

            public SteamAchievementHandler (SteamConfiguration configuration)
            {
                this.configuration = configuration;
            }

            public YieldInstruction Initialize ()
            {
                return null;
            }

            public void Unlock (Achievement achievement)
            {
#if STEAM_BUILD
                string acheivementId = achievement.Id;
                int achievementIndex = configuration.Achievements.FindIndex (x => x.Achievement == achievement);
                if (achievementIndex >= 0) {
                    acheivementId = configuration.Achievements [achievementIndex].SteamAchievementId;
                }
                SteamLib.Achievement.SetAchievementState (acheivementId);
#endif
            }
        }
    }
}
