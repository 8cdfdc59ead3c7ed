// Stand-in for UnityEngine's AudioSource, AudioListener, AudioClip and UnityEngine.Audio's
// AudioMixer and AudioMixerGroup (the Unity engine cannot be had here):
// sources keep their clip and settings (clamped as the engine clamps them) and whether Play or
// Stop was called last; mixers keep the parameter values set on them.
// No sound is produced and no clip runs to its end.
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
    }

    public class AudioMixerGroup : Object {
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

    public sealed class AudioClip : Object {
        private AudioClip() {
        }
    }

    public class AudioSource : Behaviour {
        private float m_Volume = 1f;
        private bool m_IsPlaying;
        private bool m_Paused;
        private AnimationCurve m_CustomRolloff;
        private AnimationCurve m_SpatialBlendCurve;
        private AnimationCurve m_ReverbZoneMixCurve;
        private AnimationCurve m_SpreadCurve;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        /// <summary>Whether Play was called (and not Stop since); clips are not run to their end here.</summary>
        public bool isPlaying { get { return m_IsPlaying && !m_Paused; } }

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

        public void Stop() {
            m_IsPlaying = false;
            m_Paused = false;
        }

        public void Pause() {
            if (m_IsPlaying) {
                m_Paused = true;
            }
        }

        /// <summary>A custom curve as set, or the engine's default for that curve type.</summary>
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) {
            switch (type) {
                case AudioSourceCurveType.CustomRolloff:
                    return m_CustomRolloff ?? AnimationCurve.Linear(0f, 1f, 1f, 0f);
                case AudioSourceCurveType.SpatialBlend:
                    return m_SpatialBlendCurve ?? AnimationCurve.Linear(0f, 0f, 1f, 0f);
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
    }
}
