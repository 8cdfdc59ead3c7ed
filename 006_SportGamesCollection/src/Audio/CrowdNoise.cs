using UnityEngine;

namespace SportGamesCollection.Audio
{
    /// <summary>
    /// This triggers crowd reactions for live-events (which are only used in Boat Race).
    /// 
    /// The way this works is that the crowd cheering/booing sounds are looping background (crowd_idle) audio tracks,
    /// so normally they are all playing. This class mixes the volume levels to increase or decrease the various tracks.
    /// 
    /// The acknowledgement noise is supposed to be a polite reaction that is not really excited or unhappy.
    /// 
    /// TriggerRelative triggers a change from -1 (unhappy) to 0 (neutral) or 1 (happy).
    /// 
    /// The other triggers are shortcuts for cheering (TriggerCheer), booing (TriggerFrown) or random reaction
    /// (TriggerRandom).
    /// 
    /// N.B. There is only one crowd reaction / one set of crowd reaction sounds for the whole team. It's not tied to the
    /// individual player that actually triggers it.
    /// </summary>
    public class CrowdNoise : MonoBehaviour
    {
        public AudioSource Noise;
        public AudioSource Cheer;
        public AudioSource Acknowledgement;
        public AudioSource Frown;
        public bool EnableCrowd;
        
        
        private float noiseLevel;
        private float cheerParticipation;
        private float acknowledgementParticipation;
        private float frownParticipation;

        public static CrowdNoise Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            noiseLevel = 0;
            // Runs once at once so the volumes start at 0 rather than at the AudioSource defaults.
            Update();
        }

        /// <summary>
        /// Intensity is clamped to -1..1. At 1, only cheer and full acknowledgement play. At 0,
        /// there is half acknowledgement only. At -1, only frown plays. At 0.25, cheer is 0.25,
        /// acknowledgement 0.75 and frown 0. All three clips restart, and their mix is set by
        /// volume alone.
        /// </summary>
        public void TriggerRelative(float intensity)
        {
            intensity = Mathf.Clamp(intensity, -1f, 1f);
            cheerParticipation = Mathf.InverseLerp(0, 1f, intensity);
            acknowledgementParticipation = Mathf.InverseLerp(-0.5f, 0.5f, intensity);
            frownParticipation = Mathf.InverseLerp(0, -1f, intensity);
            UpdateVolumeLevels();
            Cheer.Play();
            Acknowledgement.Play();
            Frown.Play();
        }

        [ContextMenu("Cheer")]
        public void TriggerCheer()
        {
            TriggerRelative(1f);
        }
        
        [ContextMenu("Frown")]
        public void TriggerFrown()
        {
            TriggerRelative(-1f);
        }

        [ContextMenu("Random")]
        public void TriggerRandom()
        {
            TriggerRelative(Random.Range(-1f, 1f));
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private void Update()
        {
            // How far are we from the desired noise balance? 1 for full noise or zero for no noise
            float target = EnableCrowd ? 1f : 0f;

            // Slowly move towards the target.
            noiseLevel = Mathf.MoveTowards(noiseLevel, target, Time.deltaTime * 2f);
            UpdateVolumeLevels();
        }

        private void UpdateVolumeLevels()
        {
            Noise.volume = noiseLevel;
            // Each reaction track is scaled by the overall crowd level, so nothing is heard while
            // the crowd is disabled.
            Cheer.volume = noiseLevel * cheerParticipation;
            Acknowledgement.volume = noiseLevel * acknowledgementParticipation;
            Frown.volume = noiseLevel * frownParticipation;
        }
    }
}
