/*
 * Stores a distance as one float in meters and derives kilometers, miles and yards from it on
 * every read and write, so all conversions and comparisons go through that single field. The
 * custom format strings choose either a fixed unit with two decimals or a unit scaled to the
 * magnitude with one decimal and a unit suffix.
 */
using System;
using System.Text.Formatting;

namespace VALTERO.Tools
{
	public partial struct DistanceValue : IFormattable, IStringFormattable
	{
		// base unit
		public float Meters;

		// constants for conversion
		const float Meters2Miles = 0.0006213712f;
		const float Meters2Yards = 1.0936133f;

		const string MetersFormat = "F2";
		const string KiloMetersFormat = "F2";
		const string MileFormat = "F2";

		const string MetricScaledKilometersFormat = "F1";
		const string MetricScaledMetersFormat = "F1";
		const string MetricScaledCentimetersFormat = "F1";
		const string MetricScaledMillimetersFormat = "F1";

		const string ImperialScaledMilesFormat = "F1";
		const string ImperialScaledYarsFormat = "F1";

		#region Unit Conversion Methods
		public float Kilometers { 
			get { return Meters / 1000.0f; }
			set { Meters = value * 1000.0f; }
		}

		public float Miles { 
			get { return Meters * Meters2Miles; }
			set { Meters = value / Meters2Miles; }
		}

		public float Yards {
			get { return Meters * Meters2Yards; }
			set { Meters = value / Meters2Yards; }
		}
		#endregion

		#region Operators
		public static bool operator <(DistanceValue left, DistanceValue right) { return left.Meters < right.Meters; }
		public static bool operator >(DistanceValue left, DistanceValue right) { return left.Meters > right.Meters; }
		public static bool operator <=(DistanceValue left, DistanceValue right) { return left.Meters <= right.Meters; }
		public static bool operator >=(DistanceValue left, DistanceValue right) { return left.Meters >= right.Meters; }
		#endregion

		#region Static factory methods
		public static DistanceValue FromMeters(float m) { return new DistanceValue { Meters = m }; }
		public static DistanceValue FromKilometers(float km) { return new DistanceValue { Kilometers = km }; }
		public static DistanceValue FromMiles(float miles) { return new DistanceValue { Miles = miles }; }
		#endregion

		#region Formatting
		/// <summary>
		/// With no format string, the full unrounded meter value is printed without a unit, unlike
		/// the "m" format, which rounds to two decimals.
		/// </summary>
		public override string ToString()
		{
			return Meters.ToString();
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// A null or empty format falls back to meters. The string checks are case-sensitive,
			// so "KM" is not matched and ends in the FormatException at the bottom.
			if (string.IsNullOrEmpty(format) || format == "m")
				return Meters.ToString(MetersFormat, formatProvider);
			else if (format == "km")
				return Kilometers.ToString(KiloMetersFormat, formatProvider);
			else if (format == "mile")
				return Miles.ToString(MileFormat, formatProvider);
			else if (format == "metricScaled")
			{
				// Picks the largest unit in which the value is at least 1: 1500 m gives "1.5 km",
				// 0.25 m gives "25.0 cm" and 0.004 m gives "4.0 mm". Zero and negative values fall
				// through to millimeters.
				if (Meters >= 1000)
					return Kilometers.ToString(MetricScaledKilometersFormat, formatProvider) + " km";
				else if (Meters >= 1.0f)
					return Meters.ToString(MetricScaledMetersFormat, formatProvider) + " m";
				else if (Meters >= 0.01f)
					return (Meters * 100.0f).ToString(MetricScaledCentimetersFormat, formatProvider) + " cm";
				else
					return (Meters * 1000.0f).ToString(MetricScaledMillimetersFormat, formatProvider) + " mm";
			}
			else if (format == "imperialScaled")
			{
				// 880 yards is half a mile, and anything above it is shown in miles. For example,
				// 1000 m is about 1093.6 yd, so it prints "0.6 mile".
				if (Yards > 880.0f)
					return Miles.ToString(ImperialScaledMilesFormat, formatProvider) + " mile";
				else
					return Yards.ToString(ImperialScaledYarsFormat, formatProvider) + " yd";
			}
			else
				throw new System.FormatException("Unsupported format " + format + " used for DistanceValue!");
		}
		#endregion
	}
}
