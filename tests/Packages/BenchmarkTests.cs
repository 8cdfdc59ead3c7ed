/*
 * Tests the benchmark recorder, its timeline track and mixer, the statistics of a recorded run,
 * the runner that loads scenes and writes a JSON report, and the FPS overlay's frame-time texture.
 * Recorded frame times come from the delta given to EngineHost.Step, so each fact fixes its deltas
 * to get exact milliseconds. A small helper stands in for a timeline playing one clip: frames with
 * a clip weight of 1 record, and a drop back to 0 ends the run and raises the result. Every fact
 * resets the engine host first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.Playables;
using VALTERO.Benchmark;
using VALTERO.Benchmark.Timeline;
using VALTERO.Benchmark.UI;
using Xunit;

namespace Tests.Packages
{
    public class BenchmarkTests
    {
        // What a timeline does for a benchmark track with one clip: builds the track's mixer with
        // the clip as its input, then each frame sets the clip's weight and processes the mixer
        // with the track's bound recorder.
        private class OneClipTimeline
        {
            private readonly Playable mixer;
            private readonly BenchmarkMixerBehaviour mixerBehaviour;
            private readonly BenchmarkRecorder binding;
            /// <summary>
            /// When false, ProcessFrame receives null as its player data, as it does for a track
            /// with no bound object.
            /// </summary>
            public bool Bound = true;

            public OneClipTimeline(string benchmarkName, BenchmarkRecorder binding)
            {
                this.binding = binding;
                var track = ScriptableObject.CreateInstance<BenchmarkTrack>();
                var clip = ScriptableObject.CreateInstance<BenchmarkClip>();
                clip.template.BenchmarkName = benchmarkName;
                var graph = PlayableGraph.Create();
                // The mixer is built with one input, matching the single clip connected to port 0
                // below.
                mixer = track.CreateTrackMixer(graph, binding.gameObject, 1);
                graph.Connect(clip.CreatePlayable(graph, binding.gameObject), 0, mixer, 0);
                mixerBehaviour = ((ScriptPlayable<BenchmarkMixerBehaviour>)mixer).GetBehaviour();
            }

            public void Frame(float clipWeight, float deltaTime)
            {
                mixer.SetInputWeight(0, clipWeight);
                // The mixer sees the weight before the frame advances, so a frame stepped after
                // weight 1 is one the recorder samples.
                mixerBehaviour.ProcessFrame(mixer, new FrameData(), Bound ? binding : null);
                EngineHost.Step(deltaTime);
            }
        }

        [Fact]
        public void RecorderCollectsFrameTimesWhileTheTimelineClipPlaysAndRaisesTheResult()
        {
            EngineHost.Reset();
            var go = new GameObject("Benchmark");
            var recorder = go.AddComponent<BenchmarkRecorder>();
            go.AddComponent<BenchmarkResultToConsole>();
            var results = new List<string>();
            recorder.ResultAvailable.AddListener((name, run) => results.Add(name + " " + run.Frames + " " + run.MaximumFrameTime.ToString("F3")));
            var logs = new List<string>();
            Application.LogCallback keep = (condition, stack, type) => logs.Add(condition);
            Application.logMessageReceived += keep;
            try
            {
                var timeline = new OneClipTimeline("Stadium", recorder);
                // Tracing the frames: weight 0 does nothing; weight 1 starts the run, and the 0.02
                // s and 0.04 s steps are recorded; weight 0 ends it. That gives 2 frames, a min of
                // 20 ms, a max of 40 ms and an average of 30 ms, while the 0.5 s steps fall
                // outside the run.
                timeline.Frame(0f, 0.5f);
                timeline.Frame(1f, 0.02f);
                timeline.Frame(1f, 0.04f);
                timeline.Frame(0f, 0.5f);
            }
            finally
            {
                Application.logMessageReceived -= keep;
            }

            Assert.Equal(new[] { "Stadium 2 " + 0.04.ToString("F3") }, results);
            // The console line is asserted separately from the event, so both the listener and
            // BenchmarkResultToConsole receive the finished result.
            Assert.Contains(logs, l => l.StartsWith("Benchmark Stadium result: MinDtT=20.00ms MaxDt=40.00ms AvgDt=30.00ms"));
        }

        [Fact]
        public void RecorderRegistersOnFirstCallRestartsClearedAndLogsWithoutEvent()
        {
            EngineHost.Reset();
            var recorder = new GameObject("Benchmark").AddComponent<BenchmarkRecorder>();
            var runs = new List<BenchmarkRecorder.RunningBenchmark>();
            recorder.ResultAvailable.AddListener((name, run) => runs.Add(run));

            // The 0.1 s and 0.2 s steps are recorded, and the false call ends the run, giving one
            // result with 2 frames.
            recorder.TriggerBenchmark(true, "A");      // the first call registers it, already running
            EngineHost.Step(0.1f);
            recorder.TriggerBenchmark(true, "A");      // same flag: keeps running
            EngineHost.Step(0.2f);
            recorder.TriggerBenchmark(false, "A");
            Assert.Single(runs);
            Assert.Equal(2, runs[0].Frames);

            // After the restart only the 0.05 s step is recorded. The earlier runs[0] then reads 1
            // frame, which shows the recorder clears and reuses the same RunningBenchmark object.
            recorder.TriggerBenchmark(true, "A");      // a restart clears the old samples
            EngineHost.Step(0.05f);
            // With no event to raise, the result is written to the log instead, prefixed with the
            // benchmark name.
            recorder.ResultAvailable = null;
            var logs = new List<string>();
            Application.LogCallback keep = (condition, stack, type) => logs.Add(condition);
            Application.logMessageReceived += keep;
            recorder.TriggerBenchmark(false, "A");
            Application.logMessageReceived -= keep;
            Assert.Equal(1, runs[0].Frames);
            Assert.Contains(logs, l => l.StartsWith("A: MinDtT=50.00ms"));
        }

        [Fact]
        public void RunningBenchmarkStatisticsAndTheirEmptyCases()
        {
            var run = new BenchmarkRecorder.RunningBenchmark();
            // An empty run gives an average of 0 and a NaN percentage (0 of 0), and asking for its
            // maximum throws.
            Assert.Equal(0, run.AverageFrameTime);
            Assert.True(double.IsNaN(run.FramesPercentageAbove(0.1)));
            Assert.Throws<ArgumentOutOfRangeException>(() => run.MaximumFrameTime);

            run.FrameTimes.AddRange(new[] { 1 / 60.0, 1 / 40.0, 1 / 20.0 });
            Assert.Equal(1 / 60.0, run.MinimumFrameTime);
            Assert.Equal(1 / 20.0, run.MaximumFrameTime);
            Assert.Equal((1 / 60.0 + 1 / 40.0 + 1 / 20.0) / 3, run.AverageFrameTime, 12);
            // Only the 1/60 s frame is below 1/59 s, and only the 1/20 s frame is above 1/29 s,
            // each 1 of 3. The thresholds sit just past 60 and 30 fps, so frames at exactly those
            // rates fall on the intended side.
            Assert.Equal(1 / 3.0, run.FramesPercentageBelow(1 / 59.0), 12);   // a 60 fps frame counts as reaching 60
            Assert.Equal(1 / 3.0, run.FramesPercentageAbove(1 / 29.0), 12);
        }

        [Fact]
        public void MixerTriggersNothingWithoutABoundRecorder()
        {
            EngineHost.Reset();
            var recorder = new GameObject("Benchmark").AddComponent<BenchmarkRecorder>();
            var results = new List<string>();
            recorder.ResultAvailable.AddListener((name, run) => results.Add(name));
            // Unbound, every frame passes null player data, so the weights 0, 1, 1, 0 start
            // nothing.
            var timeline = new OneClipTimeline("B", recorder) { Bound = false };
            foreach (float weight in new[] { 0f, 1f, 1f, 0f })
                timeline.Frame(weight, 0.1f);

            Assert.Empty(results);
        }

        [Fact]
        public void RunnerRunsEachEnabledBenchmarkWritesItsReportAndQuits()
        {
            EngineHost.Reset();
            // A unique temp folder keeps runs apart; it and the environment variable are restored
            // in finally.
            string folder = Path.Combine(Path.GetTempPath(), "sgc-packages-" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("SGC_PERSISTENT_DATA_PATH");
            Environment.SetEnvironmentVariable("SGC_PERSISTENT_DATA_PATH", folder);
            try
            {
                EngineHost.SetSceneContent("Track", scene => new GameObject("Stands"));
                var runner = new GameObject("Runner").AddComponent<BenchmarkRunner>();
                // One environment and one quality level times two benchmarks gives the two report
                // entries checked below; the disabled one is listed as skipped.
                runner.Environments.Add(new BenchmarkRunner.EnvironmentDescription { ScreenWidth = 1280, ScreenHeight = 720 });
                runner.QualitySettings.Add(0);
                runner.Benchmarks.Add(new BenchmarkRunner.BenchmarkDescription { Enabled = true, SceneName = "Track", InternalName = "track", RunTimeSeconds = 0.5f });
                runner.Benchmarks.Add(new BenchmarkRunner.BenchmarkDescription { Enabled = false, SceneName = "Track", InternalName = "off" });

                EngineHost.Run(1000, 0.1f);

                Assert.True(EngineHost.QuitRequested);
                var report = JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(folder, "benchmark-*.json").Single())).RootElement;
                var reports = report.GetProperty("Reports");
                Assert.Equal(2, reports.GetArrayLength());
                Assert.False(reports[0].GetProperty("Skipped").GetBoolean());
                // 0.5 s of 0.1 s frames is 5; 6 is allowed for a frame on the boundary.
                Assert.InRange(reports[0].GetProperty("FramesDuringRuntime").GetInt32(), 5, 6);   // 0.5 s of 0.1 s frames
                Assert.True(reports[1].GetProperty("Skipped").GetBoolean());
                Assert.Contains(report.GetProperty("Logs").EnumerateArray(), l => l.GetString().Contains("Benchmark off not enabled, skipped"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SGC_PERSISTENT_DATA_PATH", before);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FpsOverlayDrawsItsFrameTimeGraph()
        {
            EngineHost.Reset();
            GUIHost.Clear();
            var go = new GameObject("FPS");
            // Adding the component to an inactive object defers its Awake and OnEnable until
            // SetActive(true), after the width and opacity are set.
            go.SetActive(false);
            var overlay = go.AddComponent<FPSOverlay>();
            overlay.Configuration.Width = 4;
            overlay.Configuration.Opacity = 200;
            go.SetActive(true);

            // Real sleeps give real frame times; the 120 ms frame exceeds 0.1 s and fills its
            // column.
            EngineHost.Step();
            Thread.Sleep(5);
            EngineHost.Step();
            Thread.Sleep(120);
            EngineHost.Step();                       // a frame of over 0.1 s: a red bar over the whole height
            var config = overlay.Configuration;
            Color32 background = WithAlpha(config.BackgroundColor, 200);
            Color32[] pixels = null;
            // The texture is 4 pixels wide, one column per frame, read row-major from the bottom
            // row.
            Func<int, int, Color32> pixel = (x, y) => pixels[y * 4 + x];
            // Up to three more frames are stepped until a column's row 45 differs from the
            // background, meaning the spike has been drawn.
            for (int frame = 0; frame < 3; frame++)  // the graph shows what the last finished job drew
            {
                Thread.Sleep(5);
                EngineHost.Step();
                GUIHost.Clear();
                go.SendMessage("OnGUI");
                pixels = ((Texture2D)GUIHost.Textures.Single()).GetPixels32();
                if (Enumerable.Range(0, 4).Any(x => !pixel(x, 45).Equals(background)))
                    break;
            }

            int spike = Enumerable.Range(0, 4).Single(x => !pixel(x, 45).Equals(background));
            // The column after the spike, wrapping at 4, holds one of the short frames that
            // followed it.
            int quiet = (spike + 1) % 4;
            Assert.Equal(new Color32(255, 0, 0, 200), pixel(spike, 0));             // the gradient's red end
            Assert.Equal(WithAlpha(config.FPS60Color, 200), pixel(quiet, 5));       // under the 60 fps line
            Assert.Equal(WithAlpha(config.FPS30Color, 200), pixel(quiet, 12));      // between 60 and 30 fps
            Assert.Equal(background, pixel(quiet, 45));
            Assert.Contains(GUIHost.Labels, l => l.EndsWith("FPS"));
        }

        private static Color32 WithAlpha(Color32 c, byte a)
        {
            c.a = a;
            return c;
        }
    }
}
