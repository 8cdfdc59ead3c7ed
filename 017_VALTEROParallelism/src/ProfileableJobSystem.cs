/*
 * Extends JobSystem to time job submission, dequeuing and execution, storing samples and named
 * events in a ring of ten preallocated Frames, and exports them as a JSON array of trace events.
 * Timings are Stopwatch.GetTimestamp ticks, converted to microseconds only on export. NextFrame
 * advances to the next Frame and resets it, so the ring holds the current frame plus up to nine
 * earlier ones; recording and export all lock on the system object. The auto-framing subclass
 * creates a GameObject whose Update calls NextFrame once per Unity frame.
 */
using System;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Serialization;

namespace VALTERO.Parallelism {
  public class ProfileableJobSystemAutoUnityFraming : ProfileableJobSystem {
    /// <summary>
    /// The very low execution order runs this Update before ordinary scripts, so work they start
    /// lands in the new frame.
    /// </summary>
    [DefaultExecutionOrder(-1000000)]
    class Updater : MonoBehaviour {
      public ProfileableJobSystemAutoUnityFraming jobSystem;
      void Update() {
        // NextFrame comes first, so the "Update" marker is recorded into the new frame.
        jobSystem.NextFrame();
        jobSystem.RememberEvent("Update");
      }

      void FixedUpdate() {
        jobSystem.RememberEvent("FixedUpdate");
      }
    }
    public ProfileableJobSystemAutoUnityFraming(string name): base(name) {
      GameObject go = new GameObject("$ProfiledJobSystemFrameUpdater");
      var updater = go.AddComponent<Updater>();
      updater.jobSystem = this;
    }

    public ProfileableJobSystemAutoUnityFraming(): this("Unnamed") { }
  }

  public class ProfileableJobSystem : JobSystem {
    public struct Sample {
      public long startTick;
      public long endTick;
      public string jobName;

      public int frameIndex;
      public int threadIndex;
    }

    public class Frame {
      public long writtenSamples;
      public long writtenEvents;

      /// <summary>
      /// 80 * 1024 = 81920 sample slots and 10240 event slots per frame, allocated once; when full,
      /// new writes overwrite the oldest.
      /// </summary>
      public Sample[] samples = new Sample[80 * 1024];
      public Event[] events = new Event[10240];

      public Frame() {
      }

      public void Reset() {
        writtenEvents = 0;
        writtenSamples = 0;
      }

      public void RecordSample(Sample s) {
        // The counter keeps growing past capacity and the modulo picks the slot: with 81920 slots,
        // the sample written at count 81920 lands in slot 0.
        samples[writtenSamples++ % samples.Length] = s;
      }

      public void RecordEvent(Event s) {
        events[writtenEvents++ % events.Length] = s;
      }

      public IEnumerable<Sample> RecordedJobs {
        get {
          // Once the buffer has wrapped, reading starts at the oldest slot and yields Length
          // items. Example: with 81925 written, n runs from 81925 to 163844, giving slots 5 to
          // 81919 and then 0 to 4. Before wrapping it reads slots 0 up to the count.
          long start = writtenSamples >= samples.Length ? writtenSamples : 0;
          long count = writtenSamples > samples.Length ? samples.Length : writtenSamples;
          for (long n = start; n < start + count; ++n) {
            var i = n % samples.Length;
            yield return samples[i];
          }
        }
      }
      public IEnumerable<Event> RecordedEvents {
        get {
          long eventStart = writtenEvents >= events.Length ? writtenEvents : 0;
          long eventCount = writtenEvents > events.Length ? events.Length : writtenEvents;
          for (long n = eventStart; n < eventStart + eventCount; ++n) {
            var i = n % events.Length;
            yield return events[i];
          }
        }
      }
    }

    /// <summary>
    /// Turns nested Begin and End pairs into samples on the given system and does nothing for null.
    /// End pops the latest Begin, so calls must nest; an End with no Begin throws from Stack.Pop.
    /// </summary>
    public class JobSystemProfileHook {
      struct Evt {
        public string name;
        public long beginTimestamp;
      }
      ProfileableJobSystem profileable;
      Stack<Evt> eventStack;

      public JobSystemProfileHook(ProfileableJobSystem jobSystem) {
        profileable = jobSystem;
        if (profileable != null) {
          eventStack = new Stack<Evt>();
        }
      }

      public void Begin(string name) {
        if (profileable == null) {
          return;
        }
        eventStack.Push(new Evt { name = name, beginTimestamp = CurrentTicks });
      }

      public void End() {
        if (profileable == null) {
          return;
        }
        Evt evt = eventStack.Pop();
        profileable.AddSample(evt.name, evt.beginTimestamp, CurrentTicks);
      }
    }

    /// <summary>
    /// Microseconds per tick is 1,000,000 / Stopwatch.Frequency, for example 0.1 at 10,000,000
    /// ticks per second.
    /// </summary>
    readonly double microSecPerTick = 1000 * 1000 / (double)Stopwatch.Frequency;
    
