/*
 * Lets an object cover a stretch of a spline given by a start and an end position.
 */
namespace SportGamesCollection.LevelEditing
{
	public interface ISplineSpanningObject
	{
		float SplinePositionStart { get; set; }
		float SplinePositionEnd { get; set; }
	}
}
