using System;
using System.Diagnostics;
using System.IO;
using VALTERO.Tweaking;
using UnityEngine;

namespace VALTERO.Parallelism {

  public static class GlobalJobSystem {

    public enum JobSystemType { Asynchronous, Synchronous, AsynchronousProfiled }

    static JobSystemType jobSystemImplementation = JobSystemType.Asynchronous;

    [TweakableItemEnumeration("Jobs.Implementation")]
    public static JobSystemType JobSystemImplementation {
      get {
        return jobSystemImplementation;
      }
      set {
        if (jobSystemImplementation != value) {
          Instance.Stop();
          while (Instance.ScheduleTask()) { }
          Instance = null;
          jobSystemImplementation = value;
          SetupGlobalJobSystem();
        }
      }
    }

    [RuntimeInitializeOnLoadMethod]
    static void Initialize() {
      if (Instance == null) {
        SetupGlobalJobSystem();
      }
    }

    static void SetupGlobalJobSystem() {
      if (Instance != null) {
        throw new InvalidOperationException("Can not setup job system that is already running");
      }
      switch (jobSystemImplementation) {
        case JobSystemType.Asynchronous:
          Instance = new JobSystem("Global");
          break;
        case JobSystemType.Synchronous:
          Instance = new SynchronousJobSystem("Global");
          break;
        case JobSystemType.AsynchronousProfiled:
          if (Application.isPlaying) {
            Instance = new ProfileableJobSystemAutoUnityFraming("Global");
          } else {
            Instance = new ProfileableJobSystem("Global");
          }
          break;
      }

      Instance.Start();
    }

    public static IJobSystem Instance { get; private set; }

    [TweakableItemBoolean("Jobs.DumpTrace")]
    public static bool DumpJobTrace {
      set {
        if (value == true) {
          WriteJobSystemProfilerDump();
        }
      }
    }

    static void WriteJobSystemProfilerDump() {
      if (Instance is ProfileableJobSystem) {
        string trace = (Instance as ProfileableJobSystem).TraceFrame();
        string localAppData = UnityEngine.Application.persistentDataPath;
        string traceFile = Path.Combine(localAppData, "trace-" + DateTime.Now.ToBinary() + ".json");

        File.WriteAllText(traceFile, trace);
      }
    }

    public static class Profiler {
      struct Evt {
        public string name;
        public long beginTimestamp;
      }

      [ThreadStatic]
      static System.Collections.Generic.Stack<Evt> eventStack;

      static System.Threading.Thread unityMainThread;

      static bool RunningOnUnityMainThread {
        get { return object.Equals(System.Threading.Thread.CurrentThread, unityMainThread); }
      }

      [UnityEngine.RuntimeInitializeOnLoadMethod]
      [JetBrains.Annotations.UsedImplicitly]
      static void InitializeMainThread() {
        unityMainThread = System.Threading.Thread.CurrentThread;
      }

      [System.Diagnostics.Conditional("WITH_JOB_PROFILER")]
      public static void Begin(string name) {
        if (eventStack == null) {
          eventStack = new System.Collections.Generic.Stack<Evt>();
        }

        eventStack.Push(new Evt { name = name, beginTimestamp = ProfileableJobSystem.CurrentTicks });

        if (RunningOnUnityMainThread) {
#if UNITY_EDITOR
          UnityEngine.Profiling.Profiler.BeginSample(name);
#endif
        }
      }

      [System.Diagnostics.Conditional("WITH_JOB_PROFILER")]
      public static void End() {
        Evt evt = eventStack.Pop();

        ProfileableJobSystem js = GlobalJobSystem.Instance as ProfileableJobSystem;

        if (js != null) {
          js.AddSample(evt.name, evt.beginTimestamp, ProfileableJobSystem.CurrentTicks);
        }

        if (RunningOnUnityMainThread) {
#if UNITY_EDITOR
          UnityEngine.Profiling.Profiler.EndSample();
#endif
        }
      }
    }
  }
}
