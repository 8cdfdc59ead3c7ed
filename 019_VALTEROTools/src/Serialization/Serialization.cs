/*
 * Declares the format-neutral contract for labelled, sectioned serialization. A writer emits named
 * values of fixed primitive and Unity types inside nested sections, and a reader reopens those
 * sections and reads values back by label. The delegates let callers plug per-object load and save
 * logic into that flow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace VALTERO.Tools.Serialization
{
	/// <summary>
	/// Describes one entry met while enumerating: its label, whether it is a nested section rather
	/// than a value, and its value type.
	/// </summary>
	public struct DataEntry
	{
		public string Name;
		public bool IsSection;
		public Type DataType;
	}

    public interface DataReader : IDisposable
    {
		/// <summary>
		/// Open and TryOpen both enter a named section; TryOpen's bool result lets the caller
		/// branch on whether that succeeded.
		/// </summary>
		void Open(string node);
		bool TryOpen(string node);
		void Close();
		/// <summary>
		/// Yields DataEntry records, so a caller can walk stored data without knowing its labels in
		/// advance.
		/// </summary>
		IEnumerable<DataEntry> EnumerateAllEntries();

        byte ReadByte(string label);
        sbyte ReadSByte(string label);
        float ReadFloat(string label);
        bool ReadBool(string label);
        string ReadString(string label);
        char ReadChar(string label);
        int ReadInt(string label);
        uint ReadUInt(string label);
        short ReadShort(string label);
        ushort ReadUShort(string label);
        long ReadLong(string label);
        ulong ReadULong(string label);
        double ReadDouble(string label);
        decimal ReadDecimal(string label);
        Vector2 ReadVector2(string label);
        Vector3 ReadVector3(string label);
        Quaternion ReadQuaternion(string label);
        Color ReadColor(string label);
        Guid ReadGuid(string label);
    }

    /// <summary>
    /// The Write overloads mirror the reader's Read methods type for type; Open and Close bracket a
    /// nested section, which XMLDataWriter maps to a start and end element.
    /// </summary>
    public interface DataWriter : IDisposable
    {
		void Open(string node);
        void Close();

        void Write(string label, byte value);
        void Write(string label, sbyte value);
        void Write(string label, float value);
        void Write(string label, bool value);
        void Write(string label, string value);
        void Write(string label, char value);
        void Write(string label, int value);
        void Write(string label, uint value);
        void Write(string label, short value);
        void Write(string label, ushort value);
        void Write(string label, long value);
        void Write(string label, ulong value);
        void Write(string label, double value);
        void Write(string label, decimal value);
        void Write(string label, Vector2 value);
        void Write(string label, Vector3 value);
        void Write(string label, Quaternion value);
        void Write(string label, Color value);
        void Write(string label, Guid value);
    }

	/// <summary>
	/// LoadAnyNew builds and returns a new object from a reader, while LoadAny fills an existing
	/// one; LoadItem and SaveAny also take an index for per-item handling of sequences.
	/// </summary>
	public delegate T LoadAnyNew<T>( DataReader loader );
	public delegate void LoadAny<T>( T obj, DataReader loader );
	public delegate void LoadItem( int index, DataReader loader );
	public delegate void SaveAny<T>( T obj, DataWriter saver, int index );
}
