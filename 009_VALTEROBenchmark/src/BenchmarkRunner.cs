/*
 * Runs a sweep of scene benchmarks as a coroutine. For every configured resolution, quality level
 * and benchmark description, it loads the scene additively, times loading and activation, samples
 * frame deltas for the set run time, then unloads the scene. Results go into one BenchmarksReport,
 * together with a hardware snapshot and every log message received meanwhile. At the end the
 * report is logged as JSON and written to a file under Application.persistentDataPath, and the
 * application quits. The nested types are written with JsonUtility, so only their public fields
 * appear in the output.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Benchmark;
using GameVersion = VALTERO.Versioning.GameVersion;

namespace VALTERO.Benchmark
{
  public class BenchmarkRunner : MonoBehaviour
  {
    /// <summary>
    /// Stored as ReportVersion in every written report.
    /// </summary>
    const int CurrentReportVersion = 2;

    [Serializable]
    public struct SystemReport
    {
      /* General System */
      public float batteryLevel;
      public BatteryStatus batteryStatus;
      public UnityEngine.Rendering.CopyTextureSupport copyTextureSupport;
      public string deviceModel;
      public string deviceName;
      public DeviceType deviceType;
      public string deviceUniqueIdentifier;

      public int graphicsDeviceID;
      public string graphicsDeviceName;
      public UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType;
      public string graphicsDeviceVendor;
      public int graphicsDeviceVendorID;
      public string graphicsDeviceVersion;
      public int graphicsMemorySize;
      public bool graphicsMultiThreaded;

      public int graphicsShaderLevel;
      public bool graphicsUVStartsAtTop;
      public int maxCubemapSize;
      public int maxTextureSize;
      public NPOTSupport npotSupport;
      public string operatingSystem;
      public OperatingSystemFamily operatingSystemFamily;
      public int processorCount;
      public int processorFrequency;
      public string processorType;
      public int supportedRenderTargetCount;

      public bool supports2DArrayTextures;
      public bool supports3DRenderTextures;
      public bool supports3DTextures;
      public bool supportsAccelerometer;
      public bool supportsAudio;
      public bool supportsComputeShaders;
      public bool supportsCubemapArrayTextures;
      public bool supportsGyroscope;
      public bool supportsImageEffects;
      public bool supportsInstancing;
      public bool supportsLocationService;
      public bool supportsMotionVectors;
      public bool supportsRawShadowDepthSampling;
      public bool supportsRenderToCubemap;
      public bool supportsShadows;
      public bool supportsSparseTextures;
      public bool supportsVibration;
      public int systemMemorySize;
      public bool usesReversedZBuffer;

      /// <summary>
      /// Builds a fresh snapshot from UnityEngine.SystemInfo on each access; the run reads it once
      /// at its start.
      /// </summary>
      public static SystemReport CurrentSystem => new SystemReport
      {
        batteryLevel = SystemInfo.batteryLevel,
        batteryStatus = SystemInfo.batteryStatus,
        copyTextureSupport = SystemInfo.copyTextureSupport,
        deviceModel = SystemInfo.deviceModel,
        deviceName = SystemInfo.deviceName,
        deviceType = SystemInfo.deviceType,
        deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier,
        graphicsDeviceID = SystemInfo.graphicsDeviceID,
        graphicsDeviceName = SystemInfo.graphicsDeviceName,
        graphicsDeviceType = SystemInfo.graphicsDeviceType,
        graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor,
        graphicsDeviceVendorID = SystemInfo.graphicsDeviceVendorID,
        graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion,
        graphicsMemorySize = SystemInfo.graphicsMemorySize,
        graphicsMultiThreaded = SystemInfo.graphicsMultiThreaded,
        graphicsShaderLevel = SystemInfo.graphicsShaderLevel,
        graphicsUVStartsAtTop = SystemInfo.graphicsUVStartsAtTop,
        maxCubemapSize = SystemInfo.maxCubemapSize,
        maxTextureSize = SystemInfo.maxTextureSize,
        npotSupport = SystemInfo.npotSupport,
        operatingSystem = SystemInfo.operatingSystem,
        operatingSystemFamily = SystemInfo.operatingSystemFamily,
        processorCount = SystemInfo.processorCount,
        processorFrequency = SystemInfo.processorFrequency,
        processorType = SystemInfo.processorType,
        supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount,
        supports2DArrayTextures = SystemInfo.supports2DArrayTextures,
        supports3DRenderTextures = SystemInfo.supports3DRenderTextures,
        supports3DTextures = SystemInfo.supports3DTextures,
        supportsAccelerometer = SystemInfo.supportsAccelerometer,
        supportsAudio = SystemInfo.supportsAudio,
        supportsComputeShaders = SystemInfo.supportsComputeShaders,
        supportsCubemapArrayTextures = SystemInfo.supportsCubemapArrayTextures,
        supportsGyroscope = SystemInfo.supportsGyroscope,
        supportsImageEffects = SystemInfo.supportsImageEffects,
        supportsInstancing = SystemInfo.supportsInstancing,
        supportsLocationService = SystemInfo.supportsLocationService,
        supportsMotionVectors = SystemInfo.supportsMotionVectors,
        supportsRawShadowDepthSampling = SystemInfo.supportsRawShadowDepthSampling,
        supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap,
        supportsShadows = SystemInfo.supportsShadows,
        supportsSparseTextures = SystemInfo.supportsSparseTextures,
        supportsVibration = SystemInfo.supportsVibration,
        systemMemorySize = SystemInfo.systemMemorySize,
        usesReversedZBuffer = SystemInfo.usesReversedZBuffer,
      };
    };

    [Serializable]
    public class BenchmarkReport
    {
      public BenchmarkDescription Benchmark;
      public EnvironmentDescription Environment;
      public int QualitySetting;
      public bool Skipped;
      public long LoadingDurationMs;
      public long ActivationDurationMs;
      public long RunTimeMs;
      public int FramesDuringRuntime;
      /// <summary>
      /// Delta times are in seconds from Time.deltaTime, while the durations above are whole
      /// milliseconds from a Stopwatch. A skipped report keeps MinDeltaTime at float.MaxValue and
      /// MaxDeltaTime at 0.
      /// </summary>
      public float AverageDeltaTime;
      public float MinDeltaTime;
      public float MaxDeltaTime;
      public List<string> Logs = new List<string>();
    }

    [Serializable]
    public class BenchmarksReport
    {
      public int ReportVersion;
      public SystemReport System;
      public int CaptureFramerate;
      public string RunDate;
      public string Version;
      public List<BenchmarkReport> Reports = new List<BenchmarkReport>();
      public List<string> Logs = new List<string>();
    }

    [Serializable]
    public struct BenchmarkDescription
    {
      /// <summary>
      /// A disabled benchmark still gets a report, marked Skipped.
      /// </summary>
      public bool Enabled;
      public string SceneName;
      public string InternalName;
      public string BenchmarkName;
      /// <summary>
      /// Measured against Time.time, which is scaled game time. It also caps a single frame's delta
      /// during the run.
      /// </summary>
      public float RunTimeSeconds;
    }

    [Serializable]
    public struct EnvironmentDescription
    {
      public int ScreenWidth;
      public int ScreenHeight;
    }

    /// <summary>
    /// The three lists are nested in this order, so one run yields environments × quality levels ×
    /// benchmarks reports: for 2 resolutions, 3 levels and 4 benchmarks, that is 24.
    /// </summary>
    public List<EnvironmentDescription> Environments = new List<EnvironmentDescription>();
    public List<int> QualitySettings = new List<int>();
    public List<BenchmarkDescription> Benchmarks = new List<BenchmarkDescription>();

    IEnumerator Start() {
      var runId = Guid.NewGuid();
      var runDate = DateTime.Now;
      UnityEngine.Debug.LogFormat("Starting benchmarks...");
      var reports = new BenchmarksReport {
        ReportVersion = CurrentReportVersion,
        System = SystemReport.CurrentSystem,
        RunDate = DateTime.Now.ToString("u"),
        Version = GameVersion.VersionNameExtended,
      };
      BenchmarkReport currentBenchmarkReport = null;
      // Closes over currentBenchmarkReport, so each message is added to the benchmark in progress,
      // if any, and always to the run-wide list. Between benchmarks the variable is null, and only
      // the run-wide list grows.
      var logKeeper = new Application.LogCallback((condition, stackTrace, type) => {
        string toLog = string.Format("{0}: {1}", type.ToString(), condition); 
        if (currentBenchmarkReport != null) {
          currentBenchmarkReport.Logs.Add(toLog);
        }
        reports.Logs.Add(toLog);
      });
      Application.logMessageReceived += logKeeper;

      // Wait for first frame
      yield return null;

      // Iterated through a copy, so changes to Environments during the yields do not alter this
      // loop; the quality and benchmark lists are read live.
      var environmentsCopy = Environments.ToArray();
      // Lets frame deltas reach 1000 seconds without clamping until a run sets its own limit.
      Time.maximumDeltaTime = 1000;
      for (int esi = 0; esi < environmentsCopy.Length; ++esi)
      {
        var currentEnvironment = environmentsCopy[esi];

        // The new resolution takes effect on a later frame, so the check waits one frame. If it
        // did not take, every benchmark for this environment is skipped with an error.
        Screen.SetResolution(currentEnvironment.ScreenWidth, currentEnvironment.ScreenHeight, true);

        yield return null;

        var resolutionAsConfigured = Screen.width == currentEnvironment.ScreenWidth && Screen.height == currentEnvironment.ScreenHeight;

        yield return null;
        for (int qsi = 0; qsi < QualitySettings.Count; ++qsi)
        {
          var currentQualitySetting = QualitySettings[qsi];
          // vSync is turned off after the level is applied because a quality level carries its own
          // vSyncCount, which would otherwise cap the frame rate.
          UnityEngine.QualitySettings.SetQualityLevel(currentQualitySetting, true);
          UnityEngine.QualitySettings.vSyncCount = 0;
          for (int bi = 0; bi < Benchmarks.Count; ++bi)
          {
            var currentBenchmark = Benchmarks[bi];
            currentBenchmarkReport = new BenchmarkReport {
              Benchmark = currentBenchmark,
              Environment = currentEnvironment,
              QualitySetting = currentQualitySetting,
              MinDeltaTime = float.MaxValue,
              MaxDeltaTime = 0f,
              Skipped = false,
            };
            if (currentBenchmark.Enabled
              && resolutionAsConfigured) {
              // The handler is removed around this message so it is not captured in the report
              // logs; the same is done around the finished-report dump below.
              Application.logMessageReceived -= logKeeper;
              UnityEngine.Debug.LogFormat("Starting benchmark #{0} ({1}) at {2}x{3} on QSL={4}", bi, currentBenchmark.InternalName, Screen.width, Screen.height, UnityEngine.QualitySettings.GetQualityLevel());
              Application.logMessageReceived += logKeeper;
              var timeKeeper = Stopwatch.StartNew();
              var loadOp = SceneManager.LoadSceneAsync(currentBenchmark.SceneName, LoadSceneMode.Additive);
              // With activation off, Unity holds the load's progress at 0.9. The loop below
              // therefore ends once the data is loaded but before the scene is active, and
              // LoadingDurationMs covers only that part.
              loadOp.allowSceneActivation = false;

              while (loadOp.progress < 0.9f) {
                yield return null;
              }
              currentBenchmarkReport.LoadingDurationMs = timeKeeper.ElapsedMilliseconds;

              timeKeeper = Stopwatch.StartNew();

              // Activation time runs from here until isDone, excluding loading.
              loadOp.allowSceneActivation = true;
              while (!loadOp.isDone) {
                yield return null;
              }

              var scene = SceneManager.GetSceneByName(currentBenchmark.SceneName);
              currentBenchmarkReport.ActivationDurationMs = timeKeeper.ElapsedMilliseconds;

              timeKeeper = Stopwatch.StartNew();
              var framesDuringTime = 0;
              var originalMaxDt = Time.maximumDeltaTime;
              // Caps one frame's delta at the run length.
              Time.maximumDeltaTime = currentBenchmark.RunTimeSeconds;
              var beginTime = Time.time;
              // Each pass counts one frame, waits until it has rendered, then folds that frame's
              // delta into the min and max.
              while (beginTime + currentBenchmark.RunTimeSeconds > Time.time) {
                ++framesDuringTime;
                yield return new WaitForEndOfFrame();
                currentBenchmarkReport.MinDeltaTime = Mathf.Min(currentBenchmarkReport.MinDeltaTime, Time.deltaTime);
                currentBenchmarkReport.MaxDeltaTime = Mathf.Max(currentBenchmarkReport.MaxDeltaTime, Time.deltaTime);
              }
              currentBenchmarkReport.RunTimeMs = timeKeeper.ElapsedMilliseconds;
              currentBenchmarkReport.FramesDuringRuntime = framesDuringTime;
              // With RunTimeSeconds of 10 and 600 counted frames this is about 10 / 600 ≈ 0.0167
              // s. If RunTimeSeconds is zero or less, the loop never runs and this is 0 / 0, NaN.
              currentBenchmarkReport.AverageDeltaTime = (Time.time - beginTime) / framesDuringTime;

              // Yielding the unload operation waits for it to finish. A further frame and
              // UnloadUnusedAssets follow so the scene's assets are unloaded before the next scene
              // loads.
              yield return SceneManager.UnloadSceneAsync(scene);
              yield return null;
              yield return Resources.UnloadUnusedAssets();
            } else {
              currentBenchmarkReport.Skipped = true;
              // A resolution failure takes precedence; a disabled benchmark is only reported when
              // the resolution is correct.
              if (!resolutionAsConfigured) {
                UnityEngine.Debug.LogErrorFormat("Could not set resolution to {0}x{1}", currentEnvironment.ScreenWidth, currentEnvironment.ScreenHeight);
              } else if (!currentBenchmark.Enabled) {
                UnityEngine.Debug.LogFormat("Benchmark {0} not enabled, skipped", currentBenchmark.InternalName);
              }
            }
            Application.logMessageReceived -= logKeeper;
            UnityEngine.Debug.LogFormat("Benchmark #{0} ({1}) finished: {2}", bi, currentBenchmark.InternalName, JsonUtility.ToJson(currentBenchmarkReport, true));
            Application.logMessageReceived += logKeeper;

            reports.Reports.Add(currentBenchmarkReport);
            // Cleared so log messages between benchmarks reach only the run-wide list.
            currentBenchmarkReport = null;
            yield return null;
            yield return null;
          }
        }
      }
      // Removed for good before the final logs so the JSON dump is not appended to the report's
      // own logs.
      Application.logMessageReceived -= logKeeper;
      UnityEngine.Debug.LogFormat("All Benchmarks completed");
      UnityEngine.Debug.Log(JsonUtility.ToJson(reports, true));

      var date = runDate.ToString("yyyy-MM-dd-HH-mm-ss");
      // The file name joins the run's start time, to the second, with the run GUID, so runs
      // started in the same second still get distinct files.
      using (TextWriter writer = new StreamWriter(Path.Combine(Application.persistentDataPath, $"benchmark-{date}-{runId}.json"))) {
        writer.Write(JsonUtility.ToJson(reports, true));
      }

      // Has no effect when running in the Editor.
      Application.Quit();
    }
  }
}
