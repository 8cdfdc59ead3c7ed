using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
public static class TriangleCalculator
{
	public struct TriangleSides
	{
		public float a, b, c;
		public static TriangleSides FromTriangleCorners(Vector2 p1, Vector2 p2, Vector2 p3)
		{
			return new TriangleSides
			{
				a = Vector2.Distance(p1,p2),
				b = Vector2.Distance(p2,p3),
				c = Vector2.Distance(p3,p1)
			};
		}
	}

	/// <summary>
	/// Heron's formula from the three side lengths.
	/// </summary>
	public static float Area(TriangleSides sides)
	{
		var p = (sides.a + sides.b + sides.c)/2;
		// Rounding on nearly collinear points can make the product slightly negative, so it is clamped to zero.
		return Mathf.Sqrt(Mathf.Max(0f, p*(p-sides.a)*(p-sides.b)*(p-sides.c)));
	}

	public static float CircumscribedCircleRadius(TriangleSides sides)
	{
		var area = Area(sides);
		// Degenerate or collinear corners have no finite circumcircle, so a straight line is
		// reported as infinite radius.
		if (area < float.Epsilon)
		{
			return float.PositiveInfinity;
		}

		// Circumradius R = abc / (4 * area). Example: sides 3, 4, 5 with area 6 give 60/24 = 2.5.
		return sides.a*sides.b*sides.c/(4*area);
	}
}
}
