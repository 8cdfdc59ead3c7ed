/*
 * Keeps either menu or in-game music going by playing a random clip from the matching list
 * whenever its source is silent. Starting one kind stops the other. Update checks every frame, so
 * tracks chain one after another and the same clip can repeat.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace SportGamesCollection.Audio
{
    public class MusicManager : MonoBehaviour
    {
        public AudioMixer MainAudioMixer;
        public AudioSource MainMenuMusicSource;
        public AudioClip[] MainMenuMusicClips;
        public AudioSource IngameMusicSource;
        public AudioClip[] IngameMusicClips;

        /// <summary>
        /// Set while enabled and cleared on disable, so callers can find it null.
        /// </summary>
        public static MusicManager Instance;
        private bool playingMainMenuMusic;
        private bool playingIngameMusic;

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }

        public void StartMenuMusic()
        {
            // Only sets the flag; playback begins on the next Update.
            playingMainMenuMusic = true;

            if (playingIngameMusic)
            {
                StopIngameMusic();
            }
        }

        public void StopMenuMusic()
        {
            playingMainMenuMusic = false;
            MainMenuMusicSource.Stop();
        }

        public void StartIngameMusic()
        {
            playingIngameMusic = true;

            if (playingMainMenuMusic)
            {
                StopMenuMusic();
            }
        }

        public void StopIngameMusic()
        {
            playingIngameMusic = false;
            IngameMusicSource.Stop();
        }

        private void Update()
        {
            // Empty clip lists are skipped; the int overload of Random.Range excludes its upper
            // bound, so every index is valid.
            if (playingMainMenuMusic && !MainMenuMusicSource.isPlaying && MainMenuMusicClips.Length > 0)
            {
                MainMenuMusicSource.clip = MainMenuMusicClips[Random.Range(0, MainMenuMusicClips.Length)];
                MainMenuMusicSource.Play();
            }

            if (playingIngameMusic && !IngameMusicSource.isPlaying && IngameMusicClips.Length > 0)
            {
                IngameMusicSource.clip = IngameMusicClips[Random.Range(0, IngameMusicClips.Length)];
                IngameMusicSource.Play();
            }
        }
    }
}
