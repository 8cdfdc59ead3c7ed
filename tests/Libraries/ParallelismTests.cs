/*
 * Covers the threaded JobSystem and the inline SynchronousJobSystem. It also covers JobNetwork,
 * which tracks the jobs added through it and can wait for all of them, and a coroutine that yields
 * on a job of the global job system. Tests that start their own JobSystem stop it in a finally
 * block so that worker threads end with the test. Jobs that block wait on a gate with a 10 second
 * limit, and the finally block opens that gate too.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using VALTERO.Parallelism;
using Xunit;

namespace Tests.Libraries
{
    // 017 parallelism: the job systems, the job network and waiting for a job in a coroutine.
    public class ParallelismTests
    {
        /// <summary>
        /// Polls every millisecond and fails the test after 10 seconds. It serves jobs that finish
        /// on another thread when there is no wait call to block on.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void JobNetworkOnWorkerThreadsRunsEveryJobBeforeWaitAllFinishedReturns()
        {
            var system = new JobSystem("Test");
            system.Start(3);
            try
            {
                var network = new JobNetwork(system);
                int done = 0;
                for (int i = 0; i < 50; i++)
                    network.AddJob(new AutoFinishWorkDelegateJob("add", () => { Thread.Sleep(1); Interlocked.Increment(ref done); }));
                network.WaitAllFinished();
                Assert.True(network.AllFinished);
                Assert.Equal(50, done);
            }
            finally
            {
                system.Stop();
            }
        }

        [Fact]
        public void AJobSystemStartedAgainAfterStopRunsJobsOnItsWorkers()
        {
            var system = new JobSystem("Test");
            system.Start(2);
            // Start after Stop must bring workers back. AddJob does not block, so completion is
            // polled.
            system.Stop();
            system.Start(2);
            try
            {
                var job = new AutoFinishWorkDelegateJob("after restart", () => { });
                system.AddJob(job);
                WaitUntil(() => job.IsWorkDone);
            }
            finally
            {
                system.Stop();
            }
        }

        [Fact]
        public void SynchronousJobSystemRunsEachJobInlineAndSwallowsItsFaults()
        {
            var network = new JobNetwork(new SynchronousJobSystem());
            int caller = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
            var job = new AutoFinishWorkDelegateJob("inline", () => ranOn = Thread.CurrentThread.ManagedThreadId);
            // The synchronous system runs the job inside AddJob on the calling thread, so ranOn is
            // set before the call returns.
            network.AddJob(job);
            Assert.Equal(caller, ranOn);
            Assert.True(job.IsWorkDone);
            var failing = new DelegateJob("fails", () => { throw new InvalidOperationException(); });
            // No exception from this job reaches the caller. Its work never counts as done, yet
            // the network still reports everything finished.
            network.AddJob(failing);
            Assert.False(failing.IsWorkDone);
            Assert.True(network.AllFinished);
        }

        [Fact]
        public void QueuedJobsCanBeCancelledAndWaitAllFinishedRunsThemOnTheWaitingThread()
        {
            var system = new JobSystem("Test");
            system.Start(1);
            var gate = new ManualResetEventSlim(false);
            try
            {
                var blocker = new AutoFinishWorkDelegateJob("blocker", () => gate.Wait(10000));
                bool cancelledRan = false;
                var cancelled = new AutoFinishWorkDelegateJob("cancelled", () => cancelledRan = true);
                system.AddJob(blocker);
                system.AddJob(cancelled);
                // With one worker, blocker holds it on the gate, so cancelled is still queued and
                // can be taken out. A second cancel finds nothing and returns false.
                Assert.True(system.CancelJob(cancelled));
                Assert.False(system.CancelJob(cancelled));

                var network = new JobNetwork(system);
                int caller = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
                network.AddJob(new AutoFinishWorkDelegateJob("helped", () => ranOn = Thread.CurrentThread.ManagedThreadId));
                // The only worker is stuck, so WaitAllFinished runs the network's job itself on
                // this thread.
                network.WaitAllFinished();
                Assert.Equal(caller, ranOn);
                Assert.False(blocker.IsWorkDone);

                gate.Set();
                var last = new AutoFinishWorkDelegateJob("last", () => { });
                // last is queued behind blocker on the single worker. Once last is done, blocker
                // must be done too, and the cancelled job never ran.
                system.AddJob(last);
                WaitUntil(() => last.IsWorkDone);
                Assert.True(blocker.IsWorkDone);
                Assert.False(cancelledRan);
            }
            finally
            {
                // Opens the gate again in case an assertion failed first, so the worker is not
                // held for up to 10 seconds and Stop can finish.
                gate.Set();
                system.Stop();
            }
        }

        class JobWaiter : MonoBehaviour
        {
            public IJob Job;
            public bool Resumed;

            /// <summary>
            /// Unity runs an IEnumerator Start as a coroutine, and Resumed becomes true only after
            /// the yielded wait ends.
            /// </summary>
            IEnumerator Start()
            {
                yield return GlobalJobSystem.Instance.AddAndWaitForJob(Job);
                Resumed = true;
            }
        }

        [Fact]
        public void ACoroutineWaitsOnTheGlobalJobSystemUntilItsJobIsDone()
        {
            EngineHost.Reset();
            EngineHost.Step();
            // After a reset and one step the global instance is the threaded JobSystem, so the
            // gated job blocks a worker and not the engine loop.
            Assert.IsType<JobSystem>(GlobalJobSystem.Instance);
            var gate = new ManualResetEventSlim(false);
            var job = new AutoFinishWorkDelegateJob("gated", () => gate.Wait(10000));
            try
            {
                var waiter = new GameObject("waiter").AddComponent<JobWaiter>();
                waiter.Job = job;
                for (int i = 0; i < 5; i++)
                    EngineHost.Step();
                // Five frames pass with the gate shut while the coroutine stays suspended.
                Assert.False(waiter.Resumed);
                gate.Set();
                WaitUntil(() => job.IsWorkDone);
                // The coroutine resumes on a frame after the job is done, so one more step is
                // needed before Resumed is set.
                EngineHost.Step();
                Assert.True(waiter.Resumed);
            }
            finally
            {
                gate.Set();
            }
        }
    }
}
