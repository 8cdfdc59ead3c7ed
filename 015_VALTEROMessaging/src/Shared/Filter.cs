namespace VALTERO.Messaging.Shared
{
    /// <summary>
    /// Structure for a filter.
    /// 
    /// Filters are just int combinations that a particular message
    /// emission or listener registration will be tested against.
    /// </summary>
    public struct Filter
    {
        /// <summary>
        /// Individual filter fields.
        /// </summary>
        public int FilterA, FilterB, FilterC, FilterD;

        /// <summary>
        /// Mask field for tracking which filters are available. This is useful when comparing
        /// listeners against invocation filters, as it allows us to remove the need to check
        /// if a given filter is set in most cases.
        /// </summary>
        public int Mask;

        /// <summary>
        /// Generates a mask given a set of boolean values.
        /// </summary>
        /// <param name="a">Filter A value/presence</param>
        /// <param name="b">Filter B value/presence</param>
        /// <param name="c">Filter C value/presence</param>
        /// <param name="d">Filter D value/presence</param>
        /// <returns>A mask with the appropriate bits set based on the given values</returns>
        public static int GenerateMask(bool a, bool b, bool c, bool d) {
            // Bit 1 stands for A, 2 for B, 4 for C and 8 for D. For example, A and C set gives 5.
            return
                (a ? 1 : 0) | (b ? 2 : 0) |
                (c ? 4 : 0) | (d ? 8 : 0);
        }

        /// <summary>
        /// Determines if a given invocation filter matches a listener filter.
        /// </summary>
        /// <param name="listenerFilter">The listener filter to use</param>
        /// <param name="invocationFilter">The invocation filter to use</param>
        /// <returns>True if the invocation filter matches the listener filter, False otherwise</returns>
        public static bool Matches(Filter listenerFilter, Filter invocationFilter) {
            // Each bit is set where the two filters hold equal values, regardless of whether
            // either filter has that slot set.
            int matchMask = GenerateMask(
                listenerFilter.FilterA == invocationFilter.FilterA,
                listenerFilter.FilterB == invocationFilter.FilterB,
                listenerFilter.FilterC == invocationFilter.FilterC,
                listenerFilter.FilterD == invocationFilter.FilterD);
            // Every filter the listener sets must also be set in the invocation with an equal
            // value. For example, a listener with A=3 (mask 1) matches an invocation with A=3, B=7
            // (mask 3): 1 & 3 & 3 == 1. It does not match an invocation with B=7 alone: 1 & 2 & 2
            // == 0.
            return (listenerFilter.Mask & invocationFilter.Mask & matchMask) == listenerFilter.Mask;
        }

        /// <summary>
        /// Constructs a new filter out of the given filter values.
        /// </summary>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        /// <returns>Constructed filter</returns>
        public static Filter MakeFilter(int? filterA, int? filterB, int? filterC, int? filterD) {
            // Unset slots hold 0, and the Mask records which slots were actually given.
            return new Filter() {
                FilterA = filterA.HasValue ? filterA.Value : 0,
                FilterB = filterB.HasValue ? filterB.Value : 0,
                FilterC = filterC.HasValue ? filterC.Value : 0,
                FilterD = filterD.HasValue ? filterD.Value : 0,
                Mask = GenerateMask(
                    filterA.HasValue, filterB.HasValue, filterC.HasValue, filterD.HasValue)
            };
        }

        public override bool Equals(object obj) {
            // Casting to Filter throws on null or on an object of another type.
            var rhs = (Filter)obj;
            return Equals(rhs);
        }

        public bool Equals(Filter other) {
            return
                FilterA == other.FilterA && FilterB == other.FilterB &&
                FilterC == other.FilterC && FilterD == other.FilterD && Mask == other.Mask;
        }

        /// <summary>
        /// The result is built from the four values in order. Arithmetic overflow wraps in an
        /// unchecked context.
        /// </summary>
        public override int GetHashCode() {
            int hash = 27;
            hash = (13 * hash) + FilterA;
            hash = (13 * hash) + FilterB;
            hash = (13 * hash) + FilterC;
            hash = (13 * hash) + FilterD;
            return hash;
        }
    }

    /// <summary>
    /// Structure that contains a listener and a corresponding filter
    /// </summary>
    struct RegisteredListener : System.IEquatable<RegisteredListener>
    {
        /// <summary>
        /// Listener delegate
        /// </summary>
        public MessageDelegate Listener;
        /// <summary>
        /// Filter
        /// </summary>
        public Filter Filter;

        public bool Equals(RegisteredListener other) {
            // Delegate equality compares the target object and the method, so a second delegate
            // made from the same method and instance is equal.
            if (Listener != other.Listener) {
                return false;
            }
            return Filter.Equals(other.Filter);
        }

        public override bool Equals(object obj) {
            // Casting to RegisteredListener throws on null or on an object of another type.
            return Equals((RegisteredListener)obj);
        }

        public override int GetHashCode() {
            int hash = 27;
            if (Listener != null) {
                hash = (13 * hash) + Listener.GetHashCode();
            }
            hash = (13 * hash) + Filter.GetHashCode();
            return hash;
        }
    }
}
