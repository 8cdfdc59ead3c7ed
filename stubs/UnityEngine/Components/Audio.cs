// Stand-in for UnityEngine's AudioSource, AudioListener, AudioClip and UnityEngine.Audio's
// AudioMixer and AudioMixerGroup (the Unity engine cannot be had here):
// sources keep their clip and settings (clamped as the engine clamps them) and whether Play or
// Stop was called last; clips keep their samples; mixers keep the parameter values set on them.
// No sound is produced and no clip runs to its end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        /// <summary>The engine loads mixers from assets; here they are made with new.</summary>
        public AudioMixer() {
        }

        /// <summary>Sets an exposed parameter; here every name is exposed.</summary>
        public bool SetFloat(string name, float value) {
            if (name == null) {
                return false;
            }
            m_Parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) {
            if (name != null && m_Parameters.TryGetValue(name, out value)) {
                return true;
            }
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name) {
            return name != null && m_Parameters.Remove(name);
        }
    }

    public class AudioMixerGroup : Object {
        public AudioMixer audioMixer { get; set; }
    }
}

namespace UnityEngine {
    public enum AudioRolloffMode {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioSourceCurveType {
        CustomRolloff = 0,
        SpatialBlend = 1,
        ReverbZoneMix = 2,
        Spread = 3
    }

    public enum AudioVelocityUpdateMode {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public enum AudioDataLoadState {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public enum AudioClipLoadType {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public sealed class AudioClip : Object {
        private float[] m_Data;
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;
        private bool m_Stream;
        private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        private AudioClip() {
        }

        /// <summary>A clip of the given number of sample frames, silent until SetData.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            if (channels <= 0) {
                throw new ArgumentException("Number of channels must be positive.");
            }
            if (frequency <= 0) {
                throw new ArgumentException("Frequency must be positive.");
            }
            if (lengthSamples <= 0) {
                throw new ArgumentException("Length of created clip must be larger than 0.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Stream = stream;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) {
            AudioClip clip = Create(name, lengthSamples, channels, frequency, stream);
            if (pcmreadercallback != null) {
                pcmreadercallback(clip.m_Data);
            }
            return clip;
        }

        public delegate void PCMReaderCallback(float[] data);

        public float length { get { return m_Frequency == 0 ? 0f : (float)m_Samples / m_Frequency; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public bool ambisonic { get { return false; } }
        public AudioClipLoadType loadType { get { return m_Stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad; } }
        public AudioDataLoadState loadState { get { return m_LoadState; } }

        public bool LoadAudioData() {
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData() {
            m_LoadState = AudioDataLoadState.Unloaded;
            return true;
        }

        /// <summary>Copies interleaved samples starting at a sample frame, wrapping round the clip's end.</summary>
        public bool GetData(float[] data, int offsetSamples) {
            if (data == null || m_Data.Length == 0) {
                return false;
            }
            int start = (offsetSamples % m_Samples + m_Samples) % m_Samples * m_Channels;
            for (int i = 0; i < data.Length; i++) {
                data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples) {
            if (data == null || m_Data.Length == 0) {
                return false;
            }
            if (offsetSamples < 0 || offsetSamples >= m_Samples) {
                throw new ArgumentException("AudioClip.SetData failed; invalid offsetSamples.");
            }
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++) {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }
    }

    public class AudioSource : Behaviour {
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private float m_SpatialBlend;
        private float m_PanStereo;
        private int m_Priority = 128;
        private float m_Time;
        private bool m_IsPlaying;
        private bool m_Paused;
        private AnimationCurve m_CustomRolloff;
        private AnimationCurve m_SpatialBlendCurve;
        private AnimationCurve m_ReverbZoneMixCurve;
        private AnimationCurve m_SpreadCurve;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }

        /// <summary>Whether Play was called (and not Stop since); clips are not run to their end here.</summary>
        public bool isPlaying { get { return m_IsPlaying && !m_Paused; } }
        public bool isVirtual { get { return false; } }

        /// <summary>Playback position in seconds, kept inside the clip.</summary>
        public float time {
            get { return m_Time; }
            set {
                float length = clip == null ? 0f : clip.length;
                m_Time = Mathf.Clamp(value, 0f, length);
            }
        }

        public int timeSamples {
            get { return clip == null ? 0 : (int)(m_Time * clip.frequency); }
            set { time = clip == null ? 0f : (float)value / clip.frequency; }
        }

        private bool CanPlay() {
            if (!isActiveAndEnabled) {
                Debug.LogWarning("Can not play a disabled audio source");
                return false;
            }
            return clip != null;
        }

        public void Play() {
            if (CanPlay()) {
                m_IsPlaying = true;
                m_Paused = false;
            }
        }

        public void Play(ulong delay) {
            Play();
        }

        public void PlayDelayed(float delay) {
            Play();
        }

        /// <summary>A one-shot does not change the source's own playback state.</summary>
        public void PlayOneShot(AudioClip clip) {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) {
            if (clip == null) {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled) {
                Debug.LogWarning("Can not play a disabled audio source");
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
        }

        public void Stop() {
            m_IsPlaying = false;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause() {
            if (m_IsPlaying) {
                m_Paused = true;
            }
        }

        public void UnPause() {
            m_Paused = false;
        }

        /// <summary>A custom curve as set, or the engine's default for that curve type.</summary>
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) {
            switch (type) {
                case AudioSourceCurveType.CustomRolloff:
                    return m_CustomRolloff ?? AnimationCurve.Linear(0f, 1f, 1f, 0f);
                case AudioSourceCurveType.SpatialBlend:
                    return m_SpatialBlendCurve ?? AnimationCurve.Linear(0f, m_SpatialBlend, 1f, m_SpatialBlend);
                case AudioSourceCurveType.ReverbZoneMix:
                    return m_ReverbZoneMixCurve ?? AnimationCurve.Linear(0f, reverbZoneMix, 1f, reverbZoneMix);
                default:
                    return m_SpreadCurve ?? AnimationCurve.Linear(0f, spread / 360f, 1f, spread / 360f);
            }
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) {
            switch (type) {
                case AudioSourceCurveType.CustomRolloff: m_CustomRolloff = curve; break;
                case AudioSourceCurveType.SpatialBlend: m_SpatialBlendCurve = curve; break;
                case AudioSourceCurveType.ReverbZoneMix: m_ReverbZoneMixCurve = curve; break;
                default: m_SpreadCurve = curve; break;
            }
        }

    }

    public class AudioListener : Behaviour {
        private static float s_Volume = 1f;

        public static float volume {
            get { return s_Volume; }
            set { s_Volume = Mathf.Clamp01(value); }
        }

        public static bool pause { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
    }
}
