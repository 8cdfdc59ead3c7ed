/*
 * Adds DataWriter extension methods that write arrays, lists and arbitrary sequences in one nested
 * layout. Each value gets a section named by the label, holding an int "Size" entry and then an
 * "Elements" section whose entries are labelled value0, value1 and so on in enumeration order. The
 * typed overloads only choose the element writer, while WriteAnyArray and WriteAnyList do the
 * section work and call the chosen DataWriter.Write once per element. The IEnumerable overload
 * instead gives each element its own valueN section and hands it to a caller-supplied saver. On
 * normal return every Open has been matched by a Close, so the writer's current section is the
 * same before and after each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace VALTERO.Tools.Serialization {
    public static class DataWriterExtension {

        /// <summary>
        /// Writes each element through writeDelegate. For {7, 9} it emits Size = 2, then value0 = 7
        /// and value1 = 9 inside Elements. An empty array still writes Size = 0 and an empty
        /// Elements section, so a reader can always open both sections.
        /// </summary>
        public static void WriteAnyArray<T>( DataWriter writer, string label, T[] value, Action< string, T > writeDelegate ) {
            writer.Open( label );

            // Add the length of the array as an attribute
            writer.Write( "Size", value.Length );

            writer.Open( "Elements" );

            // Enumerate the array as individual values
            int i = 0;

            foreach( T v in value ) {
                writeDelegate( "value" + i, v );

                ++i;
            }

            // The first Close ends Elements and the second ends the label section, mirroring the
            // two Opens in reverse.
            writer.Close();

            writer.Close();
        }

        /// <summary>
        /// The method group writer.Write binds to the DataWriter overload whose second parameter
        /// matches the element type. Each array overload here, and each List overload below,
        /// therefore writes elements with the scalar Write of the same type.
        /// </summary>
        public static void Write( this DataWriter writer, string label, byte[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, sbyte[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, float[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, bool[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, string[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, char[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, int[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, uint[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, short[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, ushort[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, long[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, ulong[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, double[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, decimal[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, Vector2[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, Vector3[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, Quaternion[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, Color[] value ) { WriteAnyArray( writer, label, value, writer.Write ); }

        /// <summary>
        /// Uses the same layout as WriteAnyArray but takes the length from Count. A List and an
        /// array with the same elements produce identical output, so a reader need not know which
        /// one was written.
        /// </summary>
        private static void WriteAnyList<T>( DataWriter writer, string label, List<T> value, Action< string, T > writeDelegate ) {
            writer.Open( label );

            // Add the length of the array as an attribute
            writer.Write( "Size", value.Count );

            writer.Open( "Elements" );

            // Enumerate the array as individual values
            int i = 0;

            foreach( T v in value ) {
                writeDelegate( "value" + i, v );

                ++i;
            }

            writer.Close();

            writer.Close();
        }

        public static void Write( this DataWriter writer, string label, List<byte> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<sbyte> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<float> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<bool> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<string> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<char> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<int> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<uint> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<short> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<ushort> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<long> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<ulong> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<double> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<decimal> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<Vector2> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<Vector3> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<Quaternion> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        public static void Write( this DataWriter writer, string label, List<Color> value ) { WriteAnyList( writer, label, value, writer.Write ); }

        // List<T>

        public static void Write<T>( this DataWriter writer, string label, IEnumerable<T> list, SaveAny<T> saver ) {
            // Size must be written before any element, so the elements are counted first. For a
            // source that is not a collection this means enumerating twice, and the sequence must
            // yield the same elements on the second pass for Size to match the number of valueN
            // sections.
            int count = 0;

            var col = list as ICollection<T>;

            // If the source is a collection we can get the count without enumerating
            if( col != null ) {
                count = col.Count;
            } else {
                // Counts by walking the sequence once; the using block disposes the enumerator
                // even if MoveNext throws.
                using( var enumerator = list.GetEnumerator() ) {
                    while( enumerator.MoveNext() )
                        ++count;
                }
            }

            writer.Open( label );

            // Add the length of the array as an attribute
            writer.Write( "Size", count );

            writer.Open( "Elements" );

            // Enumerate the array as individual values
            int i = 0;

            foreach( T v in list ) {
                // Each element will be it's own subsection
                writer.Open( "value" + i.ToString( CultureInfo.InvariantCulture ) );

                // The saver writes inside the already opened valueN section, whose index is
                // formatted invariantly, and receives that index as its third argument. It must
                // leave the section depth as it found it, since the following Close is meant to
                // end valueN.
                saver( v, writer, i );

                writer.Close();

                ++i;
            }

            writer.Close();

            writer.Close();
        }
    }
}
