/*
 * Reads values from an XML document loaded in full at construction, walking child elements in
 * document order. Every value is its own element, so reading one means opening the next child of
 * the current section, checking its name, taking its inner text and closing it again. Sections are
 * kept on a stack of Section cursors, each remembering the index of the next child to read.
 * Numbers are parsed with the invariant culture, floats and doubles go through SafeFloat and
 * SafeDouble, and multi-component types are pipe-separated lists. Reads must follow the written
 * element order, because a name mismatch is an error rather than a search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace VALTERO.Tools.Serialization.XMLData {
    public class XMLDataReader : DataReader, IDisposable {
        private XmlDocument mDocument;
        private Stack< Section > mSectionStack = new Stack< Section >();

        public XMLDataReader( Stream source ) {
            mDocument = new XmlDocument();
            // XmlReader.Create wraps the stream and Load reads the whole document. Its root
            // element becomes the bottom section, which Close refuses to pop.
            mDocument.Load( XmlReader.Create( source ) );

            mSectionStack.Push( new Section {
                                    SectionElement = mDocument.DocumentElement,
                                } );
        }

        private Section CurrentSection { get { return mSectionStack.Peek(); } }

        // Open over tags and begin a section

        public void Open( string label ) {
            // TryOpenSection advances the cursor even when it throws, so a failed Open leaves that
            // child consumed.
            Section openSection = CurrentSection.TryOpenSection( label );

            mSectionStack.Push( openSection );
        }

        public bool TryOpen( string label ) {
            // Saved so that a miss can rewind to the same child; unlike Open, a failure here
            // returns false instead of throwing.
            int ptr = CurrentSection.LastReadChildNodeIndex;

            try {
                Section openSection = CurrentSection.TryOpenSection( label );

                mSectionStack.Push( openSection );

                return true;
            } catch( SectionNotFoundException ) {
                CurrentSection.LastReadChildNodeIndex = ptr;

                return false;
            }
        }

        public void Close() {
            if( mSectionStack.Count > 1 )
                mSectionStack.Pop();
            else
                throw new Exception( "No section opened for closing" );
        }

        /// <summary>
        /// Reads one value element by opening it by name, taking all its text, including any nested
        /// elements' text, and closing it. This leaves the parent cursor one child further on. A
        /// missing or misnamed element becomes an AttributeNotFoundException that names what the
        /// cursor points at next.
        /// </summary>
        private string GetContentsOfSection( string sectionName ) {
            try {
                Open( sectionName );

                string data = CurrentSection.InnerText;

                Close();

                return data;
            } catch( SectionNotFoundException ) {
                throw new AttributeNotFoundException( sectionName,
                                                      string.Format( "Missing attribute '{0}', next to read is '{1}'", sectionName, CurrentSection.PeekNextSectionName ) );
            }
        }

        /// <summary>
        /// Lists every typed child of the current section from the start, ignoring the read cursor
        /// and leaving it unchanged.
        /// </summary>
        public IEnumerable<DataEntry> EnumerateAllEntries() {
            return CurrentSection.Entries;
        }

        #region Implementation

        public byte ReadByte( string label ) { return byte.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public sbyte ReadSByte( string label ) { return sbyte.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        /// <summary>
        /// bool.Parse accepts True or False in any letter case, with surrounding whitespace
        /// allowed.
        /// </summary>
        public bool ReadBool( string label ) { return bool.Parse( GetContentsOfSection( label ) ); }

        public float ReadFloat( string label ) { return SafeFloat.ToFloat( GetContentsOfSection( label ) ); }

        public string ReadString( string label ) { return GetContentsOfSection( label ); }

        /// <summary>
        /// A char is stored as Base64 of its bytes, and ToChar reads the first two decoded bytes as
        /// one UTF-16 unit in the machine's byte order.
        /// </summary>
        public char ReadChar( string label ) { return BitConverter.ToChar( Convert.FromBase64String( GetContentsOfSection( label ) ), 0 ); }

        public int ReadInt( string label ) { return int.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public uint ReadUInt( string label ) { return uint.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public short ReadShort( string label ) { return short.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public ushort ReadUShort( string label ) { return ushort.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public long ReadLong( string label ) { return long.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public ulong ReadULong( string label ) { return ulong.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public double ReadDouble( string label ) { return SafeDouble.ToDouble( GetContentsOfSection( label ) ); }

        public decimal ReadDecimal( string label ) { return decimal.Parse( GetContentsOfSection( label ), CultureInfo.InvariantCulture ); }

        public Vector2 ReadVector2( string label ) {
            var vector = new Vector2();

            string data = GetContentsOfSection( label );
            // Spaces are stripped before splitting, so "1.5 | -2" gives ["1.5", "-2"]. Fewer parts
            // than components throws IndexOutOfRangeException, and extra parts are ignored.
            string[] coords = data.Replace( " ", string.Empty ).Split( '|' );

            vector.x = SafeFloat.ToFloat( coords[ 0 ] );
            vector.y = SafeFloat.ToFloat( coords[ 1 ] );

            return vector;
        }

        public Vector3 ReadVector3( string label ) {
            var vector = new Vector3();

            string data = GetContentsOfSection( label );
            string[] coords = data.Replace( " ", string.Empty ).Split( '|' );

            vector.x = SafeFloat.ToFloat( coords[ 0 ] );
            vector.y = SafeFloat.ToFloat( coords[ 1 ] );
            vector.z = SafeFloat.ToFloat( coords[ 2 ] );

            return vector;
        }

        public Quaternion ReadQuaternion( string label ) {
            var quat = new Quaternion();

            string data = GetContentsOfSection( label );
            string[] coords = data.Replace( " ", string.Empty ).Split( '|' );

            quat.x = SafeFloat.ToFloat( coords[ 0 ] );
            quat.y = SafeFloat.ToFloat( coords[ 1 ] );
            quat.z = SafeFloat.ToFloat( coords[ 2 ] );
            // Components are taken in x, y, z, w order, so w is the fourth value in the text.
            quat.w = SafeFloat.ToFloat( coords[ 3 ] );

            return quat;
        }

        public Color ReadColor( string label ) {
            var color = new Color();

            string data = GetContentsOfSection( label );
            string[] coords = data.Replace( " ", string.Empty ).Split( '|' );

            color.r = SafeFloat.ToFloat( coords[ 0 ] );
            color.g = SafeFloat.ToFloat( coords[ 1 ] );
            color.b = SafeFloat.ToFloat( coords[ 2 ] );
            // Colour channels follow r, g, b, a order, with alpha as the fourth value.
            color.a = SafeFloat.ToFloat( coords[ 3 ] );

            return color;
        }

        /// <summary>
        /// The Guid constructor accepts the usual hyphenated and braced text forms.
        /// </summary>
        public Guid ReadGuid( string label ) { return new Guid( GetContentsOfSection( label ) ); }

        /// <summary>
        /// Drops the document and stack, so any later call fails on the null stack.
        /// </summary>
        public void Dispose() {
            mDocument = null;
            mSectionStack = null;
        }

        #endregion Implementation

        /// <summary>
        /// Cursor over one XML element. LastReadChildNodeIndex holds the index of the next child
        /// TryOpenSection reads, and ParentSection links back so ToString can build the dotted
        /// path.
        /// </summary>
        private class Section {
            /// <summary>
            /// Maps the type attribute text on each value element to the .NET type reported by
            /// Entries. A type string absent from this table makes Entries throw
            /// KeyNotFoundException when it reaches that element.
            /// </summary>
            private static readonly Dictionary< string, Type > XmlSerializationTypes = new Dictionary< string, Type > {
                // List the valid xml values with there C# types
                { "byte",       typeof( byte )       },
                { "sbyte",      typeof( sbyte )      },
                { "float",      typeof( float )      },
                { "bool",       typeof( bool )       },
                { "string",     typeof( string )     },
                { "char",       typeof( char )       },
                { "int",        typeof( int )        },
                { "uint",       typeof( uint )       },
                { "short",      typeof( short )      },
                { "ushort",     typeof( ushort )     },
                { "long",       typeof( long )       },
                { "ulong",      typeof( ulong )      },
                { "double",     typeof( double )     },
                { "decimal",    typeof( decimal )    },

                { "Vector2",    typeof( Vector2 )    },
                { "Vector3",    typeof( Vector3 )    },

                { "Quaternion", typeof( Quaternion ) },
                { "Color",      typeof( Color )      },

                { "Guid",       typeof( Guid )       },
            };

            public XmlElement SectionElement;

            public Section ParentSection;

            public int LastReadChildNodeIndex;

            public IEnumerable< DataEntry > Entries {
                get {
                    // Walks all child nodes by index. Non-elements such as text or comments, and
                    // elements without a type attribute, are skipped, so the reported entries can
                    // be fewer than ChildNodes.Count.
                    for( var nodeIndex = 0; nodeIndex < SectionElement.ChildNodes.Count; ++nodeIndex ) {
                        var node = SectionElement.ChildNodes[ nodeIndex ] as XmlElement;

                        // Ignore all none element attributes and ones that does not have a type attribute
                        if( node == null || !node.HasAttribute( "type" ) )
                            continue;

                        string type = node.GetAttribute( "type" );

                        // If it's a $section attribute it's always the open section
                        if( type == "$section" ) {
                            // A type of $section marks a nested section, reported with IsSection
                            // set and no DataType.
                            yield return new DataEntry {
                                       Name = node.Name,
                                       DataType = null,
                                       IsSection = true
                                   };
                        } else {
                            yield return new DataEntry {
                                       Name = node.Name,
                                       DataType = XmlSerializationTypes[ type ],
                                       IsSection = false
                                   };
                        }
                    }

                    yield break;
                }
            }

            public string InnerText {
                get {
                    return SectionElement.InnerText;
                }
            }

            public string PeekNextSectionName {
                get {
                    // Returns null past the last child or when the next child is not an element,
                    // so an error message can show no name.
                    if( SectionElement.ChildNodes.Count <= LastReadChildNodeIndex )
                        return null;

                    var node = SectionElement.ChildNodes[ LastReadChildNodeIndex ] as XmlElement;

                    if( node == null )
                        return null;

                    return node.Name;
                }
            }

            public Section TryOpenSection( string name ) {
                // Takes whatever child sits at the cursor without skipping non-element nodes, and
                // advances before checking the name. A comment or a differently named element at
                // that spot throws SectionNotFoundException with the dotted path, for example
                // Save.Player.health.
                var node = SectionElement.ChildNodes[ LastReadChildNodeIndex ] as XmlElement;

                ++LastReadChildNodeIndex;

                if( node != null && node.Name == name ) {
                    return new Section {
                               ParentSection = this,
                               SectionElement = node
                           };
                } else
                    throw new SectionNotFoundException( "Section '" + ToString() + "." + name + "' not found" );
            }

            /// <summary>
            /// Builds the dotted element path from the root; a root Save with child Player gives
            /// Save.Player.
            /// </summary>
            public override string ToString() {
                if( ParentSection == null )
                    return SectionElement.Name;
                return ParentSection.ToString() + "." + SectionElement.Name;
            }
        }
    }
}
