/*
 * Exception that records a section name in SectionName and also uses that name as its message.
 */
using System;

namespace VALTERO.Tools.Serialization {
    public class SectionNotCloseableException : Exception {
        public SectionNotCloseableException( string section, string message ) : base( section ) {
            SectionName = section;
        }

        public string SectionName { get; private set; }
    }
}
