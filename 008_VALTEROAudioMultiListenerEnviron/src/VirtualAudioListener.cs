/*
 * Adds each enabled listener to the mixer's shared listener list and removes it on disable, so
 * distances are measured only to enabled listeners.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALTERO.Audio.MultiListenerEnvironmentAudio
{
    [DisallowMultipleComponent]
    public class VirtualAudioListener : MonoBehaviour
    {
        public LayerMask ListenToLayers = -1;

        private void OnEnable()
        {
            VirtualMultiListenerMixer.AllVirtualListeners.Add(this);
        }

        private void OnDisable()
        {
            VirtualMultiListenerMixer.AllVirtualListeners.Remove(this);
        }
    }
}
