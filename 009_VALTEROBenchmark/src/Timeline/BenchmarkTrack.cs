/*
 * Timeline track that binds to a BenchmarkRecorder, accepts only BenchmarkClip clips and mixes
 * them through a BenchmarkMixerBehaviour playable with one input per clip.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace VALTERO.Benchmark.Timeline
{
  [TrackColor(1.0f, 0.7241379f, 0f)]
  [TrackClipType(typeof(BenchmarkClip))]
  [TrackBindingType(typeof(BenchmarkRecorder))]
  public class BenchmarkTrack : TrackAsset
  {
    public override UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go, int inputCount) {
      return UnityEngine.Playables.ScriptPlayable<BenchmarkMixerBehaviour>.Create(graph, inputCount);
    }
  }
}
