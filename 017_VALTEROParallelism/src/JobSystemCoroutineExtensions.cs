using UnityEngine;

namespace VALTERO.Parallelism {
  public static class JobSystemCoroutineExtensions {
    /// <summary>
    /// Keeps a coroutine suspended until the job reports IsWorkDone.
    /// </summary>
    class JobWaitYieldInstruction : CustomYieldInstruction {
      public IJob JobToWaitOn;
      public override bool keepWaiting {
        get { return !JobToWaitOn.IsWorkDone; }
      }
    }

    /// <summary>
    /// Allows to wait in a coroutine for a job to be finished
    /// </summary>
    public static CustomYieldInstruction AddAndWaitForJob(this IJobSystem jobSystem, IJob job) {
      // The job must set IsWorkDone on completion, or the coroutine waits forever.
      jobSystem.AddJob(job);
      return new JobWaitYieldInstruction() { JobToWaitOn = job };
    }
  }
}
