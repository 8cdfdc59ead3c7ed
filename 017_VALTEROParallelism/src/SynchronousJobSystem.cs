/*
 * Runs each added job at once on the calling thread with worker id 0 and discards its exceptions;
 * with no queue, Start and Stop do nothing, and CancelJob and ScheduleTask always return false.
 */
namespace VALTERO.Parallelism {
  public class SynchronousJobSystem : IJobSystem {
    public SynchronousJobSystem(string name) {
    }

    public SynchronousJobSystem(): this("unnamed") {

    }

    public void Start() {
      // noop
    }

    public void Stop() {
      // noop
    }

    public void AddJob(IJob j) {
      try {
        j.Work(0);
      } catch {
      }
    }
    public void AddJobs(IJob[] jobs) {
      foreach(var j in jobs) {
        AddJob(j);
      }
    }

    public bool CancelJob(IJob job) {
      return false;
    }

    public bool ScheduleTask() {
      return false;
    }
  }
}
