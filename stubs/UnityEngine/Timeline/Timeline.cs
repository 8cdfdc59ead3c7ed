// Stand-in for UnityEngine.Timeline's TrackAsset, ITimelineClipAsset, ClipCaps and the track
// attributes (the Timeline package cannot be had here): a track makes its mixer playable when asked;
// the attributes only mark. No timeline is compiled or played here.
using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline {
    [Flags]
    public enum ClipCaps {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending
    }

    public interface ITimelineClipAsset {
        ClipCaps clipCaps { get; }
    }

    public abstract class TrackAsset : PlayableAsset {
        /// <summary>A track's playables come from its mixer and clips, not from the track itself.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
            return Playable.Null;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            return Playable.Create(graph, inputCount);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute {
        public TrackColorAttribute(float r, float g, float b) {
            color = new Color(r, g, b, 1f);
        }

        public Color color { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute {
        public TrackClipTypeAttribute(Type clipClass) {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute {
        public TrackBindingTypeAttribute(Type type) {
        }
    }
}
