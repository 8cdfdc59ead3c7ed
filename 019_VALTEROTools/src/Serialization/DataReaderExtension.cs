/*
 * Extension methods that read single values and whole collections back from a DataReader arranged
 * as nested named sections. Each collection lives in a section named by its label, which holds an
 * int "Size" and an "Elements" section whose entries are keyed "value0", "value1" and so on. Each
 * collection reader opens the label, reads Size, opens "Elements", reads or loads Size elements,
 * then closes twice so the reader is back in the caller's section. The plain array and IList
 * overloads fill storage the caller supplies. The ref overloads and ReadDynamicList allocate only
 * after ReadSize has checked Size against the stored entries, and the generic overloads pass each
 * element's own section to a loader delegate.
 */
using System.Globalization;
using System.Linq;

namespace VALTERO.Tools.Serialization {
    /// <summary>
    /// Keeps no state of its own, so the only thing shared between calls is the reader's current
    /// open-section position, which each method restores on a normal return.
    /// </summary>
    public static class DataReaderExtension {
        /// <summary>
        /// Returns the bool stored under label, or defaultValue if ReadBool throws anything,
        /// because the catch has no exception type. For example, TryReadBool(r, "Enabled", true) on
        /// a section without that entry yields true.
        /// </summary>
        public static bool TryReadBool(this DataReader reader, string label, bool defaultValue) {
            try {
                return reader.ReadBool(label);
            } catch {
                return defaultValue;
            }
        }

