// Stand-in for Steamworks.NET's SteamAPI, SteamClient, SteamUtils, SteamFriends and SteamApps: the
// Steam client is not running here, and Steam is a licence and sign-in service. So
// RestartAppIfNecessary always answers that the app must be restarted through Steam, and Init
// always fails; nothing (a setting, the date, an argument, the environment) changes that. The other
// calls answer from local data (SteamworksHost): the app id, the user's name, the game language.
// RunCallbacks hands out the callbacks the stand-in's calls have queued.

namespace Steamworks {
    public static class SteamAPI {
        // This copy was not started by a running Steam client, so it must be restarted through it.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) {
            return true;
        }

        // No Steam client to connect to.
        public static bool Init() {
            return false;
        }

        public static void Shutdown() {
        }

        public static void RunCallbacks() {
            CallbackQueue.Run();
        }
    }

    public static class SteamClient {
        // The stand-in has no warnings to send, so the hook is never called.
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) {
        }
    }

    public static class SteamUtils {
        public static AppId_t GetAppID() {
            return new AppId_t(SteamworksHost.AppId);
        }

        // There is no overlay here to place notifications in.
        public static void SetOverlayNotificationPosition(ENotificationPosition eNotificationPosition) {
        }
    }

    public static class SteamFriends {
        public static string GetPersonaName() {
            return SteamworksHost.PersonaName;
        }
    }

    public static class SteamApps {
        public static string GetCurrentGameLanguage() {
            return SteamworksHost.GameLanguage;
        }
    }
}
