/*
 * Lets an object be placed at one float position along a spline.
 */
namespace SportGamesCollection.LevelEditing
{
	public interface ISplinePositionableObject
	{
		float SplinePosition { get; set; }
	}
}
