namespace VALTERO.Messaging
{
    /// <summary>
    /// Interface for a message dispatcher.
    /// </summary>
    public interface IMessageDispatcher : IMessageEmitter
    {
        /// <summary>
        /// Registers a listener for the given message type
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        void AddListener(
            object messageType, MessageDelegate listener,
            int? filterA, int? filterB, int? filterC, int? filterD);

        /// <summary>
        /// Unregisters a listener from the given message type
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        void RemoveListener(
            object messageType, MessageDelegate listener,
            int? filterA, int? filterB, int? filterC, int? filterD);
    }
}
