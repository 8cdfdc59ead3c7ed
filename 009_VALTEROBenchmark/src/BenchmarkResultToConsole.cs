/*
 * Subscribes to the sibling BenchmarkRecorder's ResultAvailable event on Awake and unsubscribes on
 * destroy, logging each finished benchmark's name and statistics.
 */
using UnityEngine;
using VALTERO.Benchmark;

namespace VALTERO.Benchmark
{
  /// <summary>
  /// Makes Unity add a BenchmarkRecorder when this component is added.
  /// </summary>
  [RequireComponent(typeof(BenchmarkRecorder))]
  public class BenchmarkResultToConsole : MonoBehaviour
  {
    void Awake() {
      var br = GetComponent<BenchmarkRecorder>();
      if(br != null) {
        br.ResultAvailable.AddListener(OnBenchmarkResult);
      }
    }

    private void OnDestroy() {
      var br = GetComponent<BenchmarkRecorder>();
      if (br != null) {
        br.ResultAvailable.RemoveListener(OnBenchmarkResult);
      }
    }

    void OnBenchmarkResult(string benchmarkName, BenchmarkRecorder.RunningBenchmark result) {
      Debug.LogFormat("Benchmark {0} result: {1}", benchmarkName, result);
    }
  }
}
