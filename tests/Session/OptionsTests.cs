/*
 * Opens the options menu, sets the music and effects sliders, and checks that music reaches
 * AudioOptions at once and effects reach the profile after leaving the menu. A second session on
 * the same cloud folder then checks that AudioOptions comes back with both values.
 */
using SportGamesCollection.Audio;
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using UnityEngine;
using Xunit;

namespace Tests.Session
{
    // 006 options menu: AudioOptions between the sliders, the mixer and the profile.
    public class OptionsTests
    {
        [Fact]
        public void VolumesSetInTheOptionsMenuAreSavedAndComeBackInTheNextSession()
        {
            string folder = SessionHost.NewCloudFolder();
            try
            {
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                SessionHost.Rewired(1);
                SessionHost.UiScene();
                SessionHost.SplashScene();
                var session = SessionHost.Start();
                SessionHost.UntilStarted();
                SessionHost.ToMainMenu();

                UIController.Instance.MainMenu.OnOptions();
                SessionHost.StepFor(2.5f);
                var options = UIController.Instance.OptionsMenu;
                Assert.True(options.Root.activeSelf);
                // A new player's music volume starts at 1. The 3 means three decimal places.
                Assert.Equal(1f, options.MusicSlider.value, 3);
                options.MusicSlider.value = 0.5f;
                options.EffectsSlider.value = 0.25f;
                // Music reaches AudioOptions while the menu is still open.
                Assert.Equal(0.5f, AudioOptions.Instance.GetMusicVolume(), 3);
                options.GoBack();
                SessionHost.StepFor(4f);
                Assert.False(options.Root.activeSelf);
                Assert.True(UIController.Instance.MainMenu.Root.activeSelf);
                // After the menu is left and four seconds pass, the effects volume is in the
                // current profile.
                Assert.Equal(0.25f, ((SportGamesCollection.Profile.Profile)ProfileManager.Instance.CurrentProfile).SfxVolume, 3);

                // A second session on the same folder, started without the UI and splash scenes.
                // Both volumes must come back from what the first session stored.
                Fresh.Start();
                SessionHost.SteamWithCloud(folder);
                SessionHost.Start();
                SessionHost.UntilStarted();
                Assert.Equal(0.5f, AudioOptions.Instance.GetMusicVolume(), 3);
                Assert.Equal(0.25f, AudioOptions.Instance.GetSFXVolume(), 3);
            }
            finally
            {
                SessionHost.SteamGone(folder);
                Rewired.ReInputHost.Reset();
            }
        }
    }
}
