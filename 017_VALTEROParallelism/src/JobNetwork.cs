/*
 * Tracks a group of jobs submitted to an IJobSystem so a caller can wait for all of them or cancel
 * them. Each job is wrapped in a pooled JobWrap. AddJob counts the wrapper in unfinishedJobs and
 * unfinishedJobCount; once Work runs, whether it succeeds or throws, OnJobFinished removes the
 * wrapper and returns it to the pool. WaitAllFinished lets the waiting thread help: it takes back
 * an unstarted job and runs it itself, or asks the system to run one task.
 */
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace VALTERO.Parallelism {
  public class JobNetwork {
    class JobWrap : IJob {
      volatile IJob wrap;
      JobNetwork jobs;
      public JobWrap(JobNetwork jobs) {
        this.jobs = jobs;
      }

      public void Rebind(IJob job) {
        wrap = job;
      }

      public bool IsWorkDone {
        get {
          IJob w = wrap;
          // A null wrap counts as done, which is the state of a wrapper sitting in the pool.
          return w == null || w.IsWorkDone;
        }
      }
      public void Work(int workerThreadId) {
        bool successful = false;
        try {
          // Called with -1 when WaitAllFinished runs the job on the waiting thread.
          wrap.Work(workerThreadId);
          successful = true;
        } finally {
          jobs.OnJobFinished(this, successful);
        }
      }

      public override string ToString() {
        return wrap.ToString();
      }
    }
    IJobSystem jobSystem;

    volatile int unfinishedJobCount;

    readonly HashSet<JobWrap> unfinishedJobs = new HashSet<JobWrap>();
    readonly Queue<JobWrap> jobWrapPool = new Queue<JobWrap>(1024);

    public JobNetwork(IJobSystem jobSystem) {
      this.jobSystem = jobSystem;
    }

    JobWrap AllocWrap() {
      lock (jobWrapPool) {
        if (jobWrapPool.Count > 0) {
          return jobWrapPool.Dequeue();
        }
        return new JobWrap(this);
      }
    }

    void FreeWrap(JobWrap wrap) {
      wrap.Rebind(null);
      lock (jobWrapPool) {
        jobWrapPool.Enqueue(wrap);
      }
    }

    /// <summary>
    /// Waits first, so no wrapper is still queued in the old system when the field switches.
    /// </summary>
    public void Rebind(IJobSystem jobSystem) {
      WaitAllFinished();
      this.jobSystem = jobSystem;
    }

    void OnJobFinished(JobWrap job, bool successful) {
      lock (unfinishedJobs) {
        // Only a wrapper still in the set decrements the count, which keeps unfinishedJobCount
        // equal to the set's size.
        if (unfinishedJobs.Remove(job)) {
          Interlocked.Decrement(ref unfinishedJobCount);
        }
        FreeWrap(job);
      }
    }

    public void AddJob(IJob job) {
      JobWrap wrap = AllocWrap();
      wrap.Rebind(job);

      lock (unfinishedJobs) {
        unfinishedJobs.Add(wrap);
        Interlocked.Increment(ref unfinishedJobCount);
      }

      jobSystem.AddJob(wrap);
    }

    public bool AllFinished {
      get { return unfinishedJobCount == 0; }
    }

    public void WaitAllFinished() {
      try {
        while (!AllFinished) {
          IJob someJob = null;
          lock (unfinishedJobs) {
            if (unfinishedJobs.Count > 0) {
              someJob = unfinishedJobs.FirstOrDefault();
            }
          }
          if (someJob != null) {
            // A successful cancel means the system will not run the job, so this thread runs it
            // with id -1; its OnJobFinished removes it, and any exception is swallowed.
            if (jobSystem.CancelJob(someJob)) {
              try {
                someJob.Work(-1);
              } catch {
              }
              continue;
            }
          }
          // With nothing to take back, this thread helps run one system task, and yields its time
          // slice if there was none.
          if (!jobSystem.ScheduleTask()) {
            Thread.Sleep(0);
          }
        }
      } finally {
      }
    }

    public void CancelAll() {
      lock (unfinishedJobs) {
        bool is_removed = false;
        do {
          is_removed = false;
          // Enumeration restarts after each removal because a HashSet cannot change while it is
          // enumerated; the loop ends after a full pass that cancels nothing.
          foreach(var job in unfinishedJobs) {
            if (jobSystem.CancelJob(job)) {
              unfinishedJobs.Remove(job);
              Interlocked.Decrement(ref unfinishedJobCount);
              is_removed = true;
              break;
            }
          }
        } while (is_removed == true);
      }
    }
  }
}
