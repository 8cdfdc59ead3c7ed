/*
 * Keeps the "Music", "SFX" and "GameSFX" exposed mixer parameters in step with the current
 * profile. Callers pass linear 0..1 volumes, which AudioHelper turns into decibels. Load and save
 * are coroutines that wait until ProfileManager has a current profile. Instance is set only while
 * this component is enabled.
 */
using System.Collections;
using SportGamesCollection.Profile;
using UnityEngine;
using UnityEngine.Audio;

namespace SportGamesCollection.Audio
{
    public class AudioOptions : MonoBehaviour
    {
        public static AudioOptions Instance;
        public AudioMixer MainAudioMixer;
        
        private const int SaveDataSize = 16384;
        private float lastGameSFXVolume;

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }

        /// <summary>
        /// Reads decibels back as linear gain, so a level set to 0 (stored as -80 dB) reads back as
        /// 0.0001.
        /// </summary>
        public float GetMusicVolume()
        {
            float vol = 0f;
            MainAudioMixer.GetFloat("Music", out vol);
            return AudioHelper.DbToLinear(vol);
        }

        public void SetMusicVolume(float vol)
        {
            MainAudioMixer.SetFloat("Music", AudioHelper.LinearToDb(vol));
        }

        public float GetSFXVolume()
        {
            float vol = 0f;
            MainAudioMixer.GetFloat("SFX", out vol);
            return AudioHelper.DbToLinear(vol);
        }

        public void SetSFXVolume(float vol)
        {
            MainAudioMixer.SetFloat("SFX", AudioHelper.LinearToDb(vol));
        }

        public void ResetVolume()
        {
            SetDefaultVolumes();
            // Defaults go into the mixer first, because the save routine copies the mixer values
            // into the profile.
            SaveAudioOptions();
        }

        private IEnumerator LoadAudioSettingsRoutine()
        {
            while (ProfileManager.Instance == null || ProfileManager.Instance.CurrentProfile == null)
                yield return null;
            
            Profile.Profile profile = (Profile.Profile) ProfileManager.Instance.CurrentProfile;
            
            SetMusicVolume(profile.MusicVolume);
            SetSFXVolume(profile.SfxVolume);
        }

        public void LoadAudioOptions()
        {
            StartCoroutine(LoadAudioSettingsRoutine());
        }

        private void SetDefaultVolumes()
        {
            SetMusicVolume(1f);
            SetSFXVolume(1f);
        }

        private IEnumerator SaveAudioSettingsRoutine()
        {
            while (ProfileManager.Instance == null || ProfileManager.Instance.CurrentProfile == null)
                yield return null;
            
            Profile.Profile profile = (Profile.Profile) ProfileManager.Instance.CurrentProfile;
            profile.MusicVolume = GetMusicVolume();
            profile.SfxVolume = GetSFXVolume();
            // The coroutine finishes only after the profile save it waits on.
            yield return ProfileManager.Instance.EnsureProfileSaved(0);
        }

        public void SaveAudioOptions()
        {
            StartCoroutine(SaveAudioSettingsRoutine());
        }

        public void MuteSFX()
        {
            SetSFXVolume(0f);
        }

        public void UnMuteSFX()
        {
            // Restores the volume saved in the profile, not the level the mixer had before
            // MuteSFX.
            var profile = (SportGamesCollection.Profile.Profile)ProfileManager.Instance.CurrentProfile;
            SetSFXVolume(profile.SfxVolume);
        }

        public void MuteGameSFX()
        {
            // The current decibel level is kept for UnMuteGameSFX; a second mute in a row stores
            // -80 instead.
            MainAudioMixer.GetFloat("GameSFX", out this.lastGameSFXVolume);
            MainAudioMixer.SetFloat("GameSFX", -80f);
        }

        public void UnMuteGameSFX()
        {
            MainAudioMixer.SetFloat("GameSFX", this.lastGameSFXVolume);
        }
    }
}
