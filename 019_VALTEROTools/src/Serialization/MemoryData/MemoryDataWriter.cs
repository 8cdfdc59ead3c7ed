/*
 * Builds a MemoryDataTree by appending entries to the section on top of a stack, starting from the
 * tree's root. Open adds a new child Section as an entry and makes it current, Close returns to
 * the parent, and each Write appends one labelled boxed value. Entry order therefore matches call
 * order exactly, which is how MemoryDataReader reads it back. Labels are not checked for
 * duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Tools.Serialization.MemoryData {
    public class MemoryDataWriter : DataWriter, IDisposable {
        private bool mDisposed;
        private Stack< MemoryDataTree.Section > OpenSections = new Stack< MemoryDataTree.Section >();

        public MemoryDataWriter( MemoryDataTree memory ) {
            OpenSections.Push( memory.RootSection );
        }

        private MemoryDataTree.Section CurrentSection { get { return OpenSections.Peek(); } }

        public void Open( string node ) {
            MemoryDataTree.Section newSection = new MemoryDataTree.Section();

            // The child is added to the parent before being pushed, so it takes its place in the
            // parent's entry order at the point Open was called.
            AddEntryToCurrentSection( node, newSection );

            OpenSections.Push( newSection );
        }

        public void Close() {
            // The root pushed by the constructor must stay on the stack so that later Writes have
            // a section to add to.
            if( OpenSections.Count == 1 )
                throw new InvalidOperationException( "Can not close the root section" );

            OpenSections.Pop();
        }

        private void AddEntryToCurrentSection( string label, object value ) {
            CurrentSection.Entries.Add( new MemoryDataTree.Section.Entry { Label = label, BoxedValue = value } );
        }

        public void Write( string label, byte value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, sbyte value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, float value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, bool value ) { AddEntryToCurrentSection( label, value ); }

        /// <summary>
        /// Strings go into a BoxedString, so even a null string becomes a non-null entry and
        /// round-trips through MemoryDataReader.ReadString, which requests BoxedString.
        /// </summary>
        public void Write( string label, string value ) { AddEntryToCurrentSection( label, new MemoryDataTree.BoxedString { Value = value } ); }

        public void Write( string label, char value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, int value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, uint value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, short value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, ushort value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, long value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, ulong value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, double value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, decimal value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, Vector2 value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, Vector3 value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, Quaternion value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, Color value ) { AddEntryToCurrentSection( label, value ); }

        public void Write( string label, Guid value ) { AddEntryToCurrentSection( label, value ); }

        // Disposable interface implementation

        public void Dispose() {
            // Disposing only sets the flag. A second Dispose throws ObjectDisposedException, and
            // the other methods do not check the flag.
            if( mDisposed )
                throw new ObjectDisposedException( "Writer is already disposed" );

            mDisposed = true;
        }
    }
}
