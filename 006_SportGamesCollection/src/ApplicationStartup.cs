/*
 * Runs the startup sequence as a coroutine. It builds the Steam platform from the sibling Steam
 * data component and, if the screen is not 16:9, switches to the tallest 16:9 resolution on offer.
 * It then initializes the platform, and then the achievements, falling back to a dummy handler.
 * Finally it shows the "Application" loading screen, picks the localization terms, loads the
 * start-up scene additively and hides the loading screen a few frames later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using SportGamesCollection.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Achievements;
using VALTERO.Achievements.DummyBackend;
using VALTERO.Localization;
using VALTERO.Platform;
using VALTERO.Steam;
using VALTERO.Tools;
using Debug = UnityEngine.Debug;

namespace SportGamesCollection
{
    public class ApplicationStartup : MonoBehaviour
    {
        public List<LanguageTerms> AvailableLocalizations = new List<LanguageTerms>();

        public LightweightSerializableSceneReference StartUpScene;

        /// <summary>
        /// Returns the word after a -language= or --language= switch, or null for an empty command
        /// line or no match. The switch must start the line or follow whitespace, and must end it
        /// or be followed by whitespace. For example, "game.exe --language=de -windowed" yields
        /// "de".
        /// </summary>
        public static string ExtractLanguageCodeFromCommandLine(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return null;
            var match = Regex.Match(commandLine, @"(^|\s)--?language=(\w+)($|\s)");
            if (match.Success && match.Groups.Count == 4)
            {
                return match.Groups[2].Value;
            }

            return null;
        }


        /// <summary>
        /// Finds the smallest count at which ratio times count, rounded to two decimals, is a whole
        /// number, and returns (that product, count). For 1920x1080 the ratio is 1.777…; counts 1
        /// to 8 give 1.78, 3.56 … 14.22, and count 9 gives 16.00, so the result is (16, 9).
        /// </summary>
        private static Vector2 GetAspectRatio(int x, int y)
        {
            float currentAspectRatioDecimal = x / (float) y;
            int count = 0;
            while (true)
            {
                count++;
                if (Math.Round(currentAspectRatioDecimal * count, 2) == Mathf.RoundToInt(currentAspectRatioDecimal * count))
                    break;
            }

            return new Vector2((float) Math.Round(currentAspectRatioDecimal * count, 2), count);
        }

        private IEnumerator Start()
        {
            yield return null; // Needed for CoRoutine
            yield return null; // Needed for CoRoutine
            {
                var sw = Stopwatch.StartNew();
                CurrentPlatform.Instance = new SteamPlatform(GetComponent<ApplicationStartupDataSteam>().SteamConfiguration);
                Debug.LogFormat("Platform construction: {0}ms", sw.ElapsedMilliseconds);
            }


            // This makes sure all views are 16:9 ratio because wrong ratio is using not the complete screen, so
            // the last 1,6 percentage are black.
            Debug.LogFormat("Check resolution, current resolution is {0}", Screen.currentResolution.ToString());

            var aspectRatio = GetAspectRatio(Screen.currentResolution.width, Screen.currentResolution.height);
            // A ratio is 16:9 when x/16 equals y/9. (16, 9) gives 1 and 1. 16:10 reduces to (8,
            // 5), which gives 0.5 and 0.556, so it enters the search below.
            if (aspectRatio.x / 16f != aspectRatio.y / 9f)
            {
                Debug.LogError("Actual no 16:9 resolution");
                Resolution toSetResolution = new Resolution();
                var resolutionsList = new List<Resolution>(Screen.resolutions);
                toSetResolution.width = 0;
                toSetResolution.height = 0;
                // Keeps the tallest 16:9 entry in Screen.resolutions; the size starts at 0 so that
                // the first match replaces it.
                foreach (Resolution resolutionToCheck in resolutionsList)
                {
                    var checkAspectRatio = GetAspectRatio(resolutionToCheck.width, resolutionToCheck.height);
                    Debug.LogFormat("Check resolution {0} Ratio: {1}: {2}", resolutionToCheck.ToString(), checkAspectRatio.x, checkAspectRatio.y);
                    if (checkAspectRatio.x / 16f == checkAspectRatio.y / 9f)
                    {
                        Debug.Log("ratio is ok");
                        if (resolutionToCheck.height > toSetResolution.height)
                        {
                            Debug.LogFormat("Set resolution {0}", resolutionToCheck.ToString());
                            toSetResolution = resolutionToCheck;
                        }
                    }
                }

                // Width stays 0 when no 16:9 resolution exists, and the current resolution is then
                // kept. Unity applies SetResolution at the end of the frame, hence the yield.
                if (toSetResolution.width > 0) //if resolution is no 16*9 ratio, then set a available resolution
                {
                    Debug.LogFormat("Set screen {0}", toSetResolution.ToString());
                    Screen.SetResolution(toSetResolution.width, toSetResolution.height, true);
                    yield return null;
                }
            }

            if (CurrentPlatform.Instance != null)
            {
                var sw = Stopwatch.StartNew();
                var startFrames = Time.renderedFrameCount;
                yield return CurrentPlatform.Instance.Initialize();
                Debug.LogFormat("App Initialization: {0}ms, Frames: {1}", sw.ElapsedMilliseconds, Time.renderedFrameCount - startFrames);
            }

            // Without an achievements backend set by this point, a dummy handler is installed, so
            // the initialization below has something to run.
            if (Achievements.Instance == null)
            {
                Achievements.Instance = new DummyAchievementHandler();
            }

            if (Achievements.Instance != null)
            {
                var sw = Stopwatch.StartNew();
                var startFrames = Time.renderedFrameCount;
                yield return Achievements.Instance.Initialize();
                Debug.LogFormat("Achievements Initialization: {0}ms, Frames: {1}", sw.ElapsedMilliseconds, Time.renderedFrameCount - startFrames);
            }

            yield return null;


            LoadingScreen.BeginLoading("Application");

            InitLocalisation();

            yield return SceneManager.LoadSceneAsync(StartUpScene.ScenePath, LoadSceneMode.Additive);

            // Give one more frame to the splash screen to make sure the any objects can be initialized.
            yield return null;
            yield return null;
            yield return null;

            LoadingScreen.FinishLoading("Application");
        }

        /// <summary>
        /// Precedence is command line, then Steam, then "en"; for example, Steam "brazilian"
        /// becomes "pt". If no entry in AvailableLocalizations has the chosen code, the first entry
        /// is used, so the list needs at least one entry.
        /// </summary>
        private void InitLocalisation()
        {
            string chosenLanguageCode = "en";
            if (LanguageCodeFromSteam(out string steamLanguageCode))
                chosenLanguageCode = steamLanguageCode;

            var overrideLanguageCode = ExtractLanguageCodeFromCommandLine(SystemEnvironment.CommandLine);
            if (!string.IsNullOrEmpty(overrideLanguageCode))
            {
                Debug.Log("Overriding language code from commandline with " + overrideLanguageCode);
                chosenLanguageCode = overrideLanguageCode;
            }

            LanguageTerms terms = AvailableLocalizations.Find((x) => x.LanguageCode == chosenLanguageCode);

            LanguageTerms current = terms == null ? AvailableLocalizations[0] : terms;

            Localizer.Instance.Terms = current;
        }

        [UsedImplicitly]
        private static string LanguageCodeFromSystemLanguage()
        {
            // Takes the first two characters of the ISO code that GetISOCode returns for Unity's
            // detected system language.
            return Application.systemLanguage.GetISOCode().Substring(0, 2);
        }

        /// <summary>
        /// Maps Steam's current game language name to a two-letter code. It returns false and a
        /// null code for names not in the table. Both Chinese variants share "zh", and "portuguese"
        /// and "brazilian" share "pt".
        /// </summary>
        private bool LanguageCodeFromSteam(out string languageCode) 
        {
            Dictionary<string, string> languageCodeLookup = new Dictionary<string, string>
            {
                {"arabic", "ar"},
                {"bulgarian", "bg"},
                {"schinese", "zh"},
                {"tchinese", "zh"},
                {"czech", "cs"},
                {"danish", "da"},
                {"dutch", "nl"},
                {"english", "en"},
                {"finnish", "fi"},
                {"french", "fr"},
                {"german", "de"},
                {"greek", "el"},
                {"hungarian", "hu"},
                {"italian", "it"},
                {"japanese", "ja"},
                {"koreana", "ko"},
                {"norwegian", "no"},
                {"polish", "pl"},
                {"portuguese", "pt"},
                {"brazilian", "pt"},
                {"romanian", "ro"},
                {"russian", "ru"},
                {"spanish", "es"},
                {"swedish", "sv"},
                {"thai", "th"},
                {"turkish", "tr"},
                {"ukrainian", "uk"},
            };
            return languageCodeLookup.TryGetValue(Steamworks.SteamApps.GetCurrentGameLanguage(), out languageCode);
        }
    }
}
