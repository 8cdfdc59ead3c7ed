using UnityEngine;

namespace VALTERO.Audio.MultiListenerEnvironmentAudio
{
    /// <summary>
    /// An audio source whose volume the VirtualMultiListenerMixer sets each frame from the nearest
    /// virtual listener that hears its layer, scaled by Volume.
    /// </summary>
    [DisallowMultipleComponent]
    public class MultiListenerAudioSource : MonoBehaviour
    {
        public AudioSource Source;

        /// <summary>
        /// The source's own loudness, multiplied with the distance rolloff the mixer computes.
        /// </summary>
        public float Volume = 1.0f;

        private void OnEnable()
        {
            // As with VirtualAudioListener, only enabled sources take part in the next job
            // snapshot.
            VirtualMultiListenerMixer.AllAudioSources.Add(this);
        }

        private void OnDisable()
        {
            VirtualMultiListenerMixer.AllAudioSources.Remove(this);
        }
    }
}
