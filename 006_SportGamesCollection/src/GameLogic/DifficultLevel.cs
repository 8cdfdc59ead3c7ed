/*
 * Five difficulty steps whose underlying values run 0 to 4 in declaration order.
 */
namespace SportGamesCollection.GameLogic
{
	public enum DifficultLevel
	{
		Difficult01 = 0,
		Difficult02 = 1,
		Difficult03 = 2,
		Difficult04 = 3,
		Difficult05 = 4,
	}
}
