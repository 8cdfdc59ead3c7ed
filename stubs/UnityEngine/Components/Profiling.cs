// Stand-in for UnityEngine.Profiling's Profiler (the Unity engine cannot be had here): there is no
// profiler to record into, so samples are not recorded; unbalanced EndSample calls are reported
// as the engine reports them.
using System.Threading;

namespace UnityEngine.Profiling {
    public static class Profiler {
        // Open samples per thread, to notice an EndSample without its BeginSample.
        private static readonly ThreadLocal<int> s_Depth = new ThreadLocal<int>(() => 0);

        public static void BeginSample(string name) {
            s_Depth.Value = s_Depth.Value + 1;
        }

        public static void EndSample() {
            if (s_Depth.Value == 0) {
                Debug.LogError("Non matching Profiler.EndSample (BeginSample and EndSample count must match)");
                return;
            }
            s_Depth.Value = s_Depth.Value - 1;
        }
    }
}
