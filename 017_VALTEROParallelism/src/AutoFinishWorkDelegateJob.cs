/*
 * Runs a parameterless delegate as a Job's work and sets the done flag afterwards, even when the
 * delegate throws.
 */
namespace VALTERO.Parallelism {
  public class AutoFinishWorkDelegateJob : Job {
    public delegate void JobMethodHandler();

    JobMethodHandler jobMethod;

    public AutoFinishWorkDelegateJob(string name, JobMethodHandler jobMethod)
      : base(name) {
      this.jobMethod = jobMethod;
    }

    protected override void PerformWork() {
      try {
        jobMethod();
      } finally {
        isWorkDone = true;
      }
    }
  }
}
