// Host-facing part of the Steamworks stand-in (no part of Steamworks.NET): what the Steam client
// and the app's Steamworks settings would give, set by the host (player/, a test). The stats (int
// or float) and achievements the app defines (with their defaults), the app id, the user's name,
// the game language, and the folder and quota of the remote storage. Reset forgets the user's
// stats and achievements, the definitions and the queued callbacks; the files in the folder stay.
using System;

namespace Steamworks {
    public static class SteamworksHost {
        private static readonly object s_Lock = new object();
        private static uint s_AppId;
        private static string s_PersonaName = Environment.UserName;
        private static string s_GameLanguage = "english";
        private static string s_RemoteStorageFolder;
        private static ulong s_RemoteStorageQuota = DefaultRemoteStorageQuota;

        // What a Steam app gets unless its settings give more.
        public const ulong DefaultRemoteStorageQuota = 100UL * 1024UL * 1024UL;

        public static uint AppId {
            get { lock (s_Lock) { return s_AppId; } }
            set { lock (s_Lock) { s_AppId = value; } }
        }

        public static string PersonaName {
            get { lock (s_Lock) { return s_PersonaName; } }
            set { lock (s_Lock) { s_PersonaName = value ?? string.Empty; } }
        }

        // Steam's language name (english, german, schinese, ...).
        public static string GameLanguage {
            get { lock (s_Lock) { return s_GameLanguage; } }
            set { lock (s_Lock) { s_GameLanguage = value ?? string.Empty; } }
        }

        // Where the remote storage keeps its files: the folder set here, else the one
        // SGC_STEAM_REMOTE_STORAGE_PATH names, else "SteamRemoteStorage" in
        // Application.persistentDataPath.
        public static string RemoteStorageFolder {
            get {
                string folder;
                lock (s_Lock) {
                    folder = s_RemoteStorageFolder;
                }
                if (string.IsNullOrEmpty(folder)) {
                    folder = Environment.GetEnvironmentVariable("SGC_STEAM_REMOTE_STORAGE_PATH");
                }
                if (string.IsNullOrEmpty(folder)) {
                    folder = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "SteamRemoteStorage");
                }
                return System.IO.Path.GetFullPath(folder);
            }
            set { lock (s_Lock) { s_RemoteStorageFolder = value; } }
        }

        public static ulong RemoteStorageQuota {
            get { lock (s_Lock) { return s_RemoteStorageQuota; } }
            set { lock (s_Lock) { s_RemoteStorageQuota = value; } }
        }

        public static void DefineStat(string name, int defaultValue) {
            SteamUserStats.Define(name, false, defaultValue);
        }

        public static void DefineStat(string name, float defaultValue) {
            SteamUserStats.Define(name, true, defaultValue);
        }

        public static void DefineAchievement(string name) {
            SteamUserStats.Define(name, false, 0, true);
        }

        // Back to no definitions, no stats loaded, nothing queued or listening, and the default
        // app id, name, language, folder and quota.
        public static void Reset() {
            SteamUserStats.Reset();
            CallbackQueue.Reset();
            lock (s_Lock) {
                s_AppId = 0;
                s_PersonaName = Environment.UserName;
                s_GameLanguage = "english";
                s_RemoteStorageFolder = null;
                s_RemoteStorageQuota = DefaultRemoteStorageQuota;
            }
        }
    }
}
