/*
 * Timeline clip asset that creates a BenchmarkBehaviour playable from its template, carrying the
 * clip's BenchmarkName to the mixer. Its clip capabilities allow only a speed multiplier.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace VALTERO.Benchmark.Timeline
{
  [Serializable]
  public class BenchmarkClip : PlayableAsset, ITimelineClipAsset
  {
    public BenchmarkBehaviour template = new BenchmarkBehaviour();

    public ClipCaps clipCaps {
      get { return ClipCaps.SpeedMultiplier; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
      var playable = ScriptPlayable<BenchmarkBehaviour>.Create(graph, this.template);
      return playable;
    }
  }
}
