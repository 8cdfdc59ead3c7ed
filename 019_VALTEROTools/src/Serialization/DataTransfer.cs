/*
 * Copies everything in a DataReader's currently open section into a DataWriter, keeping the same
 * entry names and nesting. Sections are handled by recursion, and each leaf value is copied with
 * the typed Read and Write pair that matches its DataType. Every Open on one side is paired with
 * an Open of the same name on the other, so the writer's structure mirrors the reader's.
 */
using System.Linq;
using UnityEngine;

namespace VALTERO.Tools.Serialization {
    public static class DataTransfer {
        
        /// <summary>
        /// Expects from and to to be positioned at corresponding sections, and leaves both at that
        /// same level on return. Leaf types are matched by exact Type equality, so a DataType
        /// outside the listed types throws NotImplementedException. Entries written before that
        /// point remain in to.
        /// </summary>
        public static void Transfer(DataReader from, DataWriter to) {
            var entries  = from.EnumerateAllEntries().ToArray(); //if enumerate directly from reader, name gets changed when opening new entry
            foreach (var entry in entries) {
                // A section is copied by opening the same name on both sides and recursing.
                // Closing in reverse order, to and then from, returns both to the parent before
                // the next entry is processed.
                if (entry.IsSection) {
                    from.Open(entry.Name);
                    to.Open(entry.Name);
                    Transfer(from, to);
                    to.Close();
                    from.Close();
                } else if (entry.DataType == typeof(bool)) {
                    to.Write(entry.Name, from.ReadBool(entry.Name));
                } else if (entry.DataType == typeof(float)) {
                    to.Write(entry.Name, from.ReadFloat(entry.Name));
                } else if (entry.DataType == typeof(double)) {
                    to.Write(entry.Name, from.ReadDouble(entry.Name));
                } else if (entry.DataType == typeof(decimal)) {
                    to.Write(entry.Name, from.ReadDecimal(entry.Name));
                } else if (entry.DataType == typeof(byte)) {
                    to.Write(entry.Name, from.ReadByte(entry.Name));
                } else if (entry.DataType == typeof(sbyte)) {
                    to.Write(entry.Name, from.ReadSByte(entry.Name));
                } else if (entry.DataType == typeof(char)) {
                    to.Write(entry.Name, from.ReadChar(entry.Name));
                } else if (entry.DataType == typeof(short)) {
                    to.Write(entry.Name, from.ReadShort(entry.Name));
                } else if (entry.DataType == typeof(ushort)) {
                    to.Write(entry.Name, from.ReadUShort(entry.Name));
                } else if (entry.DataType == typeof(int)) {
                    to.Write(entry.Name, from.ReadInt(entry.Name));
                } else if (entry.DataType == typeof(uint)) {
                    to.Write(entry.Name, from.ReadUInt(entry.Name));
                } else if (entry.DataType == typeof(long)) {
                    to.Write(entry.Name, from.ReadLong(entry.Name));
                } else if (entry.DataType == typeof(ulong)) {
                    to.Write(entry.Name, from.ReadULong(entry.Name));
                } else if (entry.DataType == typeof(string)) {
                    to.Write(entry.Name, from.ReadString(entry.Name));
                } else if (entry.DataType == typeof(System.Guid)) {
                    to.Write(entry.Name, from.ReadGuid(entry.Name));
                } else if (entry.DataType == typeof(Vector2)) {
                    to.Write(entry.Name, from.ReadVector2(entry.Name));
                } else if (entry.DataType == typeof(Vector3)) {
                    to.Write(entry.Name, from.ReadVector3(entry.Name));
                } else if (entry.DataType == typeof(Quaternion)) {
                    to.Write(entry.Name, from.ReadQuaternion(entry.Name));
                } else if (entry.DataType == typeof(Color)) {
                    to.Write(entry.Name, from.ReadColor(entry.Name));
                } else {
                    throw new System.NotImplementedException(
                        "Data transfer for type " + entry.DataType + " is not implemented"
                    );
                }
            }
        }
    }
}
