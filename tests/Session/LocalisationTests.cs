/*
 * Starts an ApplicationStartup with French, English and German term sets and sets the language
 * Steam reports. It runs the startup's non-public InitLocalisation and then reads one key's
 * translation through the Localizer. German selects the German text, while english and an unknown
 * language both give English. The same test checks how the language code is pulled from a command
 * line.
 */
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Localization;
using Steamworks;
using UnityEngine;
using VALTERO.Localization;
using Xunit;

namespace Tests.Session
{
    // 006 ApplicationStartup's choice of language and the Localizer translating through it.
    public class LocalisationTests
    {
        /// <summary>
        /// Builds a term set holding a single entry: the main-menu confirmation title in the given
        /// language.
        /// </summary>
        static LanguageTerms Language(string code, string text)
        {
            var terms = ScriptableObject.CreateInstance<LanguageTerms>();
            terms.LanguageCode = code;
            terms.Terms.Add(new LanguageTerms.Term { Key = Terms.UI.Confirmation.Title.MainMenu, Text = text });
            return terms;
        }

        // What the start-up scene's ApplicationStartup does once the platform has let the game in.
        static string StartWithSteamLanguage(string steamLanguage)
        {
            // The Steam host is reset on every call, and each call builds a new startup object, so
            // no earlier language carries over.
            SteamworksHost.Reset();
            SteamworksHost.GameLanguage = steamLanguage;
            var startup = new GameObject("ApplicationStartup").AddComponent<ApplicationStartup>();
            // French is listed first, yet an unknown language gives English. So the fallback is
            // English, not simply the first entry.
            startup.AvailableLocalizations.Add(Language("fr", "Menu principal"));
            startup.AvailableLocalizations.Add(Language("en", "Main menu"));
            startup.AvailableLocalizations.Add(Language("de", "Hauptmenü"));
            // Calls the non-public InitLocalisation directly by reflection.
            typeof(ApplicationStartup).GetMethod("InitLocalisation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(startup, null);
            return Terms.UI.Confirmation.Title.MainMenu.Translated();
        }

        [Fact]
        public void SteamsLanguageChoosesTheTermsAndAnUnknownOneFallsBackToEnglish()
        {
            Fresh.Start();
            try
            {
                Assert.Equal("Hauptmenü", StartWithSteamLanguage("german"));
                Assert.Equal("Main menu", StartWithSteamLanguage("english"));
                Assert.Equal("Main menu", StartWithSteamLanguage("esperanto"));
                // Both "--language=" and "-language=" are accepted. A plain "--languages=" does
                // not match and gives null.
                Assert.Equal("de", ApplicationStartup.ExtractLanguageCodeFromCommandLine("SportGames.exe --language=de -developer"));
                Assert.Equal("it", ApplicationStartup.ExtractLanguageCodeFromCommandLine("-language=it"));
                Assert.Null(ApplicationStartup.ExtractLanguageCodeFromCommandLine("SportGames.exe --languages=de"));
            }
            finally
            {
                // Clears the Localizer's terms and the Steam host so that later tests start
                // without them.
                Localizer.Instance.Terms = null;
                SteamworksHost.Reset();
            }
        }
    }
}
