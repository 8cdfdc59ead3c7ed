/*
 * Checks UpdateQueue, which holds updateables that are enqueued during a frame and runs them at
 * the end of that frame. Recorder writes its name into a shared static log, can enqueue another
 * recorder, and can throw. The tests check run order, duplicates, destroyed entries, a failing
 * update and updates queued while the queue runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.DelayedUpdateQueue;
using Xunit;

namespace Tests.LevelEditing
{
    public class DelayedUpdateTests
    {
        /// <summary>
        /// Each DelayUpdate call adds the recorder's name to Log, enqueues Chained if one is set,
        /// and then throws if Fails is set. The enqueue comes before the throw, so a failing update
        /// still passes its chained one on.
        /// </summary>
        private sealed class Recorder : MonoBehaviour, IDelayUpdateable
        {
            /// <summary>
            /// Log is static and shared by every recorder, so each test clears it first.
            /// </summary>
            public static readonly List<string> Log = new List<string>();
            public int Priority;
            public bool Fails;
            public Recorder Chained;

            MonoBehaviour IDelayUpdateable.Behaviour => this;
            int IDelayUpdateable.RelativePriority => Priority;

            void IDelayUpdateable.DelayUpdate()
            {
                Log.Add(name);
                if (Chained != null)
                    UpdateQueue.Enqueue(Chained);
                if (Fails)
                    throw new InvalidOperationException("update failed");
            }
        }

        private static Recorder Make(string name, int priority)
        {
            var recorder = new GameObject(name).AddComponent<Recorder>();
            recorder.Priority = priority;
            return recorder;
        }

        [Fact]
        public void QueuedUpdatesRunOnceAtTheEndOfTheFrameHighestPriorityFirst()
        {
            EngineHost.Reset();
            Recorder.Log.Clear();
            var foliage = Make("foliage", -1000);
            var road = Make("road", 1000);
            var terrain = Make("terrain", 500);
            var decoration = Make("decoration", 500);
            // Road is queued twice but runs only once. Terrain and decoration share priority 500
            // and run in the order they were queued.
            foreach (var queued in new[] { foliage, road, terrain, road, decoration })
                UpdateQueue.Enqueue(queued);
            Assert.Empty(Recorder.Log);

            EngineHost.Step();
            Assert.Equal(new[] { "road", "terrain", "decoration", "foliage" }, Recorder.Log);

            // A second frame runs nothing, because the queue was emptied.
            EngineHost.Step();
            Assert.Equal(4, Recorder.Log.Count);
        }

        [Fact]
        public void DestroyedUpdateablesAreDroppedAFailureStopsNoOtherAndRequeuedOnesWait()
        {
            EngineHost.Reset();
            Recorder.Log.Clear();
            var gone = Make("gone", 10);
            var failing = Make("failing", 5);
            failing.Fails = true;
            var last = Make("last", 0);
            failing.Chained = Make("chained", 100);
            UpdateQueue.Enqueue(gone);
            UpdateQueue.Enqueue(failing);
            UpdateQueue.Enqueue(last);
            // Gone is destroyed before the frame ends, so it is dropped instead of run.
            UnityEngine.Object.DestroyImmediate(gone.gameObject);

            // Failing throws, but last still runs. Chained has priority 100, yet it was queued
            // during the run, so it waits for the next frame.
            EngineHost.Step();
            Assert.Equal(new[] { "failing", "last" }, Recorder.Log);
            EngineHost.Step();
            Assert.Equal(new[] { "failing", "last", "chained" }, Recorder.Log);
        }
    }
}