    public ProfileableJobSystem(string name) : base(name) {
      for (int i = 0; i < frames.Length; ++i) {
        frames[i] = new Frame();
      }
    }

    public ProfileableJobSystem() : this("Unnamed") { }

    public override void AddJob(IJob j) {
      long submitTick = CurrentTicks;
      try {
        base.AddJob(j);
      } finally {
        // Recorded in finally, so a submission that throws is still timed.
        AddSample("AddJob", submitTick, CurrentTicks);
      }
    }
    public override void AddJobs(IJob[] jobs) {
      long submitTick = CurrentTicks;
      try {
        base.AddJobs(jobs);
      } finally {
        AddSample("AddJobs", submitTick, CurrentTicks);
      }
    }
    protected override IJob DequeJob() {
      long begin = CurrentTicks;
      try {
        return base.DequeJob();
      } finally {
        AddSample("DequeJob", begin, CurrentTicks);  
      }

    }

    /// <summary>
    /// Ring of ten frames, indexed by writtenFrames modulo the length.
    /// </summary>
    Frame[] frames = new Frame[10];

    int writtenFrames;
    public void NextFrame() {
      lock (this) {
        ++writtenFrames;
        currentFrame.Reset();
      }
    }

    Frame currentFrame {
      get { return frames[writtenFrames % frames.Length]; }
    }
    public static long CurrentTicks {
      get { return Stopwatch.GetTimestamp(); }
    }

    void RecordSample(Sample s) {
      lock (this) {
        currentFrame.RecordSample(s);
      }
    }

    public void AddSample(string name, long begin, long end) {
      // IndexOf returns -1 for a thread not in threads, which becomes 0 after the +1; threads in
      // the array get 1 and up.
      int threadIndex = Array.IndexOf(threads, Thread.CurrentThread);
      Sample s = new Sample {
        jobName = name,
        threadIndex = threadIndex + 1,
        frameIndex = writtenFrames,

        startTick = begin,
        endTick = end
      };
      RecordSample(s);
    }

    protected override void WorkOnJob(IJob job, int threadId) {
      // The frame number is captured before the job runs, but RecordSample stores into whatever
      // frame is current when the job finishes.
      int currentFrame = writtenFrames;
      long beginWork = CurrentTicks;
      string jobName = job.ToString();

      base.WorkOnJob(job, threadId);
      long endWork = CurrentTicks;

      Sample s = new Sample {
        jobName = jobName,
        threadIndex = threadId + 1,
        frameIndex = currentFrame,

        startTick = beginWork,
        endTick = endWork
      };
      RecordSample(s);
    }

    public struct Event {
      public long tick;
      public string name;
    }

    public void RememberEvent(string name) {
      Event evt = new Event { name = name, tick = CurrentTicks };
      lock (this) {
        currentFrame.RecordEvent(evt);
      }
    }

    /// <summary>
    /// Microseconds, the unit trace viewers expect for ts.
    /// </summary>
    double TickToMicroseconds(long tick) {
      return microSecPerTick * tick;
    }
    
    [Serializable]
    struct JSTrace {
      public string name;
      public string cat;
      public string ph;
      public double ts;
      public long pid;
      public long tid;
    }

    public string TraceFrame() {
      lock(this) {
        List<JSTrace> events = new List<JSTrace>();
        // Before the ring fills, frames 0 to writtenFrames are read (writtenFrames 3 gives frames
        // 0 to 3). After that, all ten are read: writtenFrames 12 gives slots 2 to 9, then 0 and
        // 1. The final sort by ts makes that order irrelevant.
        long start = writtenFrames < frames.Length ? 0 : writtenFrames;
        long count = writtenFrames >= frames.Length ? frames.Length : writtenFrames + 1;
        for (long n = start; n < start + count; ++n) {
          var i = n % frames.Length;
          Frame f = frames[i];

          // Each sample becomes a B and E pair on its thread; sorting by start, then longer spans
          // first, opens enclosing spans before the spans they contain.
          foreach(var s in f.RecordedJobs.OrderBy(x => x.startTick).ThenBy(x => -x.endTick)) {
            events.Add(new JSTrace {
              name = s.jobName,
              cat = "Job",
              ph = "B",
              ts = TickToMicroseconds(s.startTick),
              pid = 1,
              tid = s.threadIndex
            });

            events.Add(new JSTrace {
              name = s.jobName,
              cat = "Job",
              ph = "E",
              ts = TickToMicroseconds(s.endTick),
              pid = 1,
              tid = s.threadIndex
            });
          }
          // Events become instant "I" entries; tid is left at its default of 0.
          foreach(var e in f.RecordedEvents) {
            events.Add(new JSTrace {
              name = e.name,
              cat = "Event",
              ph = "I",
              ts = TickToMicroseconds(e.tick),
              pid = 1
            });
          }
        }

        // JsonUtility serializes each Serializable struct's public fields, and the objects are
        // joined into one JSON array ordered by timestamp.
        return "[" + string.Join(", ", events.OrderBy(x => x.ts).Select(x => JsonUtility.ToJson(x)).ToArray()) + "]";
      }
    }

  }
}
