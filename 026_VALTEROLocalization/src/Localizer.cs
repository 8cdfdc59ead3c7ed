namespace VALTERO.Localization
{
    /// <summary>
    /// Turns term keys into the text of the current language. The application sets Terms once at
    /// start; until then, and for any key the current language does not hold, the key itself is
    /// returned, so a missing text shows up on screen as its key.
    /// </summary>
    public class Localizer
    {
        static Localizer mInstance;

        public static Localizer Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new Localizer();
                return mInstance;
            }
        }

        public LanguageTerms Terms { get; set; }

        public static string Translated(string key)
        {
            string text;
            LanguageTerms terms = Instance.Terms;
            if (terms != null && terms.TryGetText(key, out text))
                return text;
            return key;
        }
    }

    public static class LocalizerExtensions
    {
        /// <summary>
        /// The same lookup as Localizer.Translated, written after the key: Terms.UI.Game.Set.Translated().
        /// </summary>
        public static string Translated(this string key)
        {
            return Localizer.Translated(key);
        }
    }
}
