/*
 * High jump variant of the vertical-jump mode that overrides only its tuning: five attempts and
 * achievable heights from 170 to 266.
 */
namespace SportGamesCollection.GameLogic
{
    public class GameLogicModeHighJump : GameLogicModeVerticalJump
    {
        public GameLogicModeHighJump() { }

        public override int NumberOfAttempts
        {
            get { return 5; }
        }

        public override int MinAchievableHeight
        {
            get { return 170; }
        }

        public override int MaxAchievableHeight
        {
            get { return 266; }
        }
    }
}
