/*
 * Collects per-job timing samples and named events into lists behind one global JobProfiler,
 * recording only while Enabled. Job.Work calls ProfileJob with ticks from TicksNow. NextFrame
 * moves the current lists into per-frame history and starts new ones, and TraceFrame formats one
 * stored frame as text.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Serialization;

namespace VALTERO.Parallelism {
  class JobProfiler {
    /// <summary>
    /// Created once when the class initializes; the private constructor starts the stopwatch, and
    /// field initializers run before it, so watch already exists.
    /// </summary>
    static JobProfiler gProfiler = new JobProfiler();

    public static JobProfiler Profiler {
      get { return gProfiler; }
    }

    public struct Event {
      public enum EventType { Enter, Exit, Single }

      public string eventName;
      public long tick;
      public EventType type;
    }

    public struct Sample {
      public string jobName;
      public int threadIndex;
      public long startTick;
      public long endTick;
    }

    bool isEnabled;
    JobProfiler() {
      watch.Start();
    }

    Stopwatch watch = new Stopwatch();

    List<List<Sample>> frameStats = new List<List<Sample>>();
    List<List<Event>> frameEvents = new List<List<Event>>();

    List<Sample> samples = new List<Sample>();
    List<Event> events = new List<Event>();

    public bool Enabled {
      get { return isEnabled; }
      set {
        isEnabled = value;
      }
    }

    public static long TicksNow {
      get {
        // Stopwatch ticks since the profiler was created, not DateTime ticks; Stopwatch.Frequency
        // gives ticks per second.
        return Profiler.watch.ElapsedTicks;
      }
    }

    public void ProfileJob(string name, int thread_index, long start_tick, long end_tick) {
      if (Enabled) {
        Sample s = new Sample {
          jobName = name,
          threadIndex = thread_index,

          startTick = start_tick,
          endTick = end_tick
        };
        // Jobs finish on several threads, so each add is serialized on the list itself.
        lock(samples) {
          samples.Add(s);
        }
      }
    }

    public void RecordEventEnter(string name) {
      RecordEvent(TicksNow, name, true);
    }

    public void RecordEventExit(string name) {
      RecordEvent(TicksNow, name, false);
    }

    public void RecordEvent(string name) {
      RecordEvent(TicksNow, name);
    }

    public void RecordEvent(long occuredTick, string name) {
      RecordEvent(occuredTick, name, Event.EventType.Single);
    }

    /// <summary>
    /// true records Enter and false records Exit; RecordEventEnter and RecordEventExit route here
    /// with the current tick.
    /// </summary>
    public void RecordEvent(long occuredTick, string name, bool enter) {
      RecordEvent(occuredTick, name, enter ? Event.EventType.Enter : Event.EventType.Exit);
    }

    public void RecordEvent(long occuredTick, string name, Event.EventType type) {
      if (Enabled) {
        lock (events) {
          events.Add(new Event { eventName = name, tick = occuredTick, type = type });
        }
      }
    }

    public void NextFrame() {
      if (Enabled) {
        // Takes both locks so a frame's samples and events move together; the old list references
        // go into history and fresh lists replace them.
        lock(samples) {
          lock(events) {
            frameStats.Add(samples);
            frameEvents.Add(events);

            samples = new List<Sample>();
            events = new List<Event>();
          }
        }
      }
    }

    /// <summary>
    /// Counts only frames closed by NextFrame; the frame still being recorded is not included.
    /// </summary>
    public int FrameCount {
      get { return frameStats.Count; }
    }

    public List<Sample> GetFrameStats(int frameIndex) {
      return frameStats[frameIndex];
    }

    /// <summary>
    /// Clears the history only; the lists currently recording are left alone.
    /// </summary>
    public void ClearAllFrameSamples() {
      frameStats.Clear();
      frameEvents.Clear();
    }

    /// <summary>
    /// Builds lines of the form "Job thread name start end" and "Event tick marker name", with &gt;
    /// for Enter, &lt; for Exit and ! for Single; whenever the text passes 512 characters it starts
    /// over from empty. frameIndex must be below FrameCount, or the list indexer throws.
    /// </summary>
    public void TraceFrame(int frameIndex) {
      string res = "PerformanceTraceFrame " + frameIndex + "\n";
      var jobs = GetFrameStats(frameIndex);
      var events = frameEvents[frameIndex];
      foreach(var s in jobs) {
        res += "Job " + s.threadIndex.ToString() + " " + s.jobName + " " + s.startTick.ToString() + " " + s.endTick.ToString() + "\n";

        if (res.Length > 512) {
          res = string.Empty;
        }
      }

      foreach(var e in events) {
        res += "Event " + e.tick.ToString() + " ";
        switch(e.type) {
          case Event.EventType.Exit: res += "<"; break;
          case Event.EventType.Enter: res += ">"; break;
          case Event.EventType.Single: res += "!"; break;
        }
        res += " "+ e.eventName + "\n";
        if (res.Length > 512) {
          res = string.Empty;
        }
      }

      res += "Now " + TicksNow;
    }

  }

  
}
