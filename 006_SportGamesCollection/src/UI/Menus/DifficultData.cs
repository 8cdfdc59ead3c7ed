/*
 * Holds, for one difficulty button, the difficulty level it stands for and the localization key of
 * its title.
 */
using UnityEngine;
using VALTERO.Localization;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;

namespace SportGamesCollection.UI.Menus
{
    public class DifficultData : MonoBehaviour
    {
        public DifficultLevel Difficult;
        [LocalizedTerm(typeof(Terms.Difficult), nameof(Terms.Difficult.DifferenceTitle))]
        public string Title = string.Empty;

    }
}