        /// <summary>
        /// Same pattern as TryReadBool, for float: whatever ReadFloat throws is swallowed. A stored
        /// value equal to defaultValue therefore looks the same to the caller as a failed read.
        /// </summary>
        public static float TryReadFloat(this DataReader reader, string label, float defaultValue) {
            try {
                return reader.ReadFloat(label);
            } catch {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads "Size" from the open array section and checks it against how many entries
        /// "Elements" really holds. It must be called with the label section open and returns with
        /// "Elements" open for the element reads. A negative size, or one larger than
        /// the element count, throws InvalidDataException before anything is allocated. For
        /// example, Size 5 with 3 stored elements fails, while Size 3 with 5 stored elements
        /// passes.
        /// </summary>
        private static int ReadSize(DataReader reader) {
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            // Counts every entry in "Elements", not just those named valueN, so Size is bounded by
            // the total number of entries. Extra entries beyond Size are never read.
            int available = reader.EnumerateAllEntries().Count();
            if (length < 0 || length > available)
                throw new System.IO.InvalidDataException(
                    "Size " + length + " does not match the " + available + " stored elements"
                );
            return length;
        }
        
        /// <summary>
        /// Fills the caller's existing array in place. Size is checked neither against value.Length
        /// nor against the stored entries, so value must already hold at least Size slots, and
        /// slots at index Size or above keep their old contents. For example, with a 4-slot array
        /// and Size 2, value[0] and value[1] are overwritten and value[2] and value[3] are left as
        /// they were. With Size 6, the write at i = 4 throws IndexOutOfRangeException unless a read
        /// fails first.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            byte[] value
        ) {
            // Opens the collection's section, so "Size" and "Elements" are looked up relative to
            // the label rather than the caller's section.
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            // Element keys are "value" followed by the index, such as "value0". A zero or negative
            // Size runs the loop zero times and leaves the array untouched.
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadByte("value" + i);
            // The first Close leaves "Elements" and the second leaves label, which puts the reader
            // back where the caller had it. Both are skipped if a read throws.
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place sbyte variant with the same Size precondition on value.Length and the same key
        /// scheme as the byte overload.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            sbyte[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadSByte("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place float variant: slots 0 to Size-1 are overwritten from ReadFloat, and the rest
        /// are unchanged.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            float[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadFloat("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place bool variant. The array must be at least Size long.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            bool[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadBool("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place string variant: each slot below Size takes whatever ReadString returns for its
        /// key.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            string[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadString("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place char variant with the same precondition that value.Length is at least Size.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            char[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadChar("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place int variant. "Size" is read with the same ReadInt as the elements, but from the
        /// label section rather than from "Elements".
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            int[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadInt("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place uint variant. The count is still stored as a signed int "Size".
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            uint[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadUInt("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place short variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            short[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadShort("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place ushort variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ushort[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadUShort("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place long variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            long[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadLong("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place ulong variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ulong[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadULong("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place double variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            double[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadDouble("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place decimal variant with the same layout and precondition.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            decimal[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadDecimal("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place Vector2 variant, using one ReadVector2 call per element key.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            UnityEngine.Vector2[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadVector2("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place Vector3 variant, using one ReadVector3 call per element key.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            UnityEngine.Vector3[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadVector3("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place Quaternion variant, using one ReadQuaternion call per element key.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            UnityEngine.Quaternion[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadQuaternion("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// In-place Color variant, using one ReadColor call per element key.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            UnityEngine.Color[] value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadColor("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Replaces the caller's array variable with a new array of exactly Size elements, so the
        /// incoming array's length and contents do not matter. The assignment comes after ReadSize,
        /// so a rejected Size leaves the caller's variable untouched. A read that fails later
        /// leaves the variable pointing at the new, partly filled array. For example, Size 3 with
        /// entries value0 to value4 yields a 3-element array whatever the old length was.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref byte[] value
        ) {
            reader.Open(label);
            // ReadSize leaves "Elements" open for the reads below.
            int length = ReadSize(reader);
            value = new byte[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadByte("value" + i);
            // Closes "Elements", which was opened inside ReadSize, and then label.
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating sbyte variant. Size is validated by ReadSize before the new array replaces
        /// the caller's.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref sbyte[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new sbyte[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadSByte("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating float variant. Size 0 yields an empty array, not null.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref float[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new float[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadFloat("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating bool variant with the same ReadSize check and the same replacement order.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref bool[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new bool[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadBool("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating string variant. The new array holds exactly Size strings read from value0 to
        /// value{Size-1}.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref string[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new string[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadString("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating char variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref char[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new char[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadChar("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating int variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref int[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new int[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadInt("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating uint variant. A negative Size is rejected by ReadSize before any allocation.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref uint[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new uint[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadUInt("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating short variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref short[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new short[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadShort("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating ushort variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref ushort[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new ushort[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadUShort("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating long variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref long[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new long[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadLong("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating ulong variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref ulong[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new ulong[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadULong("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating double variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref double[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new double[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadDouble("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating decimal variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref decimal[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new decimal[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadDecimal("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating Vector2 variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref UnityEngine.Vector2[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new UnityEngine.Vector2[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadVector2("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating Vector3 variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref UnityEngine.Vector3[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new UnityEngine.Vector3[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadVector3("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating Quaternion variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref UnityEngine.Quaternion[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new UnityEngine.Quaternion[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadQuaternion("value" + i);
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Allocating Color variant with the same ReadSize check.
        /// </summary>
        public static void ReadArray(
            this DataReader reader, 
            string label,
            ref UnityEngine.Color[] value
        ) {
            reader.Open(label);
            int length = ReadSize(reader);
            value = new UnityEngine.Color[length];
            for (int i = 0; i < length; i++)
                value[i] = reader.ReadColor("value" + i);
            reader.Close();
            reader.Close();
        }
        
        
        
        /// <summary>
        /// Empties value and then appends Size items, so the list ends with exactly Size elements
        /// whatever it held before. Size is not checked against the stored entries, and a negative
        /// Size leaves the list empty. The list must support Clear and Add, so an array viewed as
        /// IList&lt;byte&gt; throws NotSupportedException.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<byte> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            // Clear runs only after both Opens and the Size read succeed, so if the label section
            // or Size cannot be read, the list keeps its old contents.
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadByte("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for sbyte, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<sbyte> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadSByte("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for float. With Size 2 the list ends as exactly two floats, from value0 and
        /// value1.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<float> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadFloat("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for bool, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<bool> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadBool("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for string, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<string> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadString("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for char, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<char> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadChar("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for int, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<int> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadInt("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for uint, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<uint> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadUInt("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for short, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<short> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadShort("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for ushort, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<ushort> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadUShort("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for long, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<long> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadLong("value" + i));
            reader.Close();
            reader.Close();
        }

        /// <summary>
        /// List variant for ulong, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<ulong> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadULong("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for double, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<double> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadDouble("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for decimal, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<decimal> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadDecimal("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for Vector2, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<UnityEngine.Vector2> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadVector2("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for Vector3, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<UnityEngine.Vector3> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadVector3("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for Quaternion, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<UnityEngine.Quaternion> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadQuaternion("value" + i));
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// List variant for Color, with the same clear-then-append behaviour.
        /// </summary>
        public static void ReadList(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<UnityEngine.Color> value
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            value.Clear();
            for (int i = 0; i < length; i++)
                value.Add(reader.ReadColor("value" + i));
            reader.Close();
            reader.Close();
        }





        /// <summary>
        /// Loads into items the list already holds: for each index, the loader receives list[i] and
        /// the reader opened inside that element's own section. Nothing is added, removed or
        /// cleared, so the list must already hold at least Size items. For example, Size 3 with a
        /// two-item List&lt;T&gt; fails at list[2] with ArgumentOutOfRangeException.
        /// </summary>
        public static void ReadList<T>(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<T> list,
            LoadAny<T> loader
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i ++) {
                // Each element is a nested section rather than a single entry. The key is built
                // with the invariant culture, so the key text does not depend on the locale.
                reader.Open("value" + i.ToString(CultureInfo.InvariantCulture));
                loader(list[i], reader);
                // Closing after each loader call returns the reader to "Elements", where the next
                // valueN is found. The loader must therefore leave the nesting as it received it,
                // or later Opens and Closes land on the wrong level.
                reader.Close();
            }
            reader.Close();
            reader.Close();
        }
       
       /// <summary>
       /// Array counterpart of the generic ReadList: loads into the existing value[0] to
       /// value[Size-1] through their per-element sections, so value.Length must be at least Size.
       /// </summary>
       public static void ReadArray<T>(
            this DataReader reader, 
            string label,
            T[] value,
            LoadAny<T> loader
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i ++) {
                reader.Open("value" + i.ToString(CultureInfo.InvariantCulture));
                loader(value[i], reader);
                reader.Close();
            }
            reader.Close();
            reader.Close();
        }
        
        /// <summary>
        /// Rebuilds the list from scratch: it is cleared, Size is validated by ReadSize, and for
        /// each element the loader constructs a new item from its section, which is then appended.
        /// Unlike the other IList readers, Clear runs before any read, so a failed Open or a
        /// rejected Size still leaves the list empty.
        /// </summary>
        public static void ReadDynamicList<T>(
            this DataReader reader, 
            string label,
            System.Collections.Generic.IList<T> list,
            LoadAnyNew<T> loader
        ) {
            list.Clear();
            reader.Open(label);
            int length = ReadSize(reader);
            // For a concrete List<T>, Capacity is preset to Size so the Adds do not regrow the
            // backing storage. Setting it is valid here because Count is zero after Clear, and
            // Capacity may not go below Count. For example, Size 1000 allocates room for 1000
            // items once.
            if (list is System.Collections.Generic.List<T>)
                (list as System.Collections.Generic.List<T>).Capacity = length;
            for (int i = 0; i < length; i ++) {
                reader.Open("value" + i.ToString(CultureInfo.InvariantCulture));
                list.Add(loader(reader));
                reader.Close();
            }
            reader.Close();
            reader.Close();
        }
        
        
        /// <summary>
        /// Reads a collection without owning one: the loader is called with each index from 0 to
        /// Size-1 and the reader opened at that element's section, and the loader decides where
        /// each result goes. Size is not checked against the stored entries.
        /// </summary>
        public static void ReadItems(
            this DataReader reader, 
            string label,
            LoadItem loader
        ) {
            reader.Open(label);
            int length = reader.ReadInt("Size");
            reader.Open("Elements");
            for (int i = 0; i < length; i ++) {
                reader.Open("value" + i.ToString(CultureInfo.InvariantCulture));
                loader(i, reader);
                reader.Close();
            }
            reader.Close();
            reader.Close();
        }
    }
}
