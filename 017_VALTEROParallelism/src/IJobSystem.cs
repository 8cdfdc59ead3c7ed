/*
 * A job runs on a given worker index and reports completion; a job system queues, cancels and
 * schedules jobs.
 */
namespace VALTERO.Parallelism {
  public interface IJob {
    bool IsWorkDone { get; }
    void Work(int workerThreadId);
  }

  public interface IJobSystem {
    void Start();
    void Stop();
    void AddJob(IJob j);
    void AddJobs(IJob[] jobs);
    bool CancelJob(IJob j);
    bool ScheduleTask();
  }
}
