/*
 * Reads values back out of a MemoryDataTree strictly in the order they were written. A stack of
 * ReadSection cursors pairs each open section with the index of its next entry. Open pushes a
 * cursor for a child section, Close pops it, and each ReadX call takes the next entry of the top
 * section, checks its label and unboxes it to the requested type. Callers must request labels and
 * types in the same sequence the writer produced them. The root cursor is pushed by the
 * constructor and cannot be closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Tools.Serialization.MemoryData {
    public class MemoryDataReader : DataReader, IDisposable {
        private Stack< ReadSection > openSections = new Stack< ReadSection >();

        public MemoryDataReader( MemoryDataTree memory ) {
            openSections.Push( new ReadSection {
                     Section = memory.RootSection,
                 } );
        }

        private ReadSection CurrentSection { get { return openSections.Peek(); } }

        public void Open( string label ) {
            MemoryDataTree.Section.Entry entry;
            try {
                // Next throws past the last entry, and that is reported as the requested section
                // not being found.
                entry = CurrentSection.Next;
            } catch {
                throw new SectionNotFoundException( label );
            }

            // The entry is consumed even when it fails this check, so a caller that wants to
            // continue must restore ReadIndex, as TryOpen does.
            if( !(entry.BoxedValue is MemoryDataTree.Section) || entry.Label != label )
                throw new SectionNotFoundException( label );

            openSections.Push( new ReadSection {
                     Section = entry.BoxedValue as MemoryDataTree.Section
                 } );
        }

        public bool TryOpen( string label ) {
            // Saves the cursor so a failed Open, which has already moved past one entry, can be
            // undone and the same entry read again.
            int ptr = CurrentSection.ReadIndex;

            try {
                Open( label );

                return true;
            } catch( SectionNotFoundException ) {
                CurrentSection.ReadIndex = ptr;

                return false;
            }
        }

        public void Close() {
            // A count of 1 means only the root cursor from the constructor is left.
            if( openSections.Count > 1 )
                openSections.Pop();
            else
                throw new Exception( "No section opened for closing" );
        }

        private T GetValueAs< T >( string name ) {
            try {
                // Checked first so that running out of entries gives a named
                // AttributeNotFoundException rather than an index error from Next.
                if( CurrentSection.ReadIndex >= CurrentSection.Section.Entries.Count )
                    throw new AttributeNotFoundException( name, "Attribute no found" );

                // Next advances the cursor before the label is compared, so a mismatch still
                // consumes the entry.
                MemoryDataTree.Section.Entry entry = CurrentSection.Next;
                object value = entry.BoxedValue;

                if( entry.Label != name )
                    throw new AttributeNotFoundException( name, string.Format( "Attribute name does not match, expected '{0}' but next to read is '{1}'", name, entry.Label ) );

                // A null box yields default for a reference type T but throws for a value type,
                // which cannot be null.
                if( value == null ) {
                    if( typeof( T ).IsValueType )
                        throw new InvalidOperationException( "Value type was not boxed and is null, write/read type mismatch?" );

                    return default( T );
                } else if( value is T )
                    return ( T )value;
                else
                    throw new InvalidCastException( "Can not convert value '" + name + "' of type " + value.GetType() + " to " + typeof( T ) );

            } catch( KeyNotFoundException ) {
                throw new AttributeNotFoundException( name, string.Format( "Attribute '{0}' is missing", name ) );
            }
        }

        /// <summary>
        /// Lists every entry of the current section from the first, regardless of ReadIndex, and
        /// does not move the cursor. Strings are reported as string instead of their BoxedString
        /// wrapper, and child sections are reported with IsSection set and no DataType.
        /// </summary>
        public IEnumerable<DataEntry> EnumerateAllEntries() {
            foreach( var e in CurrentSection.Section.Entries ) {
                var entry = new DataEntry {
                    Name = e.Label,
                    DataType = (e.BoxedValue is MemoryDataTree.BoxedString) ?
                                   typeof( string ) : (e.BoxedValue == null ? null : e.BoxedValue.GetType())
                };

                if( e.BoxedValue is MemoryDataTree.Section ) {
                    entry.DataType = null;
                    entry.IsSection = true;
                }

                yield return entry;
            }

            yield break;
        }

        #region Implementation

        public byte ReadByte( string label ) { return GetValueAs< byte >( label ); }

        public sbyte ReadSByte( string label ) { return GetValueAs< sbyte >( label ); }

        public bool ReadBool( string label ) { return GetValueAs< bool >( label ); }

        public float ReadFloat( string label ) { return GetValueAs< float >( label ); }

        /// <summary>
        /// Strings are stored wrapped in BoxedString, so that is the type requested before
        /// unwrapping Value.
        /// </summary>
        public string ReadString( string label ) { return GetValueAs< MemoryDataTree.BoxedString >( label ).Value; }

        public char ReadChar( string label ) { return GetValueAs< char >( label ); }

        public int ReadInt( string label ) { return GetValueAs< int >( label ); }

        public uint ReadUInt( string label ) { return GetValueAs< uint >( label ); }

        public short ReadShort( string label ) { return GetValueAs< short >( label ); }

        public ushort ReadUShort( string label ) { return GetValueAs< ushort >( label ); }

        public long ReadLong( string label ) { return GetValueAs< long >( label ); }

        public ulong ReadULong( string label ) { return GetValueAs< ulong >( label ); }

        public double ReadDouble( string label ) { return GetValueAs< double >( label ); }

        public decimal ReadDecimal( string label ) { return GetValueAs< decimal >( label ); }

        public Vector2 ReadVector2( string label ) { return GetValueAs< Vector2 >( label ); }

        public Vector3 ReadVector3( string label ) { return GetValueAs< Vector3 >( label ); }

        public Quaternion ReadQuaternion( string label ) { return GetValueAs< Quaternion >( label ); }

        public Color ReadColor( string label ) { return GetValueAs< Color >( label ); }

        public Guid ReadGuid( string label ) { return GetValueAs< Guid >( label ); }

        public void Dispose() {
            openSections = null;
        }

        #endregion Implemenation

        /// <summary>
        /// Cursor over one section: ReadIndex is the position of the next entry, and reading Next
        /// returns that entry and advances by one.
        /// </summary>
        private class ReadSection {
            public MemoryDataTree.Section Section;
            public int ReadIndex;

            public MemoryDataTree.Section.Entry Next {
                get {
                    // Indexes first and increments afterwards, so an out-of-range read throws
                    // without changing ReadIndex.
                    MemoryDataTree.Section.Entry tmp = Section.Entries[ ReadIndex ];

                    ++ReadIndex;

                    return tmp;
                }
            }
        }
    }
}
