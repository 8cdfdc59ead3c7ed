/*
 * Stores a speed in meters per second and derives km/h and mph from it for display, comparison and
 * culture-aware formatting.
 */
using System;

namespace VALTERO.Tools
{
	public struct SpeedValue : IFormattable
	{
		/// <summary>
		/// This is the only stored value; every other unit is computed from it on each access.
		/// </summary>
		public float MetersPerSecond;

		public float KilometersPerHour { get { return MetersPerSecond * MPS2KPH; } }
		public float MilesPerHour { get { return MetersPerSecond * MPS2MPH; } }

		public static bool operator <( SpeedValue left, SpeedValue right ) { return left.MetersPerSecond < right.MetersPerSecond; }
		public static bool operator >( SpeedValue left, SpeedValue right ) { return left.MetersPerSecond > right.MetersPerSecond; }
		public static bool operator <=( SpeedValue left, SpeedValue right ) { return left.MetersPerSecond <= right.MetersPerSecond; }
		public static bool operator >=( SpeedValue left, SpeedValue right ) { return left.MetersPerSecond >= right.MetersPerSecond; }

		public static SpeedValue FromMetersPerSecond( float mps )
		{
			return new SpeedValue { MetersPerSecond = mps };
		}

		public static SpeedValue FromKilometersPerHour( float kph )
		{
			// Converting back divides by the same factor, so 36 km/h becomes 36 / 3.6 = 10 m/s.
			return new SpeedValue { MetersPerSecond = kph / MPS2KPH };
		}

		public static SpeedValue FromMilesPerHour( float mph )
		{
			return new SpeedValue { MetersPerSecond = mph / MPS2MPH };
		}

		public override string ToString()
		{
			// Uses the current culture and full precision, unlike the formatted overload, which
			// always rounds to fixed decimals.
			return MetersPerSecond.ToString();
		}

		/// <summary>
		/// A null or empty format means "MPS"; for 10 m/s, "KPH" gives 36.00, "KPH0" gives 36 and
		/// "MPH" gives 22.37; any other code throws FormatException.
		/// </summary>
		public string ToString( string format, IFormatProvider formatProvider )
		{
			if(string.IsNullOrEmpty(format) || format == "MPS")
				return MetersPerSecond.ToString("F2", formatProvider);

			if(format == "KPH")
				return KilometersPerHour.ToString("F2", formatProvider);

			if(format == "MPH")
				return MilesPerHour.ToString("F2", formatProvider);

			if(format == "KPH0")
				return KilometersPerHour.ToString("F0", formatProvider);

			if(format == "MPH0")
				return MilesPerHour.ToString("F0", formatProvider);

			throw new System.FormatException("Unsupported format " + format + " used for SpeedValue!");
		}

		public const float MPS2KPH = 3.6f;
		/// <summary>
		/// Meters per second to miles per hour, that is 3600 divided by 1609.344 meters per mile.
		/// </summary>
		public const float MPS2MPH = 2.2369363f;
	}
}
