/*
 * Runs a parameterless delegate as a Job's work; nothing here sets the done flag, so IsWorkDone
 * stays false.
 */
namespace VALTERO.Parallelism {
  public class DelegateJob : Job {
    public delegate void JobMethodHandler();

    JobMethodHandler jobMethod;

    public DelegateJob(string name, JobMethodHandler jobMethod)
      : base(name) {
      this.jobMethod = jobMethod;
    }

    protected override void PerformWork() {
      jobMethod();
    }
  }
}
