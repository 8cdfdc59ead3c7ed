/*
 * Gives animation events a method that plays a one-shot clip on this object's required
 * AudioSource. OnValidate stores the source in the editor; Awake fetches it only if that reference
 * is empty.
 */
using UnityEngine;

namespace SportGamesCollection.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class TriggerAudioFromAnimation : MonoBehaviour
    {
        [HideInInspector, SerializeField]
        private AudioSource audioSource;

        private void Awake()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
        }

        public void AudioPlayOneShot(AudioClip c)
        {
            audioSource.PlayOneShot(c);
        }

        private void OnValidate()
        {
            audioSource = GetComponent<AudioSource>();
        }
    }
}
