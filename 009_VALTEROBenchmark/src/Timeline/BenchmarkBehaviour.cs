/*
 * Per-clip Timeline behaviour holding the benchmark name that BenchmarkMixerBehaviour passes to
 * the recorder.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace VALTERO.Benchmark.Timeline
{ 
  [Serializable]
  public class BenchmarkBehaviour : PlayableBehaviour
  {
    public string BenchmarkName;

    public override void OnGraphStart(Playable playable) {
    }
  }
}
