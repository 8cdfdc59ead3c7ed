/*
 * Exception carrying the name of the attribute that was not found, besides its message.
 */
using System;

namespace VALTERO.Tools.Serialization {
    public class AttributeNotFoundException : Exception {
        public string AttributeName { get; private set; }

        public AttributeNotFoundException( string attributeName, string message ) : base( message ) {
            AttributeName = attributeName;
        }
    }
}
