/*
 * Each frame in play mode, starts or stops the benchmark named by each clip on the track in the
 * bound BenchmarkRecorder, depending on whether that clip's weight is above zero.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Events;

namespace VALTERO.Benchmark.Timeline
{
  public class BenchmarkMixerBehaviour : PlayableBehaviour
  {
    // called each frame while the state is set to Play
    public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
      var br = playerData as BenchmarkRecorder;
      // Unity's object truth test also stops here when the recorder is unbound or destroyed.
      if (!br) {
        return;
      }

      // Scrubbing in edit mode records nothing.
      if (!Application.isPlaying)
        return;

      int inputCount = playable.GetInputCount();

      for (int i = 0; i < inputCount; i++) {
        float inputWeight = playable.GetInputWeight(i);
        // The cast relies on every input being a BenchmarkClip playable, which BenchmarkTrack's
        // clip type enforces.
        ScriptPlayable<BenchmarkBehaviour> inputPlayable = (ScriptPlayable<BenchmarkBehaviour>)playable.GetInput(i);
        BenchmarkBehaviour input = inputPlayable.GetBehaviour();
        br.TriggerBenchmark(inputWeight > 0, input.BenchmarkName);
      }
    }
  }
}
