/*
 * Plays the assigned audio source when any collider enters this trigger, if a source is assigned.
 */
using UnityEngine;

namespace SportGamesCollection.Audio
{
    public class OnTriggerPlayAudio : MonoBehaviour
    {
        public AudioSource AudioSource;

        private void OnTriggerEnter(Collider col)
        {
            if (AudioSource)
            {
                AudioSource.Play();
            }
        }
    }
}
