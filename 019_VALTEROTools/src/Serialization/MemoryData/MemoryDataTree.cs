/*
 * In-memory tree of labelled values: each Section keeps an ordered entry list whose values are
 * boxed primitives, strings wrapped in BoxedString, or nested Sections.
 */
using System.Collections.Generic;

namespace VALTERO.Tools.Serialization.MemoryData {
    public class MemoryDataTree {
        public class Section {
            public struct Entry {
                public string Label;
                public System.Object BoxedValue;
            }

            public List< Entry > Entries = new List< Entry >();
        }

        public struct BoxedString {
            public string Value;
        }

        public Section RootSection = new Section();
    }
}
