namespace VALTERO.Messaging
{
    /// <summary>
    /// Delegate for message receipt
    /// </summary>
    /// <param name="messageData">Message data that was passed along with the message</param>
    public delegate void MessageDelegate(object messageData);

    /// <summary>
    /// Base interface for something that emits a message. All messages take 4 filters.
    /// </summary>
    public interface IMessageEmitter
    {
        /// <summary>
        /// Emits a message, calling any listeners to the given message type 
        /// that match the given filter
        /// </summary>
        /// <param name="messageType">Message to emit</param>
        /// <param name="messageData">Message data (parameters)</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        void Emit(
            object messageType, object messageData, int? filterA, int? filterB, int? filterC, int? filterD);
    }
}
