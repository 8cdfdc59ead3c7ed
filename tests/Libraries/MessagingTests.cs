/*
 * Runs the same listener scenarios against both IMessageDispatcher implementations, then covers
 * name lookup in enums marked [Messages] and the MessageQueue. The queue stores emitted messages
 * with their data and filter values, and hands them to a dispatcher in one DispatchAll call. A
 * listener receives a message only when every filter value it registered equals the emitted value
 * in the same position. Emitted values that the listener did not filter on are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Messaging;
using Xunit;

namespace Tests.Libraries
{
    // 015 messaging: both dispatchers and the message queue, with their filters.
    public class MessagingTests
    {
        enum Msg { Scored, Fouled }
        [Messages] enum Signal { Start = 10, Stop = 20 }

        /// <summary>
        /// Each theory runs once per implementation, and this string picks which one.
        /// </summary>
        static IMessageDispatcher Make(string kind)
        {
            return kind == "simple" ? (IMessageDispatcher)new SimpleMessageDispatcher() : new AllocationFreeMessageDispatcher();
        }

        [Theory]
        [InlineData("simple")]
        [InlineData("allocationFree")]
        public void EmitReachesTheListenersWhoseFiltersAllMatch(string kind)
        {
            IMessageDispatcher dispatcher = Make(kind);
            var calls = new List<string>();
            MessageDelegate any = d => calls.Add("any:" + d);
            MessageDelegate a3 = d => calls.Add("a3:" + d);
            MessageDelegate a3b7 = d => calls.Add("a3b7:" + d);
            dispatcher.AddListener(Msg.Scored, any);
            // The same delegate added twice with no filter leaves a single registration, since
            // each emit below calls it once.
            dispatcher.AddListener(Msg.Scored, any);
            dispatcher.AddListener(Msg.Scored, a3, 3);
            dispatcher.AddListener(Msg.Scored, a3b7, 3, 7);
            // A filter on 0 is not the absence of one: both registrations stay.
            MessageDelegate p0 = d => calls.Add("p0:" + d);
            dispatcher.AddListener(Msg.Fouled, p0, 0);
            dispatcher.AddListener(Msg.Fouled, p0);

            // Every emit reaches any, a3 fires only where the first value is 3, and a3b7 only for
            // 3 then 7. B7 sets just the second value, so both filtered listeners miss it. The
            // Fouled emit with 3 reaches the unfiltered p0 once and skips the copy filtered on 0.
            dispatcher.Emit(Msg.Scored, "none", null, null, null, null);
            dispatcher.Emit(Msg.Scored, "A3", 3);
            dispatcher.Emit(Msg.Scored, "A3B7", 3, 7);
            dispatcher.Emit(Msg.Scored, "A4", 4);
            dispatcher.Emit(Msg.Scored, "B7", null, 7, null, null);
            dispatcher.Emit(Msg.Fouled, "other", 3);
            Assert.Equal(new[] { "any:none", "any:A3", "a3:A3", "any:A3B7", "a3:A3B7", "a3b7:A3B7", "any:A4", "any:B7", "p0:other" }, calls);

            calls.Clear();
            // Removal matches the filter too: removing a3 without a filter leaves its registration
            // on 3, which still fires below.
            dispatcher.RemoveListener(Msg.Scored, a3);
            // Without data the delegates receive null, which the string concatenation turns into
            // an empty suffix.
            dispatcher.EmitWithoutData(Msg.Scored, 3);
            Assert.Equal(new[] { "any:", "a3:" }, calls);
            calls.Clear();
            dispatcher.RemoveListener(Msg.Scored, a3, 3);
            // One removal of any is enough, because only one registration of it exists.
            dispatcher.RemoveListener(Msg.Scored, any);
            dispatcher.EmitWithoutData(Msg.Scored, 3, 7);
            Assert.Equal(new[] { "a3b7:" }, calls);
        }

        [Theory]
        [InlineData("simple")]
        [InlineData("allocationFree")]
        public void AThrowingListenerStopsTheEmitAndIsLoggedAndRethrown(string kind)
        {
            EngineHost.Reset();
            IMessageDispatcher dispatcher = Make(kind);
            var calls = new List<string>();
            var errors = new List<LogType>();
            // Only the log type is kept: the failed emit should log an error and then the
            // exception itself before rethrowing it.
            Application.LogCallback onLog = (message, stack, type) => errors.Add(type);
            dispatcher.AddListener(Msg.Fouled, d => calls.Add("first"));
            dispatcher.AddListener(Msg.Fouled, d => { throw new InvalidOperationException("bad listener"); });
            dispatcher.AddListener(Msg.Fouled, d => calls.Add("third"));
            Application.logMessageReceived += onLog;
            try
            {
                // The throwing listener is second, so first runs and third never does.
                Assert.Throws<InvalidOperationException>(() => dispatcher.EmitWithoutData(Msg.Fouled));
            }
            finally
            {
                // Unhooked before the second emit, so that emit's logs are not counted.
                Application.logMessageReceived -= onLog;
            }
            Assert.Equal(new[] { "first" }, calls);
            Assert.Equal(new[] { LogType.Error, LogType.Exception }, errors);
            // The dispatcher is still usable after the failed emit.
            Assert.Throws<InvalidOperationException>(() => dispatcher.EmitWithoutData(Msg.Fouled));
            // Each emit starts again at the first listener.
            Assert.Equal(new[] { "first", "first" }, calls);
        }

        [Fact]
        public void AMessageTypeGivesTheNamedValueOfItsEnum()
        {
            Fresh.Start();
            EngineHost.Step(); // the start's initializers find the [Messages] enums
            // MessageObject looks the name up among the enum's named values; a name the enum lacks
            // gives null.
            Assert.Equal(Signal.Stop, new MessageType { EnumTypeName = typeof(Signal).FullName, MessageName = "Stop" }.MessageObject);
            Assert.Null(new MessageType { EnumTypeName = typeof(Signal).FullName, MessageName = "Pause" }.MessageObject);
        }

        [Fact]
        public void MessageQueueHoldsMessagesUntilDispatchedAndRefusesNewOnesMeanwhile()
        {
            // The 2 passed here does not cap the queue, since four messages are held below.
            var queue = new MessageQueue(2);
            var dispatcher = new SimpleMessageDispatcher();
            var calls = new List<string>();
            bool refused = false;
            dispatcher.AddListener(Msg.Scored, d => calls.Add("p1:" + d), 1);
            dispatcher.AddListener(Msg.Fouled, d =>
            {
                calls.Add("foul:" + d);
                // Emitting into the queue while it is dispatching throws
                // InvalidOperationException, which this listener records.
                try { queue.Emit(Msg.Scored, "late", 1, null, null, null); }
                catch (InvalidOperationException) { refused = true; }
            });

            queue.Emit(Msg.Scored, "x", 1, null, null, null);
            queue.Emit(Msg.Scored, "y", 2, null, null, null);
            queue.Emit(Msg.Fouled, "z", null, null, null, null);
            // w carries a second value, 5, that p1 never filtered on, so it still matches.
            queue.Emit(Msg.Scored, "w", 1, 5, null, null);
            Assert.Empty(calls);
            Assert.Equal(4, queue.QueueLength);

            queue.DispatchAll(dispatcher);
            // y carries 2 and misses p1's filter. The late message was refused, so the queue is
            // empty when the call returns.
            Assert.Equal(new[] { "p1:x", "foul:z", "p1:w" }, calls);
            Assert.True(refused);
            Assert.Equal(0, queue.QueueLength);

            calls.Clear();
            // The queue accepts messages again once DispatchAll has returned.
            queue.Emit(Msg.Scored, "again", 1, null, null, null);
            queue.DispatchAll(dispatcher);
            Assert.Equal(new[] { "p1:again" }, calls);

            // A listener that throws ends the dispatch; the next one hands on only the messages
            // not forwarded yet.
            calls.Clear();
            dispatcher.AddListener(Msg.Fouled, d => { throw new InvalidOperationException(); });
            queue.Emit(Msg.Scored, "before", 1, null, null, null);
            queue.Emit(Msg.Fouled, "fails", null, null, null, null);
            queue.Emit(Msg.Scored, "after", 1, null, null, null);
            Assert.Throws<InvalidOperationException>(() => queue.DispatchAll(dispatcher));
            // Only "after" is delivered here. "before" and "fails" were already forwarded by the
            // failed call and are not repeated.
            queue.DispatchAll(dispatcher);
            Assert.Equal(new[] { "p1:before", "foul:fails", "p1:after" }, calls);
        }
    }
}
