/*
 * Downhill skiing mode on the skiing base; its only override resets the DownhillPlayerControls
 * component on the skier it is given.
 */
using UnityEngine;
using SportGamesCollection.UI.GameUI.Skiing;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeDownhillSkiing : BaseGameLogicModeSkiing
    {
        public GameLogicModeDownhillSkiing() { }

        protected override void ResetPlayerControlVariables(GameObject currentSkier)
        {
            currentSkier.GetComponent<DownhillPlayerControls>().ResetVariables();
        }
    }
}
