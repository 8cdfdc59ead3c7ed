/*
 * Stores a DateTime as the long from ToBinary, which keeps its Kind, and rebuilds it with
 * FromBinary from the long under the same label.
 */
using System;

namespace VALTERO.Tools.Serialization.Extensions {
    public static class DateTimeSerialization {
        public static void Write( this DataWriter writer, string name, DateTime dateTime ) {
            writer.Write( name, dateTime.ToBinary() );
        }

        public static DateTime ReadDateTime( this DataReader reader, string name ) {
            return DateTime.FromBinary( reader.ReadLong( name ) );
        }
    }
}
