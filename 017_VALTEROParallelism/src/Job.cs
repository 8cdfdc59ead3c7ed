/*
 * Base class for named jobs: subclasses supply PerformWork, and Work times each run through the
 * global JobProfiler while it is enabled. The done flag is read and set under a
 * SynchronizationHandle, and a null name becomes "Unnamed".
 */
namespace VALTERO.Parallelism {
  public abstract class Job : IJob {
    protected bool isWorkDone;
    SynchronizationHandle isWorkDoneSync = new SynchronizationHandle();

    public string Name { get; private set; }

    public Job(string name) {
      isWorkDone = false;
      Name = name ?? "Unnamed";
    }

    public bool IsWorkDone {
      get {
        isWorkDoneSync.Acquire();
        try {
          return isWorkDone;
        } finally {
          isWorkDoneSync.Release();
        }
      }
    }

    protected void SetWorkDone() {
      isWorkDoneSync.Acquire();
      try {
        isWorkDone = true;
      } finally {
        isWorkDoneSync.Release();
      }
    }

    /// <summary>
    /// threadIndex only labels the profiler sample; PerformWork does not receive it.
    /// </summary>
    public void Work(int threadIndex) {
      JobProfiler profiler = JobProfiler.Profiler;
      if (profiler.Enabled) {
        long startTick = JobProfiler.TicksNow;
        PerformWork();

        profiler.ProfileJob(Name, threadIndex, startTick, JobProfiler.TicksNow);
      } else {
        PerformWork();
      }
    }

    protected abstract void PerformWork();

    public override string ToString() {
      return Name;
    }
  }
}
