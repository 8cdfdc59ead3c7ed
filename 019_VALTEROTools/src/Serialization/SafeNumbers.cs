using System.Globalization;

namespace VALTERO.Tools.Serialization {
    /// <summary>
    /// Float text in the invariant culture, round-trippable, whatever the machine's culture.
    /// </summary>
    public static class SafeFloat {
        public static string ToString( float value ) {
            return value.ToString( "R", CultureInfo.InvariantCulture );
        }

        public static float ToFloat( string text ) {
            return float.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );
        }
    }

    /// <summary>
    /// Double text in the invariant culture, round-trippable, whatever the machine's culture.
    /// </summary>
    public static class SafeDouble {
        public static string ToString( double value ) {
            return value.ToString( "R", CultureInfo.InvariantCulture );
        }

        public static double ToDouble( string text ) {
            return double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );
        }
    }
}
