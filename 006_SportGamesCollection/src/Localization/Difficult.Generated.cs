using VALTERO.Localization;

namespace SportGamesCollection.Localization
{
    public static partial class Terms 
    {
        public static class Difficult 
        {
            /// <summary>
            /// The default title of a difficulty button (DifficultData.Title).
            /// </summary>
            public static readonly string DifferenceTitle = "Difficult.DifferenceTitle";
        }
    }
}
