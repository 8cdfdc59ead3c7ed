/*
 * Writes one sample document through each backend (a binary stream, an XML stream and an in-memory
 * tree) and reads it back with the matching reader. Values are checked by name inside nested
 * sections. Writers and readers share the same Open, Write and Close calls, so WriteSample and
 * AssertSample serve every backend and also the copy made by DataTransfer. Further tests cover the
 * exceptions for missing sections and values, and the array and list helpers, including a
 * hand-built array section that states more elements than it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VALTERO.Tools.Serialization;
using VALTERO.Tools.Serialization.BinaryData;
using VALTERO.Tools.Serialization.MemoryData;
using VALTERO.Tools.Serialization.XMLData;
using Xunit;

namespace Tests.Libraries
{
    // 019 serialization: the three writer/reader pairs, DataTransfer and the array/list extensions.
    public class SerializationTests
    {
        /// <summary>
        /// Fixed so the written and the read value can be compared.
        /// </summary>
        static readonly Guid SampleGuid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        // Writes through one backend, then returns a reader over what was written.
        static DataReader RoundTrip(string backend, Action<DataWriter> write)
        {
            if (backend == "memory")
            {
                var tree = new MemoryDataTree();
                write(new MemoryDataWriter(tree));
                return new MemoryDataReader(tree);
            }
            var stream = new MemoryStream();
            // Any backend other than "binary" here means XML.
            DataWriter writer = backend == "binary" ? (DataWriter)new BinaryDataWriter(stream) : new XMLDataWriter(stream);
            // The writer is disposed before the stream is rewound, and the reader then reads the
            // same MemoryStream, so disposing a writer must leave the stream readable.
            using (writer)
                write(writer);
            stream.Position = 0;
            return backend == "binary" ? (DataReader)new BinaryDataReader(stream) : new XMLDataReader(stream);
        }

        // The layout of a save game (Profile, BreakDownData): a header section with values of every
        // kind, a list, and repeated subsections read back with TryOpen until none is left.
        static void WriteSample(DataWriter w)
        {
            w.Open("Header");
            w.Write("Version", -3);
            w.Write("GameVersion", 7u);
            // These values sit at awkward edges: a long outside the int range, ulong.MaxValue and
            // decimals with no exact binary form. The name string holds XML markup characters,
            // quotes and non-ASCII text.
            w.Write("SaveTimeUtc", -5000000000L);
            w.Write("Volume", 0.1f);
            w.Write("Score", 1234.5678901234);
            w.Write("Name", "Zoë <&> \"x\"");
            w.Write("On", true);
            w.Write("B", (byte)200);
            w.Write("SB", (sbyte)-100);
            w.Write("S", (short)-30000);
            w.Write("US", (ushort)60000);
            w.Write("UL", ulong.MaxValue);
            w.Write("Dec", 12.5m);
            w.Write("Ch", 'é');
            w.Write("V2", new Vector2(1.5f, -2f));
            w.Write("V3", new Vector3(0.25f, 3f, -7f));
            w.Write("Q", new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
            w.Write("Col", new Color(1f, 0.5f, 0.25f, 0f));
            w.Write("Id", SampleGuid);
            w.Write("Points", new List<int> { 3, 1, 4 });
            // Two subsections share the name Flag, so a reader must hand them out in the order
            // they were written.
            w.Open("Flags");
            foreach (var name in new[] { "a", "b" })
            {
                w.Open("Flag");
                w.Write("Name", name);
                w.Write("Value", true);
                w.Close();
            }
            w.Close();
            w.Close();
            // Written at the top level after Header is closed, to check that closing returns the
            // reader to the outer level.
            w.Write("After", 9);
        }

        static void AssertSample(DataReader r)
        {
            r.Open("Header");
            Assert.Equal(-3, r.ReadInt("Version"));
            Assert.Equal(7u, r.ReadUInt("GameVersion"));
            Assert.Equal(-5000000000L, r.ReadLong("SaveTimeUtc"));
            // Exact equality: every backend, XML text included, must return the identical float
            // and double.
            Assert.Equal(0.1f, r.ReadFloat("Volume"));
            Assert.Equal(1234.5678901234, r.ReadDouble("Score"));
            Assert.Equal("Zoë <&> \"x\"", r.ReadString("Name"));
            Assert.True(r.ReadBool("On"));
            Assert.Equal((byte)200, r.ReadByte("B"));
            Assert.Equal((sbyte)-100, r.ReadSByte("SB"));
            Assert.Equal((short)-30000, r.ReadShort("S"));
            Assert.Equal((ushort)60000, r.ReadUShort("US"));
            Assert.Equal(ulong.MaxValue, r.ReadULong("UL"));
            Assert.Equal(12.5m, r.ReadDecimal("Dec"));
            Assert.Equal('é', r.ReadChar("Ch"));
            Assert.Equal(new Vector2(1.5f, -2f), r.ReadVector2("V2"));
            Assert.Equal(new Vector3(0.25f, 3f, -7f), r.ReadVector3("V3"));
            Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), r.ReadQuaternion("Q"));
            Assert.Equal(new Color(1f, 0.5f, 0.25f, 0f), r.ReadColor("Col"));
            Assert.Equal(SampleGuid, r.ReadGuid("Id"));
            // Pre-filled with 99 to show that ReadList replaces the list's contents and does not
            // append to them.
            var points = new List<int> { 99 };
            r.ReadList("Points", points);
            Assert.Equal(new[] { 3, 1, 4 }, points);
            Assert.True(r.TryOpen("Flags"));
            var names = new List<string>();
            while (r.TryOpen("Flag"))
            {
                // Close skips the "Value" left unread.
                names.Add(r.ReadString("Name"));
                r.Close();
            }
            r.Close();
            Assert.Equal(new[] { "a", "b" }, names);
            r.Close();
            // A failed TryOpen gives the entry back to the next read.
            Assert.False(r.TryOpen("Absent"));
            Assert.Equal(9, r.ReadInt("After"));
        }

        [Theory]
        [InlineData("binary")]
        [InlineData("xml")]
        [InlineData("memory")]
        public void EveryKindOfValueRoundTripsInItsSections(string backend)
        {
            AssertSample(RoundTrip(backend, WriteSample));
        }

        [Fact]
        public void DataTransferCopiesABinaryDocumentIntoMemoryWithTheSameNesting()
        {
            DataReader binary = RoundTrip("binary", WriteSample);
            var tree = new MemoryDataTree();
            // The memory copy must pass the same assertions as the binary document, including the
            // nesting and the repeated Flag sections.
            DataTransfer.Transfer(binary, new MemoryDataWriter(tree));
            AssertSample(new MemoryDataReader(tree));
        }

        [Theory]
        [InlineData("binary")]
        [InlineData("xml")]
        [InlineData("memory")]
        public void MissingSectionsAndAttributesThrowTheirOwnExceptions(string backend)
        {
            Action<DataWriter> write = w => { w.Open("Section"); w.Write("A", 1); w.Close(); };
            // Opening a section that was never written throws SectionNotFoundException.
            Assert.Throws<SectionNotFoundException>(() => RoundTrip(backend, write).Open("Other"));
            DataReader r = RoundTrip(backend, write);
            r.Open("Section");
            // A missing value inside an open section throws AttributeNotFoundException, which
            // carries the name that was asked for.
            var missing = Assert.Throws<AttributeNotFoundException>(() => r.ReadInt("Missing"));
            Assert.Equal("Missing", missing.AttributeName);
        }

        [Theory]
        [InlineData("binary")]
        [InlineData("xml")]
        [InlineData("memory")]
        public void ArraysAndListsReadIntoNewStorageAndASizeBeyondTheStoredElementsIsRejected(string backend)
        {
            DataReader r = RoundTrip(backend, w =>
            {
                w.Write("Ok", new[] { new Vector3(1f, 2f, 3f), Vector3.up });
                // The callback writes each element into its own context and receives its index, so
                // the stored names become x0 and y1.
                w.Write("Players", new List<string> { "x", "y" }, (name, dw, i) => dw.Write("Name", name + i));
                // Built by hand in the shape the reader expects of an array: a Size of 5 but only
                // one stored element, value0.
                w.Open("Bad");
                w.Write("Size", 5);
                w.Open("Elements");
                w.Write("value0", 1f);
                w.Close();
                w.Close();
            });
            Vector3[] ok = null;
            // Given a null array, ReadArray allocates one of the stored length.
            r.ReadArray("Ok", ref ok);
            Assert.Equal(new[] { new Vector3(1f, 2f, 3f), Vector3.up }, ok);
            var players = new List<string> { "old" };
            // The old entry is dropped, and the callback rebuilds each element from its own
            // context.
            r.ReadDynamicList("Players", players, rd => rd.ReadString("Name"));
            Assert.Equal(new[] { "x0", "y1" }, players);
            float[] bad = null;
            // A size beyond the stored elements throws InvalidDataException, and the ref array is
            // left null.
            Assert.Throws<InvalidDataException>(() => r.ReadArray("Bad", ref bad));
            Assert.Null(bad);
        }
    }
}
