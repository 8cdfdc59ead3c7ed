using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Messaging.Shared;

namespace VALTERO.Messaging
{
    /// <summary>
    /// Implementation of IMessageDispatcher that reuses pooled scratch lists
    /// when emitting messages.
    /// </summary>
    public class AllocationFreeMessageDispatcher : IMessageDispatcher
    {
        /// <summary>
        /// Keyed by the message type object, so boxed enum values of the same type and value share
        /// one list. Each list keeps registration order, which is also the order listeners are
        /// called in.
        /// </summary>
        Dictionary<object, LinkedList<RegisteredListener>> mListenerMap = new Dictionary<object, LinkedList<RegisteredListener>>();
        /// <summary>
        /// Spare scratch lists kept for reuse by Emit. A listener that emits again takes a
        /// different list, so the pool grows to the deepest nesting reached and then stops
        /// allocating.
        /// </summary>
        Queue<List<RegisteredListener>> pooledListenerLists = new Queue<List<RegisteredListener>>();

        /// <summary>
        /// Generates a hash code for the given object
        /// </summary>
        /// <param name="o">Object to hash</param>
        /// <returns>Hash code</returns>
        public static int ObjectHashCode(object o) {
            // Null hashes to 0 instead of throwing.
            return o == null ? 0 : o.GetHashCode();
        }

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

            LinkedList<RegisteredListener> registeredListeners = null;
            if (!mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                registeredListeners = new LinkedList<RegisteredListener>();
                mListenerMap.Add(messageType, registeredListeners);
            }

            // A registration is identified by the delegate together with its filter values and
            // mask, so one delegate can be registered several times under different filters.
            RegisteredListener listenerToFind = new RegisteredListener {
                Listener = listener,
                Filter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD)
            };

            // A registration equal to an existing one is ignored. Each entry is therefore called
            // at most once per emit, and one RemoveListener call undoes it.
            bool found = false;
            for (LinkedListNode<RegisteredListener> n = registeredListeners.First; n != null; n = n.Next) {
                RegisteredListener l = n.Value;
                if (l.Equals(listenerToFind)) {
                    found = true;
                    break;
                }
            }
            if (!found) {
                registeredListeners.AddLast(listenerToFind);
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

            LinkedList<RegisteredListener> registeredListeners = null;
            if (mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                RegisteredListener listenerToFind = new RegisteredListener {
                    Listener = listener,
                    Filter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD)
                };

                // Every equal entry is removed. The loop moves to Next before calling Remove,
                // because removing a node detaches it from the list.
                for (LinkedListNode<RegisteredListener> n = registeredListeners.First; n != null; ) {
                    RegisteredListener l = n.Value;
                    if (l.Equals(listenerToFind)) {
                        LinkedListNode<RegisteredListener> toRemove = n;
                        n = n.Next;
                        registeredListeners.Remove(toRemove);
                    } else {
                        n = n.Next;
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

            LinkedList<RegisteredListener> registeredListeners = null;
            // Filters passed as null become 0 and their mask bit stays clear, so a missing filter
            // is treated differently from an explicit 0 when matching.
            Filter invocationFilter = Shared.Filter.MakeFilter(filterA, filterB, filterC, filterD);

            // Resolve the listeners for this message type
            if (mListenerMap.TryGetValue(messageType, out registeredListeners)) {
                // Dispatch each listener that has a matching filter
                List<RegisteredListener> listenersInScratchPad = pooledListenerLists.Count > 0 ? pooledListenerLists.Dequeue() : new List<RegisteredListener>();
                // The finally block returns the scratch list to the pool even when a listener
                // throws.
                try {
                    // Copy listeners over for processing.
                    // Use a scratch pad to avoid allocations.
                    for (LinkedListNode<RegisteredListener> n = registeredListeners.First; n != null; n = n.Next) {
                        // Listeners are copied before any of them runs. A listener can then add or
                        // remove registrations without disturbing this pass. Entries removed
                        // during the pass are still called in it, and entries added during it are
                        // not.
                        listenersInScratchPad.Add(n.Value);
                    }
                    for (int i = 0; i < listenersInScratchPad.Count; i++) {
                        RegisteredListener registeredListener = listenersInScratchPad[i];
                        if (Shared.Filter.Matches(registeredListener.Filter, invocationFilter)) {
                            try {
                                // Call the listener, passing in the message data (parameters)
                                registeredListener.Listener(messageData);
                            } catch (Exception e) {
                                // The first listener that throws ends the emit, so later listeners
                                // are skipped. The bare throw keeps the original stack trace.
                                Debug.LogError("A message listener threw an exception during emission, one or more listeners may not have been called");
                                Debug.LogException(e);
                                // propagate the exception
                                throw;
                            }
                        }
                    }
                } finally {
                    // The list is cleared before it goes back to the pool, so it holds no
                    // references and the next Emit starts with it empty.
                    listenersInScratchPad.Clear();
                    pooledListenerLists.Enqueue(listenersInScratchPad);
                }
            }
        }
    }
}
