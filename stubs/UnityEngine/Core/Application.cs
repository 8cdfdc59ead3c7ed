// Stand-in for UnityEngine's Application, RuntimePlatform and SystemLanguage (the Unity engine
// cannot be had here): Quit ends the frame loop (EngineHost.Run stops after the frame);
// persistentDataPath is a folder on this machine (SGC_PERSISTENT_DATA_PATH may point it elsewhere,
// else under the system temp folder), made when asked for; platform and systemLanguage are this
// machine's; logMessageReceived carries what Debug logs.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine {
    public enum RuntimePlatform {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32
    }

    public enum SystemLanguage {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        private static readonly object s_LogLock = new object();

        public static void Quit() {
            CoreLoop.RequestQuit();
        }

        public static bool isPlaying {
            get { return true; }
        }

        public static bool isEditor {
            get { return false; }
        }

        public static RuntimePlatform platform {
            get {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    return RuntimePlatform.WindowsPlayer;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                    return RuntimePlatform.OSXPlayer;
                }
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// The product name, company name and engine version are fixed strings in this stub; Unity
        /// reads the first two from the project's player settings and reports the version of the
        /// engine that is running.
        /// </summary>
        public static string productName {
            get { return "Sport Games Collection"; }
        }

        public static string companyName {
            get { return "DefaultCompany"; }
        }

        public static string unityVersion {
            get { return "2019.4.40f1"; }
        }

        /// <summary>
        /// Unity keeps this folder in the user's profile, for example under AppData/LocalLow on
        /// Windows or ~/.config/unity3d on Linux, rather than under the temp folder as this stub
        /// does when the variable is unset.
        /// </summary>
        public static string persistentDataPath {
            get {
                string path = Environment.GetEnvironmentVariable("SGC_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) {
                    path = Path.Combine(Path.GetTempPath(), "unity3d", companyName, productName);
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static SystemLanguage systemLanguage {
            get { return LanguageOf(CultureInfo.CurrentUICulture); }
        }

        private static SystemLanguage LanguageOf(CultureInfo culture) {
            switch (culture.TwoLetterISOLanguageName) {
                case "af": return SystemLanguage.Afrikaans;
                case "ar": return SystemLanguage.Arabic;
                case "eu": return SystemLanguage.Basque;
                case "be": return SystemLanguage.Belarusian;
                case "bg": return SystemLanguage.Bulgarian;
                case "ca": return SystemLanguage.Catalan;
                case "zh":
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW", StringComparison.Ordinal) || culture.Name.EndsWith("HK", StringComparison.Ordinal)
                        ? SystemLanguage.ChineseTraditional
                        : SystemLanguage.ChineseSimplified;
                case "cs": return SystemLanguage.Czech;
                case "da": return SystemLanguage.Danish;
                case "nl": return SystemLanguage.Dutch;
                case "en": return SystemLanguage.English;
                case "et": return SystemLanguage.Estonian;
                case "fo": return SystemLanguage.Faroese;
                case "fi": return SystemLanguage.Finnish;
                case "fr": return SystemLanguage.French;
                case "de": return SystemLanguage.German;
                case "el": return SystemLanguage.Greek;
                case "he": return SystemLanguage.Hebrew;
                case "hu": return SystemLanguage.Hungarian;
                case "is": return SystemLanguage.Icelandic;
                case "id": return SystemLanguage.Indonesian;
                case "it": return SystemLanguage.Italian;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "lv": return SystemLanguage.Latvian;
                case "lt": return SystemLanguage.Lithuanian;
                case "nb":
                case "nn":
                case "no": return SystemLanguage.Norwegian;
                case "pl": return SystemLanguage.Polish;
                case "pt": return SystemLanguage.Portuguese;
                case "ro": return SystemLanguage.Romanian;
                case "ru": return SystemLanguage.Russian;
                case "hr":
                case "sr":
                case "bs": return SystemLanguage.SerboCroatian;
                case "sk": return SystemLanguage.Slovak;
                case "sl": return SystemLanguage.Slovenian;
                case "es": return SystemLanguage.Spanish;
                case "sv": return SystemLanguage.Swedish;
                case "th": return SystemLanguage.Thai;
                case "tr": return SystemLanguage.Turkish;
                case "uk": return SystemLanguage.Ukrainian;
                case "vi": return SystemLanguage.Vietnamese;
                // A machine with no language set (the invariant culture) is taken as English.
                case "iv": return SystemLanguage.English;
                default: return SystemLanguage.Unknown;
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null) {
                threaded(condition, stackTrace, type);
            }
            LogCallback handlers = logMessageReceived;
            if (handlers != null) {
                // Unity raises it on the main thread only, one message at a time; here it is raised
                // on the thread that logs, but still one message at a time.
                lock (s_LogLock) {
                    handlers(condition, stackTrace, type);
                }
            }
        }

        internal static bool AskWantsToQuit() {
            Func<bool> handlers = wantsToQuit;
            if (handlers == null) {
                return true;
            }
            foreach (Delegate handler in handlers.GetInvocationList()) {
                try {
                    if (!((Func<bool>)handler)()) {
                        return false;
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            return true;
        }

        internal static void RaiseQuitting() {
            Action handlers = quitting;
            if (handlers != null) {
                try {
                    handlers();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetSettings() {
        }
    }
}
