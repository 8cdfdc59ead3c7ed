/*
 * Exception raised when the requested section is not the next entry.
 */
using System;

namespace VALTERO.Tools.Serialization {
    public class SectionNotFoundException : Exception {
        public SectionNotFoundException( string message ) : base( message ) { }
    }
}
