/*
 * StreamReader subclass that tracks its own read position in characters and adds a Seek that
 * repositions the underlying stream. Both Read overrides add the number of characters they return
 * to ptr. Seek sets ptr to the stream position it lands on and discards StreamReader's buffer, so
 * later reads start there.
 */
using System.IO;
using System.Text;

namespace VALTERO.Tools.Serialization {
    /// <summary>
    /// Extends StreamReader
    /// </summary>
    public class ImprovedStreamReader : StreamReader {
        /// <summary>
        /// Position counter, advanced by reads and overwritten by every Seek that uses a known
        /// origin.
        /// </summary>
        private long ptr;

        public ImprovedStreamReader( Stream stream ) : base( stream ) { }
        public ImprovedStreamReader( string path ) : base( path ) { }
        public ImprovedStreamReader( Stream stream, bool detectEncodingFromByteOrderMarks )
            : base( stream, detectEncodingFromByteOrderMarks ) { }

        public ImprovedStreamReader( Stream stream, Encoding encoding )
            : base( stream, encoding ) { }

        public ImprovedStreamReader( string path, bool detectEncodingFromByteOrderMarks )
            : base( path, detectEncodingFromByteOrderMarks ) { }

        public ImprovedStreamReader( string path, Encoding encoding )
            : base( path, encoding ) { }

        public ImprovedStreamReader( Stream stream, Encoding encoding,
                                     bool detectEncodingFromByteOrderMarks )
            : base( stream, encoding, detectEncodingFromByteOrderMarks ) { }

        public ImprovedStreamReader( string path, Encoding encoding,
                                     bool detectEncodingFromByteOrderMarks )
            : base( path, encoding, detectEncodingFromByteOrderMarks ) { }

        public ImprovedStreamReader( Stream stream, Encoding encoding,
                                     bool detectEncodingFromByteOrderMarks, int bufferSize )
            : base( stream, encoding, detectEncodingFromByteOrderMarks, bufferSize ) { }

        public ImprovedStreamReader( string path, Encoding encoding,
                                     bool detectEncodingFromByteOrderMarks, int bufferSize )
            : base( path, encoding, detectEncodingFromByteOrderMarks, bufferSize ) { }

        public override int Read() {
            int retVal = base.Read();

            // End of stream returns -1, which does not move ptr.
            if( retVal > 0 )
                ++ptr;

            return retVal;
        }

        public override int Read( char[] buffer, int index, int count ) {
            int retVal = base.Read( buffer, index, count );

            if( retVal > 0 )
                ptr += retVal;

            return retVal;
        }

        public virtual long Seek( long offset, SeekOrigin origin ) {
            // StreamReader reads ahead into a buffer. Discarding that buffer first stops the next
            // Read from returning characters from the old position.
            DiscardBufferedData();

            switch( origin ) {
                case SeekOrigin.Begin:
                    return ptr = BaseStream.Seek( offset, origin );

                case SeekOrigin.Current:
                    // Current is measured from ptr rather than BaseStream.Position, because the
                    // read-ahead buffer has moved the stream past the last character handed out.
                    // With ptr = 10 and offset 5, the stream goes to position 15 from the start.
                    return ptr = BaseStream.Seek( ptr + offset, SeekOrigin.Begin );

                case SeekOrigin.End:
                    return ptr = BaseStream.Seek( offset, origin );

                default:
                    // An unknown origin returns -1 without seeking, though the buffer has already
                    // been discarded.
                    return -1;
            }
        }
    }
}
