/*
 * This ski jump mode adds nothing to the behaviour it inherits from BaseGameLogicModeSkiJump.
 */
namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeSkiJump : BaseGameLogicModeSkiJump
    {
        
    }
}
