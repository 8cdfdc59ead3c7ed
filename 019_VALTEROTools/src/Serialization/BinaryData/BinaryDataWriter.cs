namespace VALTERO.Tools.Serialization.BinaryData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// A writer for binary data
    /// </summary>
    public class BinaryDataWriter : DataWriter, IDisposable
    {
        /// <summary>
        /// Writer that is used.
        /// </summary>
        private BinaryWriter writer;

        /// <summary>
        /// Sections that were opened, but not closed.
        /// </summary>
        private readonly Stack<Section> sections = new Stack<Section>();

        /// <summary>
        /// The label table for saving
        /// </summary>
        private Dictionary<string, uint> labelTable = new Dictionary<string, uint>();

        /// <summary>
        /// Indicates whether this object is already disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryDataWriter"/> class.
        /// </summary>
        /// <param name="stream">Stream to use for writing the data.</param>
        public BinaryDataWriter(Stream stream)
        {
            // UTF8 must match BinaryDataReader, which decodes labels and strings with the same
            // encoding.
            this.writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

            // Header of two Int32 values; BinaryDataReader rejects any stream whose first two
            // values differ from these.
            this.writer.Write(Format.BinaryDataMagic);
            this.writer.Write(Format.SupportedVersion);
        }

        /// <summary>
        /// Writes a label 
        /// </summary>
        /// <param name="label">Label to write</param>
        private void WriteLabel(string label)
        {
            uint index = 0;
            if (!this.labelTable.TryGetValue(label, out index))
            {
                // Indices are handed out in first-use order, 0, 1, 2 and so on; the high bit used
                // below as the definition flag must stay clear, which holds while fewer than 2^31
                // distinct labels are written.
                index = (uint)this.labelTable.Count;
                this.labelTable.Add(label, index);

                // First use writes the index with the high bit set, followed by the label text;
                // for example the fourth new label writes 0x80000003 and its text, and later uses
                // write just 3.
                this.writer.Write(index | Format.LabelIndexDefinitionMask);
                this.writer.Write(label);
            }
            else
            {
                this.writer.Write(index);
            }
        }

        /// <summary>
        /// Begins to write data.
        /// </summary>
        /// <param name="label">The label of the data.</param>
        /// <param name="type">The type of the data.</param>
        private void BeginWrite(string label, Format.DataTypes type)
        {
            // The type is written as a single byte, which the reader takes back with ReadByte.
            this.writer.Write((sbyte)(byte)type);
            // EndOfSection entries carry no label; the reader skips the label in the same case.
            if (type != Format.DataTypes.EndOfSection)
            {
                this.WriteLabel(label);
            }
        }

        /// <summary>
        /// Begins a new section.
        /// </summary>
        /// <param name="node">The section's label.</param>
        public void Open(string node)
        {
            this.BeginWrite(node, Format.DataTypes.Section);
            this.sections.Push(new Section() { Label = node });
        }

        /// <summary>
        /// Closes the current open section.
        /// </summary>
        public void Close()
        {
            // Pop throws on an empty stack, so Close without a matching Open fails before anything
            // is written.
            Section s = this.sections.Pop();
            this.BeginWrite(s.Label, Format.DataTypes.EndOfSection);
        }

        /// <summary>
        /// Writes a unsigned byte.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, byte value)
        {
            this.BeginWrite(label, Format.DataTypes.UByte);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a signed byte.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, sbyte value)
        {
            this.BeginWrite(label, Format.DataTypes.SByte);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a float.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, float value)
        {
            this.BeginWrite(label, Format.DataTypes.Float32);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a bool.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, bool value)
        {
            this.BeginWrite(label, Format.DataTypes.Bool);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a string.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, string value)
        {
            this.BeginWrite(label, Format.DataTypes.String);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a char.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, char value)
        {
            this.BeginWrite(label, Format.DataTypes.Char);
            this.writer.Write((short)value);
        }

        /// <summary>
        /// Writes a signed int.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, int value)
        {
            this.BeginWrite(label, Format.DataTypes.SInt);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes an unsigned int.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, uint value)
        {
            this.BeginWrite(label, Format.DataTypes.UInt);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a signed short.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, short value)
        {
            this.BeginWrite(label, Format.DataTypes.SShort);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes an unsigned short.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, ushort value)
        {
            this.BeginWrite(label, Format.DataTypes.UShort);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a signed long.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, long value)
        {
            this.BeginWrite(label, Format.DataTypes.SLong);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes an unsigned long.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, ulong value)
        {
            this.BeginWrite(label, Format.DataTypes.ULong);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a double.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, double value)
        {
            this.BeginWrite(label, Format.DataTypes.Float64);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a decimal.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, decimal value)
        {
            this.BeginWrite(label, Format.DataTypes.Decimal);
            this.writer.Write(value);
        }

        /// <summary>
        /// Writes a vector.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, Vector2 value)
        {
            this.BeginWrite(label, Format.DataTypes.Vector2);
            // The components are written as complete Float32 entries that repeat the label, so the
            // compound value is laid out as its own header plus nested entries; the reader expects
            // exactly this layout.
            this.Write(label, value.x);
            this.Write(label, value.y);
        }

        /// <summary>
        /// Writes a vector.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, Vector3 value)
        {
            this.BeginWrite(label, Format.DataTypes.Vector3);
            this.Write(label, value.x);
            this.Write(label, value.y);
            this.Write(label, value.z);
        }

        /// <summary>
        /// Writes a quaternion.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, Quaternion value)
        {
            this.BeginWrite(label, Format.DataTypes.Quaternion);
            this.Write(label, value.x);
            this.Write(label, value.y);
            this.Write(label, value.z);
            this.Write(label, value.w);
        }

        /// <summary>
        /// Writes a Color.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, Color value)
        {
            this.BeginWrite(label, Format.DataTypes.Color);
            this.Write(label, value.r);
            this.Write(label, value.g);
            this.Write(label, value.b);
            this.Write(label, value.a);
        }

        /// <summary>
        /// Writes a guid.
        /// </summary>
        /// <param name="label">The label of the data entry.</param>
        /// <param name="value">The data value.</param>
        public void Write(string label, Guid value)
        {
            this.BeginWrite(label, Format.DataTypes.Guid);
            // Guid.ToByteArray always yields 16 bytes, the size of the reader's buffer.
            this.writer.Write(value.ToByteArray());
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException"></exception>
        public void Dispose()
        {
            // A second Dispose throws instead of writing another root end marker.
            if (this.disposed)
            {
                throw new ObjectDisposedException("Writer is already disposed");
            }
            // This closes the root entry list so the reader's Close and EnumerateAllEntries find
            // an end marker; sections still open at this point get no end marker of their own.
            this.BeginWrite(string.Empty, Format.DataTypes.EndOfSection);

            this.writer.Flush();
            // Only the reference is dropped after flushing; the stream passed to the constructor
            // is left open for the caller.
            this.writer = null;
            this.disposed = true;
        }

        /// <summary>
        /// A not yet finished section. 
        /// </summary>
        private struct Section
        {
            /// <summary>
            /// Label of the section.
            /// </summary>
            public string Label;
        }
    }
}
