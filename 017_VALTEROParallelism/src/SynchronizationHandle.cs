using System.Threading;

namespace VALTERO.Parallelism {
  /// <summary>
  /// A lock that is taken and given back explicitly; Acquire blocks until the handle is free.
  /// </summary>
  public class SynchronizationHandle {
    readonly object lockObject = new object();

    public void Acquire() {
      Monitor.Enter(lockObject);
    }

    public void Release() {
      Monitor.Exit(lockObject);
    }
  }
}
