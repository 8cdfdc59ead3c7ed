/*
 * Plays footstep sounds whenever the animator's "FootHeight" float crosses zero in either
 * direction. Awake builds one child audio source per clip under a "Footsteps" object, each wrapped
 * in a MultiListenerAudioSource. Step plays them in turn at a slightly random volume.
 */
using VALTERO.Audio.MultiListenerEnvironmentAudio;
using UnityEngine;
using UnityEngine.Audio;

namespace SportGamesCollection.Audio
{
    [RequireComponent(typeof(Animator))]
    public class FootstepSFX : MonoBehaviour
    {
        [HideInInspector, SerializeField]
        private Animator animator;

        public AudioClip[] FootstepSFXs;
        public AudioMixerGroup MixerGroup;
        private float prevFootHeight = 1f;
        private int footHeightParamId;

        private MultiListenerAudioSource[] audioSources;
        private int which;

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            var parent = new GameObject("Footsteps");
            parent.transform.parent = transform;

            audioSources = new MultiListenerAudioSource[FootstepSFXs.Length];
            for (int i = 0; i < FootstepSFXs.Length; i++)
            {
                var footsfx = new GameObject(gameObject.name + "Footstep" + i);
                footsfx.transform.parent = parent.transform;
                var source = footsfx.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.clip = FootstepSFXs[i];
                source.rolloffMode = AudioRolloffMode.Linear;
                // Linear rolloff: full volume within 5 units, silent at 100.
                source.minDistance = 5;
                source.maxDistance = 100;
                source.outputAudioMixerGroup = MixerGroup;
                var listener = footsfx.AddComponent<MultiListenerAudioSource>();
                listener.Source = source;
                audioSources[i] = listener;
            }

            footHeightParamId = Animator.StringToHash("FootHeight");
        }

        private void Update()
        {
            float curFootHeight = animator.GetFloat(footHeightParamId);

            // A crossing either way counts: 0.2 then -0.1 steps, and -0.1 then 0 steps.
            // prevFootHeight starts at 1, so a negative first reading also steps.
            if ((prevFootHeight >= 0f && curFootHeight < 0f) || (prevFootHeight < 0f && curFootHeight >= 0f))
            {
                Step();
            }

            prevFootHeight = curFootHeight;
        }

        public void Step()
        {
            audioSources[which].Volume = Random.Range(0.8f, 1f);
            audioSources[which].Source.Play();
            // Round-robin over the sources, so with three clips the order is 0, 1, 2, 0. The
            // volume, between 0.8 and 1, is set on the wrapper.
            which = (which + 1) % audioSources.Length;
        }

        private void OnValidate()
        {
            animator = GetComponent<Animator>();
        }
    }
}
