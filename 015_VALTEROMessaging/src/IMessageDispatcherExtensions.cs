namespace VALTERO.Messaging
{
    /// <summary>
    /// Shorthand overloads. Filters that are left out are passed as null, which means unset. A
    /// listener with no filters receives every emit of its message type. A listener with filters
    /// only receives emits that supply equal values for each of those filters.
    /// </summary>
    public static class IMessageDispatcherExtensions
    {
        /// <summary>
        /// Registers a listener for the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        public static void AddListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener) {
            // Registers with no filters, so this listener matches every emit of the message type,
            // whatever filters the emit carries.
            dispatcher.AddListener(messageType, listener, null, null, null, null);
        }

        /// <summary>
        /// Registers a listener for the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        public static void AddListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener,
            int filterA) {
            // The listener runs only when an emit passes the same value for filter A. Filters B to
            // D are left unconstrained.
            dispatcher.AddListener(messageType, listener, filterA, null, null, null);
        }

        /// <summary>
        /// Registers a listener for the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        public static void AddListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener,
            int filterA, int filterB) {
            // The listener runs only when an emit passes matching values for both filter A and
            // filter B.
            dispatcher.AddListener(messageType, listener, filterA, filterB, null, null);
        }

        /// <summary>
        /// Unregisters a listener from the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        public static void RemoveListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener) {
            // Pass the same filters that were used for AddListener, since a registration is found
            // by its delegate and filter values together.
            dispatcher.RemoveListener(messageType, listener, null, null, null, null);
        }

        /// <summary>
        /// Unregisters a listener from the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        public static void RemoveListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener,
            int filterA) {
            // Removes only the registration made with this filter A value.
            dispatcher.RemoveListener(messageType, listener, filterA, null, null, null);
        }

        /// <summary>
        /// Unregisters a listener from the given message type
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        public static void RemoveListener(
            this IMessageDispatcher dispatcher, object messageType, MessageDelegate listener,
            int filterA, int filterB) {
            // Removes only the registration made with these filter A and filter B values.
            dispatcher.RemoveListener(messageType, listener, filterA, filterB, null, null);
        }

        /// <summary>
        /// Emits a message, calling any listeners to the given message type
        /// that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        /// <param name="messageData">Message data (parameters)</param>
        public static void Emit(
            this IMessageDispatcher dispatcher, object messageType, object messageData) {
            // An emit without filters reaches only listeners that registered with no filters.
            dispatcher.Emit(messageType, messageData, null, null, null, null);
        }

        /// <summary>
        /// Emits a message, calling any listeners to the given message type
        /// that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        /// <param name="messageData">Message data (parameters)</param>
        /// <param name="filterA">Filter A</param>
        public static void Emit(
            this IMessageDispatcher dispatcher, object messageType, object messageData,
            int filterA) {
            // Reaches listeners with no filters, plus listeners whose only filter is A and equals
            // this value.
            dispatcher.Emit(messageType, messageData, filterA, null, null, null);
        }

        /// <summary>
        /// Emits a message, calling any listeners to the given message type
        /// that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        /// <param name="messageData">Message data (parameters)</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        public static void Emit(
            this IMessageDispatcher dispatcher, object messageType, object messageData,
            int filterA, int filterB) {
            // Reaches listeners whose set filters are a subset of A and B and whose values are
            // equal.
            dispatcher.Emit(messageType, messageData, filterA, filterB, null, null);
        }

        /// <summary>
        /// Emits a message without data, calling any listeners to the given 
        /// message type that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        public static void EmitWithoutData(
            this IMessageDispatcher dispatcher, object messageType) {
            // Listeners receive null as the message data.
            dispatcher.Emit(messageType, null, null, null, null, null);
        }

        /// <summary>
        /// Emits a message without data, calling any listeners to the given 
        /// message type that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        /// <param name="filterA">Filter A</param>
        public static void EmitWithoutData(
            this IMessageDispatcher dispatcher, object messageType,
            int filterA) {
            dispatcher.Emit(messageType, null, filterA, null, null, null);
        }

        /// <summary>
        /// Emits a message without data, calling any listeners to the given 
        /// message type that match the given filter
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="messageType">Message to emit</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        public static void EmitWithoutData(
            this IMessageDispatcher dispatcher, object messageType,
            int filterA, int filterB) {
            dispatcher.Emit(messageType, null, filterA, filterB, null, null);
        }
    }
}
