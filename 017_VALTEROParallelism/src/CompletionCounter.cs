/*
 * Counts completions atomically toward a Target the caller sets; Wait busy-spins and returns only
 * when the count equals Target exactly.
 */
using System.Threading;

namespace VALTERO.Parallelism {

  public class CompletionCounter {
    volatile int count;
    public int Target;

    public CompletionCounter() {
      Target = 0;
      count = 0;
    }

    public void Done() {
      Interlocked.Increment(ref count);
    }

    public bool IsFinished() {
      return count == Target;
    }

    public void Wait() {
      while (count != Target) {
        // idle
      }
    }
  }
}
