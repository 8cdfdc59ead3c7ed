using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Messaging.Shared;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Simple, no frills implementation of IMessageDispatcher.
    /// </summary>
    public class SimpleMessageDispatcher : IMessageDispatcher
    {
        /// <summary>
        /// Keyed by the message type object. Each list keeps registration order, which is also call
        /// order.
        /// </summary>
        Dictionary<object, List<RegisteredListener>> mListenerMap =
            new Dictionary<object, List<RegisteredListener>>();

        /// <summary>
        /// Registers a listener for the given message type
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        public void AddListener(
            object messageType, MessageDelegate listener,
            int? filterA, int? filterB, int? filterC, int? filterD) {

            if (messageType == null) {
                throw new ArgumentNullException("messageType");
            }
            if (listener == null) {
                throw new ArgumentNullException("listener");
            }

            List<RegisteredListener> registeredListeners = null;
            if (!mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                registeredListeners = new List<RegisteredListener>();
                mListenerMap.Add(messageType, registeredListeners);
            }

            RegisteredListener listenerToFind = new RegisteredListener {
                Listener = listener,
                Filter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD)
            };

            // The loop has no break, so it always scans the whole list. The outcome is still that
            // equal registrations are never added twice.
            bool found = false;
            for (int i = 0; i < registeredListeners.Count; i++) {
                RegisteredListener l = registeredListeners[i];
                if (l.Equals(listenerToFind)) {
                    found = true;
                }
            }
            if (!found) {
                registeredListeners.Add(listenerToFind);
            }
        }

        /// <summary>
        /// Unregisters a listener from the given message type
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="listener">Listener delegate</param>
        /// <param name="filterA">Filter A</param>
        /// <param name="filterB">Filter B</param>
        /// <param name="filterC">Filter C</param>
        /// <param name="filterD">Filter D</param>
        public void RemoveListener(
            object messageType, MessageDelegate listener,
            int? filterA, int? filterB, int? filterC, int? filterD) {

            if (messageType == null) {
                throw new ArgumentNullException("messageType");
            }
            if (listener == null) {
                throw new ArgumentNullException("listener");
            }

            List<RegisteredListener> registeredListeners = null;
            if (mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                RegisteredListener listenerToFind = new RegisteredListener {
                    Listener = listener,
                    Filter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD)
                };

                // After RemoveAt shifts the remaining entries left, i-- makes the loop recheck the
                // same index, so consecutive equal entries are all removed.
                for (int i = 0; i < registeredListeners.Count; i++) {
                    RegisteredListener l = registeredListeners[i];
                    if (l.Equals(listenerToFind)) {
                        registeredListeners.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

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
        public void Emit(
            object messageType, object messageData, int? filterA, int? filterB, int? filterC, int? filterD) {

            if (messageType == null) {
                throw new ArgumentNullException("messageType");
            }

            List<RegisteredListener> registeredListeners = null;
            Filter invocationFilter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD);

            // Resolve the listeners for this message type
            if (mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                // Dispatch each listener that has a matching filter
                RegisteredListener[] listeners = registeredListeners.ToArray();
                foreach (var registeredListener in listeners) {
                    if (Shared.Filter.Matches(registeredListener.Filter, invocationFilter)) {
                        try {
                            // Call the listener, passing in the message data (parameters)
                            registeredListener.Listener(messageData);
                        } catch(Exception e) {
                            // The first listener that throws stops the remaining listeners, and
                            // the exception is rethrown to the caller.
                            Debug.LogError("A message listener threw an exception during emission, one or more listeners may not have been called");
                            Debug.LogException(e);
                            // propagate the exception
                            throw;
                        }
                    }
                }
            }
        }
    }
}
