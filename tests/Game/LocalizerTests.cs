/*
 * Checks how Localizer looks up text for a term key in the current language's LanguageTerms. When
 * no language is set, or the key is missing, the key itself comes back. The finally block clears
 * the language so later tests start without one.
 */
using SportGamesCollection.Localization;
using UnityEngine;
using VALTERO.Localization;
using Xunit;

namespace Tests.Game
{
    public class LocalizerTests
    {
        /// <summary>
        /// Builds a language holding a single key-to-text term.
        /// </summary>
        private static LanguageTerms Language(string code, string key, string text)
        {
            var terms = ScriptableObject.CreateInstance<LanguageTerms>();
            terms.LanguageCode = code;
            terms.Terms.Add(new LanguageTerms.Term { Key = key, Text = text });
            return terms;
        }

        [Fact]
        public void TranslatedGivesTheCurrentLanguagesTextAndTheKeyWhereThereIsNone()
        {
            Fresh.Start();
            try
            {
                // With no language loaded, a lookup returns its key unchanged.
                Localizer.Instance.Terms = null;
                Assert.Equal(Terms.UI.Game.SetCount, Localizer.Translated(Terms.UI.Game.SetCount));

                Localizer.Instance.Terms = Language("de", Terms.UI.Game.SetCount, "Satz {0}/{1}");
                // The extension form Translated() gives the same text, and the "{0}/{1}"
                // placeholders then take 1 and 3 through string.Format.
                Assert.Equal("Satz 1/3", string.Format(Terms.UI.Game.SetCount.Translated(), 1, 3));
                // This key is not in the German terms, so the key itself is returned.
                Assert.Equal(Terms.Difficult.DifferenceTitle, Localizer.Translated(Terms.Difficult.DifferenceTitle));
                Assert.Equal(string.Empty, Localizer.Translated(string.Empty));

                // Switching the language switches every later lookup.
                Localizer.Instance.Terms = Language("en", Terms.UI.Game.SetCount, "Set {0}/{1}");
                Assert.Equal("Set {0}/{1}", Localizer.Translated(Terms.UI.Game.SetCount));
            }
            finally
            {
                Localizer.Instance.Terms = null;
            }
        }
    }
}
