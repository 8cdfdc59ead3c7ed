// Stand-in for UnityEngine's Graphics, Gizmos, QualitySettings, SystemInfo and the enums they use
// (the Unity engine cannot be had here). There is no graphics device: SystemInfo reports the
// machine's processor, memory and operating system and a null graphics device (as a player run
// without graphics does); Graphics checks its arguments as the engine does and draws nothing;
// Gizmos keep their colour and matrix; QualitySettings keep the level and vSync count set on them.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering {
    public enum GraphicsDeviceType {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        PlayStation4 = 13,
        XboxOne = 14,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21,
        Switch = 22,
        XboxOneD3D12 = 23
    }

    [Flags]
    public enum CopyTextureSupport {
        None = 0,
        Basic = 1,
        Copy3D = 2,
        DifferentTypes = 4,
        TextureToRT = 8,
        RTToTexture = 16
    }
}

namespace UnityEngine {
    public enum BatteryStatus {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        NotCharging = 3,
        Full = 4
    }

    public enum DeviceType {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum NPOTSupport {
        None = 0,
        Restricted = 1,
        Full = 2
    }

    public enum OperatingSystemFamily {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    public static class Graphics {
        /// <summary>
        /// Checks the arguments as the engine does (a mesh, a material with instancing enabled, a
        /// submesh of the mesh, at most 1023 instances) and draws nothing.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1,
                MaterialPropertyBlock properties = null, Rendering.ShadowCastingMode castShadows = Rendering.ShadowCastingMode.On,
                bool receiveShadows = true, int layer = 0, Camera camera = null) {
            if (matrices == null) {
                throw new ArgumentNullException("matrices");
            }
            CheckInstancedDraw(mesh, submeshIndex, material, count < 0 ? matrices.Length : count, matrices.Length);
        }

        private static void CheckInstancedDraw(Mesh mesh, int submeshIndex, Material material, int count, int available) {
            if (mesh == null) {
                throw new ArgumentNullException("mesh");
            }
            if (material == null) {
                throw new ArgumentNullException("material");
            }
            if (!material.enableInstancing) {
                throw new InvalidOperationException("Material needs to enable instancing for use with DrawMeshInstanced.");
            }
            if (submeshIndex < 0 || submeshIndex >= mesh.subMeshCount) {
                throw new ArgumentOutOfRangeException("submeshIndex", "submeshIndex out of range.");
            }
            if (count < 0 || count > Math.Min(1023, available)) {
                throw new ArgumentOutOfRangeException("count", "Count must be in the range of 0 to 1023 and not more than the number of matrices.");
            }
        }
    }

    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// These three have empty bodies, so nothing appears. Unity draws the line, sphere or cube
        /// in the Scene view when gizmos are shown, using the color and matrix kept above.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class QualitySettings {
        /// <summary>
        /// The six level names are fixed here, and the level starts at the last one. In Unity the
        /// names, their count and the starting level come from the project's quality settings.
        /// </summary>
        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_Level = s_Names.Length - 1;
        private static int s_VSyncCount = 1;

        public static int GetQualityLevel() {
            return s_Level;
        }

        /// <summary>An index outside the levels is refused with the engine's error.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
            if (index < 0 || index >= s_Names.Length) {
                Debug.LogError("SetQualityLevel: index " + index + " is out of range (0.." + (s_Names.Length - 1) + ").");
                return;
            }
            s_Level = index;
        }

        /// <summary>Frames per vertical blank, 0 to 4.</summary>
        public static int vSyncCount {
            get { return s_VSyncCount; }
            set { s_VSyncCount = Mathf.Clamp(value, 0, 4); }
        }
    }

    /// <summary>The machine this runs on, with a null graphics device (nothing is rendered here).</summary>
    public static class SystemInfo {
        public const string unsupportedIdentifier = "n/a";

        private static string s_ProcessorType;
        private static int s_ProcessorFrequency = -1;

        public static float batteryLevel { get { return -1f; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        /// <summary>
        /// This is always "n/a" here. Unity on desktop platforms returns an identifier derived from
        /// the machine's hardware.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return unsupportedIdentifier; } }

        public static string operatingSystem {
            get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); }
        }

        public static OperatingSystemFamily operatingSystemFamily {
            get {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    return OperatingSystemFamily.Windows;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                    return OperatingSystemFamily.MacOSX;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                    return OperatingSystemFamily.Linux;
                }
                return OperatingSystemFamily.Other;
            }
        }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        /// <summary>The processor's name as the system gives it (on Linux from /proc/cpuinfo).</summary>
        public static string processorType {
            get {
                if (s_ProcessorType == null) {
                    ReadCpuInfo();
                }
                return s_ProcessorType;
            }
        }

        /// <summary>MHz as the system gives it; 0 where it does not.</summary>
        public static int processorFrequency {
            get {
                if (s_ProcessorFrequency < 0) {
                    ReadCpuInfo();
                }
                return s_ProcessorFrequency;
            }
        }

        private static void ReadCpuInfo() {
            string type = null;
            int frequency = 0;
            try {
                if (File.Exists("/proc/cpuinfo")) {
                    foreach (string line in File.ReadLines("/proc/cpuinfo")) {
                        int colon = line.IndexOf(':');
                        if (colon < 0) {
                            continue;
                        }
                        string key = line.Substring(0, colon).Trim();
                        string value = line.Substring(colon + 1).Trim();
                        if (type == null && key == "model name") {
                            type = value;
                        } else if (frequency == 0 && key == "cpu MHz") {
                            double mhz;
                            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz)) {
                                frequency = (int)Math.Round(mhz);
                            }
                        }
                    }
                }
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
            // Only /proc/cpuinfo is read. Where that file is missing or unreadable, the type falls
            // back to the process architecture's enum name and the frequency to 0. Unity reports
            // the real processor name and clock on every desktop system. The result is cached
            // after the first read.
            s_ProcessorType = type ?? RuntimeInformation.ProcessArchitecture.ToString();
            s_ProcessorFrequency = frequency;
        }

        /// <summary>Megabytes of memory available to the process.</summary>
        public static int systemMemorySize {
            // This comes from the GC's figure for available memory, which can be lower than the
            // installed memory Unity reports, for example under a container memory limit.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); }
        }

        public static Rendering.CopyTextureSupport copyTextureSupport { get { return Rendering.CopyTextureSupport.None; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static bool graphicsUVStartsAtTop { get { return false; } }
        public static int maxCubemapSize { get { return 0; } }
        public static int maxTextureSize { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
        public static int supportedRenderTargetCount { get { return 0; } }
        public static bool supports2DArrayTextures { get { return false; } }
        public static bool supports3DRenderTextures { get { return false; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsAudio { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsCubemapArrayTextures { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsMotionVectors { get { return false; } }
        public static bool supportsRawShadowDepthSampling { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool usesReversedZBuffer { get { return false; } }
    }
}
