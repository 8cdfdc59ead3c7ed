/*
 * This slalom mode differs from the shared skiing logic only in resetting the player's
 * SlalomPlayerControls variables.
 */
using SportGamesCollection.UI.GameUI.Skiing;
using UnityEngine;

namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeSlalomSkiing : BaseGameLogicModeSkiing
    {
        protected override void ResetPlayerControlVariables(GameObject playerGameObject)
        {
            playerGameObject.GetComponent<SlalomPlayerControls>().ResetVariables();
        }
    }
}
