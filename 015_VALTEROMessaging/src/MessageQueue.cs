using System;
using UnityEngine;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Message queue implementation.
    /// 
    /// The message queue allows messages to be queued asynchronously for later
    /// dispatch.
    /// </summary>
    public class MessageQueue : IMessageEmitter
    {
        /// <summary>
        /// Represents a queued message
        /// </summary>
        struct QueuedMessage
        {
            public object MessageType;
            public object MessageData;
            public int? FilterA;
            public int? FilterB;
            public int? FilterC;
            public int? FilterD;
            /// <summary>
            /// Default value written into dispatched slots so that the message type and data
            /// objects in them are no longer referenced.
            /// </summary>
            public static readonly QueuedMessage Empty = new QueuedMessage();
        }

        /// <summary>
        /// Messages in the queue
        /// </summary>
        QueuedMessage[] messages;
        /// <summary>
        /// The length of the queue
        /// </summary>
        public int QueueLength { get; private set; }
        /// <summary>
        /// Whether the queue is being dispatched or not
        /// </summary>
        bool isDispatching;

        /// <summary>
        /// Creates a new instance of the MessageQueue class
        /// </summary>
        /// <param name="initialQueueLength">The initial queue length</param>
        public MessageQueue(int initialQueueLength) {
            // Sets the starting capacity. The buffer doubles when it fills, so this number is only
            // the initial size.
            messages = new QueuedMessage[initialQueueLength];
        }

        /// <summary>
        /// Creates a new instance of the MessageQueue class with a default
        /// initial buffer
        /// </summary>
        public MessageQueue() : this(128) { }

        /// <summary>
        /// Emits a message that should be added to the message queue
        /// </summary>
        /// <param name="messageType">Message to queue</param>
        /// <param name="messageData">Message data (parameters)</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        public void Emit(
            object messageType, object messageData, int? filterA, int? filterB, int? filterC, int? filterD) {

            if (messageType == null) {
                throw new System.ArgumentNullException("messageType");
            }
            // Queuing is refused while DispatchAll runs. A listener that tries to queue during
            // dispatch throws, and the current dispatch ends.
            if (isDispatching) {
                throw new System.InvalidOperationException("Can not queue new messages while dispatching the queue");
            }

            // Resize our buffer of messages, if necessary
            EnsureSpaceInQueue();

            // Store the queued message in the next free slot
            ref QueuedMessage queuedMessage = ref (messages[QueueLength]);
            // Assigns through the ref, which overwrites the array slot in place.
            queuedMessage = new QueuedMessage {
                MessageType = messageType,
                MessageData = messageData,
                FilterA = filterA,
                FilterB = filterB,
                FilterC = filterC,
                FilterD = filterD
            };

            QueueLength++;
        }

        /// <summary>
        /// Resizes the queue if necessary
        /// </summary>
        void EnsureSpaceInQueue() {
            // Fallback that allocates a capacity of 512 when no buffer exists.
            if (messages == null) {
                messages = new QueuedMessage[512];
                QueueLength = 0;
            } else if (QueueLength + 1 >= messages.Length) {
                Array.Resize(ref messages, messages.Length * 2);
            }
        }

        /// <summary>
        /// Dispatches all queued messages to the given message emitter
        /// </summary>
        /// <param name="to">Message emitter to forward the messages to</param>
        public void DispatchAll(IMessageEmitter to) {
            int dispatched = 0;
            try {
                isDispatching = true;

                for (int i = 0; i < QueueLength; i++) {
                    // Copies the struct, so clearing the slot afterwards leaves this message
                    // intact.
                    QueuedMessage message = messages[i];
                    dispatched = i + 1;
                    to.Emit(
                        message.MessageType, message.MessageData,
                        message.FilterA, message.FilterB, message.FilterC, message.FilterD);
                    // Reset the queued message memory so the object can be
                    // garbage collected if necessary
                    messages[i] = QueuedMessage.Empty;
                }
                // Reached only after every message has been forwarded without an exception.
                QueueLength = 0;
            } finally {
                // Keep only the messages that were not yet forwarded when a forwarded emit threw.
                if (dispatched < QueueLength) {
                    Array.Copy(messages, dispatched, messages, 0, QueueLength - dispatched);
                    Array.Clear(messages, QueueLength - dispatched, dispatched);
                    QueueLength -= dispatched;
                }
                // Clears the dispatching flag even when a forwarded emit throws, so queuing works
                // again afterwards.
                isDispatching = false;
            }
        }
    }
}
