/*
 * Collects frame timings for named benchmarks that BenchmarkMixerBehaviour switches on and off
 * each frame through TriggerBenchmark, and reports each run when it stops. Update appends the
 * unscaled frame delta to every running entry. Switching an entry off hands it to the
 * ResultAvailable event, or logs it if the event is null. RunningBenchmark turns the stored
 * samples into summary statistics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace VALTERO.Benchmark
{
  public class BenchmarkRecorder : MonoBehaviour
  {
    /// <summary>
    /// Keyed by benchmark name; entries are never removed, so a name keeps its samples until it is
    /// switched on again.
    /// </summary>
    private Dictionary<string, RunningBenchmark> runningBenchmarks = new Dictionary<string, RunningBenchmark>();

    public BenchmarkResultAvailable ResultAvailable = new BenchmarkResultAvailable();

    /// <summary>
    /// The first call for a name only creates its entry with the given state, without clearing or
    /// reporting. Later calls report on a running-to-stopped change and clear old samples on a
    /// stopped-to-running change; repeated true or false calls change nothing.
    /// </summary>
    public void TriggerBenchmark(bool b, string inputBenchmarkName) {
      RunningBenchmark runningBenchmark;
      if (runningBenchmarks.TryGetValue(inputBenchmarkName, out runningBenchmark)) {
        if (runningBenchmark.IsRunning
          && !b) {
          if (ResultAvailable != null) {
            ResultAvailable.Invoke(inputBenchmarkName, runningBenchmark);
          } else {
            UnityEngine.Debug.LogFormat("{0}: {1}", inputBenchmarkName, runningBenchmark);
          }
        } else if (!runningBenchmark.IsRunning
          && b) {
          runningBenchmark.Clear();
        }

        runningBenchmark.IsRunning = b;

      } else {
        runningBenchmarks.Add(inputBenchmarkName, new RunningBenchmark { IsRunning = b });
      }
    }

    private void Update() {
      foreach (var kvp in runningBenchmarks) {
        RunningBenchmark runningBenchmark = kvp.Value;
        if (runningBenchmark.IsRunning) {
          // Unscaled delta keeps Time.timeScale from changing the samples.
          runningBenchmark.FrameTimes.Add(Time.unscaledDeltaTime);
        }
      }
    }

    public class RunningBenchmark
    {
      public bool IsRunning;
      public List<double> FrameTimes = new List<double>();

      public void Clear() { FrameTimes.Clear(); }

      public double MaximumFrameTime {
        get {
          // Reads index 0 first, so at least one recorded frame is required.
          double maxFt = FrameTimes[0];
          for (int i = 1; i < FrameTimes.Count; i++) {
            if (FrameTimes[i] > maxFt) {
              maxFt = FrameTimes[i];
            }
          }
          return maxFt;
        }
      }

      public double MinimumFrameTime {
        get {
          double minFt = FrameTimes[0];
          for (int i = 1; i < FrameTimes.Count; i++) {
            if (FrameTimes[i] < minFt) {
              minFt = FrameTimes[i];
            }
          }
          return minFt;
        }
      }

      public double AverageFrameTime {
        get {
          if (FrameTimes.Count == 0) {
            return 0;
          }
          double avgFt = 0;
          // Each sample is scaled by 1/n before summing: for 0.01, 0.02 and 0.03 s, cf is 1/3 and
          // the result is 0.02 s.
          double cf = 1.0 / FrameTimes.Count;
          for (int i = 0; i < FrameTimes.Count; i++) {
            avgFt += FrameTimes[i] * cf;
          }
          return avgFt;
        }
      }

      public int Frames { get { return FrameTimes.Count; } }

      public double FramesPercentageBelow(double value) {
        int sum = 0;
        for (int i = 0; i < FrameTimes.Count; i++) {
          if (FrameTimes[i] < value) {
            ++sum;
          }
        }
        // Returns a fraction from 0 to 1, not a percentage; with no frames this is 0/0, which
        // gives NaN.
        return (double)sum / FrameTimes.Count;
      }

      public double FramesPercentageAbove(double value) {
        int sum = 0;
        for (int i = 0; i < FrameTimes.Count; i++) {
          if (FrameTimes[i] > value) {
            ++sum;
          }
        }
        return (double)sum / FrameTimes.Count;
      }

      public override string ToString() {
        // Seconds become milliseconds. The 1/59 s (about 16.95 ms) and 1/29 s (about 34.48 ms)
        // thresholds split frames faster than about 59 fps and slower than about 29 fps, and the P
        // format scales the fractions by 100.
        return string.Format("MinDtT={0:F2}ms MaxDt={1:F2}ms AvgDt={2:F2}ms >60F={3:P} <60F={4:P} <30F={5:P}"
          , MinimumFrameTime * 1000
          , MaximumFrameTime * 1000
          , AverageFrameTime * 1000
          , FramesPercentageBelow(1 / 59.0)
          , FramesPercentageAbove(1 / 59.0)
          , FramesPercentageAbove(1 / 29.0)
        );
      }
    }

    public class BenchmarkResultAvailable: UnityEvent<string, RunningBenchmark> { }
  }
}
