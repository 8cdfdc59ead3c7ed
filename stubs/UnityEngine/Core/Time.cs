// Stand-in for UnityEngine's Time (the Unity engine cannot be had here): the clocks of the frame
// loop. Time advances by the step the host gives each frame, not by the wall clock, so runs are
// repeatable: unscaled time (and realtimeSinceStartup) by the step, scaled time by the step capped
// at maximumDeltaTime and multiplied by timeScale. Inside FixedUpdate, deltaTime and time are the
// fixed step's, as in Unity.
using System;

namespace UnityEngine {
    public class Time {
        internal static int s_FrameCount;
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_SmoothDeltaTime;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_TimeScale = 1f;
        internal static float s_MaximumDeltaTime = 1f / 3f;
        internal static int s_CaptureFramerate;
        internal static bool s_InFixedTimeStep;

        public static float time {
            get { return (float)timeAsDouble; }
        }

        public static double timeAsDouble {
            get { return s_InFixedTimeStep ? s_FixedTime : s_Time; }
        }

        public static float deltaTime {
            get { return s_InFixedTimeStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledTime {
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime {
            get { return s_UnscaledDeltaTime; }
        }

        public static float fixedDeltaTime {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(value, 0.0001f); }
        }

        public static float maximumDeltaTime {
            get { return s_MaximumDeltaTime; }
            set { s_MaximumDeltaTime = Math.Max(value, s_FixedDeltaTime); }
        }

        public static float timeScale {
            get { return s_TimeScale; }
            set {
                if (value < 0f || float.IsNaN(value)) {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = Math.Min(value, 100f);
            }
        }

        public static int frameCount {
            get { return s_FrameCount; }
        }

        public static int renderedFrameCount {
            get { return s_FrameCount; }
        }

        public static float realtimeSinceStartup {
            get { return (float)s_UnscaledTime; }
        }

        internal static void BeginFrame(float step) {
            if (s_CaptureFramerate > 0) {
                step = 1f / s_CaptureFramerate;
            }
            if (step < 0f || float.IsNaN(step)) {
                step = 0f;
            }
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_UnscaledTime += step;
            s_DeltaTime = Math.Min(step, s_MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        internal static void Reset() {
            s_FrameCount = 0;
            s_Time = 0;
            s_UnscaledTime = 0;
            s_FixedTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_SmoothDeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_MaximumDeltaTime = 1f / 3f;
            s_CaptureFramerate = 0;
            s_InFixedTimeStep = false;
        }
    }
}
