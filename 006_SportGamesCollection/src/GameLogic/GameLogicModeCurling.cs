/*
 * Curling mode that adds nothing beyond its curling base class.
 */
namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeCurling : BaseGameLogicModeCurling
    {
        public GameLogicModeCurling() { }
    }
}
