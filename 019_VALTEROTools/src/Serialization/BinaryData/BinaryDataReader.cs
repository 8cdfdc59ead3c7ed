namespace VALTERO.Tools.Serialization.BinaryData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Reader class to read binary data.
    /// </summary>
    public class BinaryDataReader : DataReader, IDisposable
    {
        /// <summary>
        /// The underlying reader to read the binary data from.
        /// </summary>
        private BinaryReader reader;

        /// <summary>
        /// Lookup to get a label for a label index
        /// </summary>
        private Dictionary<uint, string> labelLookup = new Dictionary<uint, string>();

        /// <summary>
        /// Unfinished sections.
        /// </summary>
        private Stack<OpenSection> openSections = new Stack<OpenSection>();

        /// <summary>
        /// Position in the stream indicates begin of data.
        /// </summary>
        private long positionInStreamWhereDataBegins;

        /// <summary>
        /// A cached array for reading guids.
        /// </summary>
        private byte[] guidBytes = new byte[16];

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryDataReader"/> class.
        /// </summary>
        /// <param name="source">The source stream for the data.</param>
        public BinaryDataReader(Stream source)
        {
            // Seeking is required because Close, TryOpen and EnumerateAllEntries step back in the
            // stream after peeking at an entry's type byte and label.
            if (!source.CanSeek)
            {
                throw new ArgumentException("Stream must be seekable", "source");
            }

            if (!source.CanRead)
            {
                throw new ArgumentException("Stream must be readable", "source");
            }

            // UTF8 must match the writer's encoding, or labels and string values read with
            // ReadString would decode differently from how they were written.
            this.reader = new BinaryReader(source, System.Text.Encoding.UTF8);

            // The header is two Int32 values, the same ones BinaryDataWriter writes in its
            // constructor; any other leading value rejects the stream before entries are parsed.
            int magic = this.reader.ReadInt32();
            if (magic != Format.BinaryDataMagic)
            {
                throw new ArgumentException("Stream has wrong magic for binary data", "source");
            }

            int version = this.reader.ReadInt32();
            if (version != Format.SupportedVersion)
            {
                throw new ArgumentException("Stream has binary data of the wrong version", "source");
            }

            // Everything after the 8-byte header is the root section's entry list;
            // EnumerateAllEntries seeks back here when no section is open.
            this.positionInStreamWhereDataBegins = this.reader.BaseStream.Position;
        }

        /// <summary>
        /// Opens a section of data and allows to read its content.
        /// </summary>
        /// <param name="label">The label of the section to open.</param>
        public void Open(string label)
        {
            // Any failure while reading the section header, including a wrong type byte, a label
            // mismatch or end of stream, is reported as SectionNotFoundException so TryOpen can
            // catch it.
            try
            {
                this.BeginToRead(label, Format.DataTypes.Section);
            }
            catch
            {
                throw new SectionNotFoundException("Section " + label + " not found");
            }

            // The recorded position is just after the section's type byte and label, where its
            // first child entry starts; EnumerateAllEntries seeks back to it.
            this.openSections.Push(new OpenSection() { Label = label, PositionInStreamWhereSectionDataBegins = reader.BaseStream.Position });
        }

        /// <summary>
        /// Tries to open a section.
        /// </summary>
        /// <param name="label">The label of the section to open.</param>
        /// <returns>True if succeeded, false if the section does not exist.</returns>
        public bool TryOpen(string label)
        {
            // Open has already consumed the type byte and label before it fails, so the position
            // is saved here and restored on failure, leaving the next read method to see the same
            // entry.
            long positionBeforeOpening = this.reader.BaseStream.Position;

            try
            {
                this.Open(label);
                return true;
            }
            catch (SectionNotFoundException)
            {
                // Only SectionNotFoundException is caught; any other exception leaves the stream
                // wherever the failed read stopped.
                this.reader.BaseStream.Position = positionBeforeOpening;
                return false;
            }
        }

        /// <summary>
        /// Closes the current open section that was opened by <see cref="Open(string)"/>.
        /// </summary>
        public void Close()
        {
            // Calling Close more often than Open is treated as a usage error rather than silently
            // reading the root's end marker.
            if (this.openSections.Count == 0)
            {
                throw new Exception("No section opened for closing");
            }

            // The section is popped first; the loop below then consumes every remaining entry up
            // to and including this section's EndOfSection byte, so entries the caller never read
            // are skipped.
            this.openSections.Pop();

            bool endOfListReached = false;
            while (!endOfListReached)
            {
                long position = this.reader.BaseStream.Position;
                // Each entry begins with one type byte and, unless it is EndOfSection, a label;
                // the typed read methods expect to consume both themselves.
                Format.DataTypes dataType = (Format.DataTypes)this.reader.ReadByte();

                string label = null;
                if (dataType != Format.DataTypes.EndOfSection)
                {
                    // Reading the label here also registers a first-time label in labelLookup, so
                    // the rewind below does not lose the definition; the typed read method will
                    // then see the same index.
                    label = this.ReadALabel();
                }

                // step back in stream so normal read methods can be used in the switch below
                this.reader.BaseStream.Position = position;

                switch (dataType)
                {
                    // EndOfSection carries no label, so its single type byte is consumed directly
                    // and ends the skip loop.
                    case Format.DataTypes.EndOfSection:
                        this.reader.ReadByte();
                        endOfListReached = true;
                        break;
                    // A nested section is skipped recursively: Open pushes it and Close consumes
                    // everything up to its own end marker.
                    case Format.DataTypes.Section:
                        this.Open(label);
                        this.Close();
                        break;
                    case Format.DataTypes.Bool:
                        this.ReadBool(label);
                        break;
                    case Format.DataTypes.Decimal:
                        this.ReadDecimal(label);
                        break;
                    case Format.DataTypes.Float64:
                        this.ReadDouble(label);
                        break;
                    case Format.DataTypes.SInt:
                        this.ReadInt(label);
                        break;
                    case Format.DataTypes.SLong:
                        this.ReadLong(label);
                        break;
                    case Format.DataTypes.SShort:
                        this.ReadShort(label);
                        break;
                    case Format.DataTypes.UInt:
                        this.ReadUInt(label);
                        break;
                    case Format.DataTypes.ULong:
                        this.ReadULong(label);
                        break;
                    case Format.DataTypes.UShort:
                        this.ReadUShort(label);
                        break;
                    case Format.DataTypes.Char:
                        this.ReadChar(label);
                        break;
                    case Format.DataTypes.Float32:
                        this.ReadFloat(label);
                        break;
                    case Format.DataTypes.Guid:
                        this.ReadGuid(label);
                        break;
                    case Format.DataTypes.SByte:
                        this.ReadSByte(label);
                        break;
                    case Format.DataTypes.String:
                        this.ReadString(label);
                        break;
                    case Format.DataTypes.UByte:
                        this.ReadByte(label);
                        break;
                    case Format.DataTypes.Vector2:
                        this.ReadVector2(label);
                        break;
                    case Format.DataTypes.Vector3:
                        this.ReadVector3(label);
                        break;
                    case Format.DataTypes.Color:
                        this.ReadColor(label);
                        break;
                    case Format.DataTypes.Quaternion:
                        this.ReadQuaternion(label);
                        break;

                    // An unknown type byte means the entry's length cannot be known, so skipping
                    // cannot continue.
                    default:
                        throw new Exception(string.Format("Corrupt data stream, type {0} unknown", dataType));
                }
            }
        }

        /// <summary>
        /// Enumerates all entries in the currently opened or the root section.
        /// </summary>
        /// <returns>Enumerates all entries in the currently opened or the root section.</returns>
        public IEnumerable<DataEntry> EnumerateAllEntries()
        {
            // Enumeration leaves the stream where it was, so the caller's next read is unaffected
            // by listing entries.
            long positionBeforeEnumeration = this.reader.BaseStream.Position;

            // With no open section the root entry list is listed, starting just after the header.
            this.reader.BaseStream.Position = this.openSections.Count > 0 ? this.openSections.Peek().PositionInStreamWhereSectionDataBegins : this.positionInStreamWhereDataBegins;

            List<DataEntry> ret = new List<DataEntry>();

            bool endOfListReached = false;
            while (!endOfListReached)
            {
                long position = this.reader.BaseStream.Position;
                Format.DataTypes dataType = (Format.DataTypes)this.reader.ReadByte();

                string label = null;
                if (dataType != Format.DataTypes.EndOfSection)
                {
                    label = this.ReadALabel();
                }

                // step back in stream so normal read methods can be used in the switch below
                this.reader.BaseStream.Position = position;

                switch (dataType)
                {
                    // The end marker is not consumed here, since the stream is rewound to
                    // positionBeforeEnumeration afterwards anyway.
                    case Format.DataTypes.EndOfSection:
                        endOfListReached = true;
                        break;

                    // Sections are listed with a null DataType; their content is skipped by Open
                    // and Close and not listed.
                    case Format.DataTypes.Section:
                        ret.Add(new DataEntry() { DataType = null, IsSection = true, Name = label });
                        this.Open(label);
                        this.Close();
                        break;

                    case Format.DataTypes.Bool:
                        this.ReadBool(label);
                        ret.Add(new DataEntry() { DataType = typeof(bool), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Decimal:
                        this.ReadDecimal(label);
                        ret.Add(new DataEntry() { DataType = typeof(decimal), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Float64:
                        this.ReadDouble(label);
                        ret.Add(new DataEntry() { DataType = typeof(double), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.SInt:
                        this.ReadInt(label);
                        ret.Add(new DataEntry() { DataType = typeof(int), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.SLong:
                        this.ReadLong(label);
                        ret.Add(new DataEntry() { DataType = typeof(long), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.SShort:
                        this.ReadShort(label);
                        ret.Add(new DataEntry() { DataType = typeof(short), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.UInt:
                        this.ReadUInt(label);
                        ret.Add(new DataEntry() { DataType = typeof(uint), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.ULong:
                        this.ReadULong(label);
                        ret.Add(new DataEntry() { DataType = typeof(ulong), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.UShort:
                        this.ReadUShort(label);
                        ret.Add(new DataEntry() { DataType = typeof(ushort), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Char:
                        this.ReadChar(label);
                        ret.Add(new DataEntry() { DataType = typeof(char), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Float32:
                        this.ReadFloat(label);
                        ret.Add(new DataEntry() { DataType = typeof(float), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Guid:
                        this.ReadGuid(label);
                        ret.Add(new DataEntry() { DataType = typeof(Guid), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.SByte:
                        this.ReadSByte(label);
                        ret.Add(new DataEntry() { DataType = typeof(sbyte), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.String:
                        this.ReadString(label);
                        ret.Add(new DataEntry() { DataType = typeof(string), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.UByte:
                        this.ReadByte(label);
                        ret.Add(new DataEntry() { DataType = typeof(byte), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Vector2:
                        this.ReadVector2(label);
                        ret.Add(new DataEntry() { DataType = typeof(Vector2), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Vector3:
                        this.ReadVector3(label);
                        ret.Add(new DataEntry() { DataType = typeof(Vector3), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Color:
                        this.ReadColor(label);
                        ret.Add(new DataEntry() { DataType = typeof(Color), IsSection = false, Name = label });
                        break;
                    case Format.DataTypes.Quaternion:
                        this.ReadQuaternion(label);
                        ret.Add(new DataEntry() { DataType = typeof(Quaternion), IsSection = false, Name = label });
                        break;

                    default:
                        throw new Exception(string.Format("Corrupt data stream, type {0} unknown", dataType));
                }
            }

            // Labels first defined during enumeration stay in labelLookup, which is needed because
            // a later read of the same entry only sees its index once read again, and the
            // definition flag is present again then too.
            this.reader.BaseStream.Position = positionBeforeEnumeration;

            return ret;
        }

        /// <summary>
        /// Reads the label of a data entry.
        /// </summary>
        /// <returns>The label.</returns>
        private string ReadALabel()
        {
            // The high bit marks the first occurrence of a label: its index is followed by the
            // label text. Without the bit only the index is stored and the text must already be in
            // labelLookup. For example 0x80000003 followed by "pos" defines index 3, and a later
            // plain 3 means "pos".
            uint labelIndex = this.reader.ReadUInt32();
            if ((labelIndex & Format.LabelIndexDefinitionMask) == Format.LabelIndexDefinitionMask)
            {
                labelIndex &= ~Format.LabelIndexDefinitionMask;
                string label = this.reader.ReadString();
                // A definition can be read twice when the stream is rewound and read again, so an
                // index already present is kept rather than added a second time, which would
                // throw.
                if (!this.labelLookup.ContainsKey(labelIndex))
                {
                    this.labelLookup.Add(labelIndex, label);
                }
            }

            string ret = null;
            // An index never defined before yields a null label, which then fails the label
            // comparison in BeginToRead.
            this.labelLookup.TryGetValue(labelIndex, out ret);
            return ret;
        }

        /// <summary>
        /// Begins to read data.
        /// </summary>
        /// <param name="label">The label of the data item to read.</param>
        /// <param name="type">The expected data type.</param>
        private void BeginToRead(string label, Format.DataTypes type)
        {
            // A null label is rejected before anything is read, so the stream position is
            // unchanged.
            if (label == null)
            {
                throw new ArgumentNullException("label");
            }

            Format.DataTypes actualType = (Format.DataTypes)this.reader.ReadByte();
            if (actualType != type)
            {
                throw new Exception("Next data is not of type " + type);
            }

            // EndOfSection entries have no label in the stream, matching BeginWrite on the writer
            // side.
            if (actualType != Format.DataTypes.EndOfSection)
            {
                string labelInStream = this.ReadALabel();
                if (labelInStream != label)
                {
                    throw new Exception("Next data blob has not the correct label");
                }
            }
        }

        /// <summary>
        /// Begins to read an attribute. Same as BeginToRead but uses a different exception type.
        /// </summary>
        /// <param name="label">The label of the data item to read.</param>
        /// <param name="type">The expected data type.</param>
        private void BeginToReadAttribute(string label, Format.DataTypes type)
        {
            // Every failure, including a null label or end of stream, is turned into
            // AttributeNotFoundException; the type byte and label may already be consumed when it
            // is thrown.
            try
            {
                this.BeginToRead(label, type);
            }
            catch
            {
                throw new AttributeNotFoundException(label, string.Format("Attribute '{0}' of type '{1}' not found", label, type));
            }
        }

        /// <summary>
        /// Reads a byte value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated byte value.</returns>
        public byte ReadByte(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.UByte);
            return this.reader.ReadByte();
        }

        /// <summary>
        /// Reads a signed byte value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated signed byte value.</returns>
        public sbyte ReadSByte(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.SByte);
            return this.reader.ReadSByte();
        }

        /// <summary>
        /// Reads a boolean value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated boolean value.</returns>
        public bool ReadBool(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Bool);
            return this.reader.ReadBoolean();
        }

        /// <summary>
        /// Reads a float value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated float value.</returns>
        public float ReadFloat(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Float32);
            return this.reader.ReadSingle();
        }

        /// <summary>
        /// Reads a string.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated string.</returns>
        public string ReadString(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.String);
            return this.reader.ReadString();
        }

        /// <summary>
        /// Reads a character value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated character value.</returns>
        public char ReadChar(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Char);
            // A char is stored as a 16-bit value, matching the writer's cast to short.
            return (char)this.reader.ReadInt16();
        }

        /// <summary>
        /// Reads an int value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated int value.</returns>
        public int ReadInt(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.SInt);
            return this.reader.ReadInt32();
        }

        /// <summary>
        /// Reads an unsigned int value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated unsigned int value.</returns>
        public uint ReadUInt(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.UInt);
            return this.reader.ReadUInt32();
        }

        /// <summary>
        /// Reads a short value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated short value.</returns>
        public short ReadShort(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.SShort);
            return this.reader.ReadInt16();
        }

        /// <summary>
        /// Reads a unsigned short value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated unsigned short value.</returns>
        public ushort ReadUShort(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.UShort);
            return this.reader.ReadUInt16();
        }

        /// <summary>
        /// Reads a long value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated long value.</returns>
        public long ReadLong(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.SLong);
            return this.reader.ReadInt64();
        }

        /// <summary>
        /// Reads a unsigned long value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated unsigned long value.</returns>
        public ulong ReadULong(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.ULong);
            return this.reader.ReadUInt64();
        }

        /// <summary>
        /// Reads a double value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated double value.</returns>
        public double ReadDouble(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Float64);
            return this.reader.ReadDouble();
        }

        /// <summary>
        /// Reads a decimal value.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated decimal double value.</returns>
        public decimal ReadDecimal(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Decimal);
            return this.reader.ReadDecimal();
        }

        /// <summary>
        /// Reads a vector2.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated Vector2.</returns>
        public Vector2 ReadVector2(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Vector2);
            // A Vector2 entry is its own type byte and label followed by two complete Float32
            // entries that each repeat the same label, as the writer emits them. C# evaluates the
            // arguments left to right, so x is read before y.
            return new Vector2(this.ReadFloat(label), this.ReadFloat(label));
        }

        /// <summary>
        /// Reads a vector3.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated Vector3.</returns>
        public Vector3 ReadVector3(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Vector3);
            // Three nested Float32 entries under the same label, read in x, y, z order.
            return new Vector3(this.ReadFloat(label), this.ReadFloat(label), this.ReadFloat(label));
        }

        /// <summary>
        /// Reads a quaternion.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated Quaternion.</returns>
        public Quaternion ReadQuaternion(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Quaternion);
            // Four nested Float32 entries read in x, y, z, w order, matching the writer.
            return new Quaternion(this.ReadFloat(label), this.ReadFloat(label), this.ReadFloat(label), this.ReadFloat(label));
        }

        /// <summary>
        /// Reads a color.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated color.</returns>
        public Color ReadColor(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Color);
            // Four nested Float32 entries read in r, g, b, a order, matching the writer.
            return new Color(this.ReadFloat(label), this.ReadFloat(label), this.ReadFloat(label), this.ReadFloat(label));
        }

        /// <summary>
        /// Reads a guid.
        /// </summary>
        /// <param name="label">Label of the entry.</param>
        /// <returns>The associated guid.</returns>
        public Guid ReadGuid(string label)
        {
            this.BeginToReadAttribute(label, Format.DataTypes.Guid);
            // The 16-byte buffer is reused on every call; the Guid constructor takes its value
            // from the array, so later reads do not change earlier results.
            this.reader.Read(guidBytes, 0, guidBytes.Length);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Only the reference is dropped; the stream passed to the constructor stays open and
            // is still the caller's to dispose.
            this.reader = null;
        }

        /// <summary>
        /// State of a section that was opened but not closed yet.
        /// </summary>
        private struct OpenSection
        {
            /// <summary>
            /// The section's label
            /// </summary>
            public string Label;

            /// <summary>
            /// Position in stream where the section content begins.
            /// </summary>
            public long PositionInStreamWhereSectionDataBegins;
        }
    }
}
