/*
 * Exposes an FPS overlay's enabled flag and opacity as static tweakable settings, forwarded to the
 * most recently enabled activator; with no activator set, reads give false or 0 and writes are
 * ignored.
 */
using UnityEngine;
using VALTERO.Benchmark.UI;
using VALTERO.Tweaking;

namespace SportGamesCollection.CheatMenu
{
    public class FPSMeterActivator : MonoBehaviour
    {
        public FPSOverlay FPS;

        private static FPSMeterActivator Activator;

        [TweakableItemBoolean("FPS Overlay.Enabled", DefaultBooleanNames.EnabledDisabled)]
        public static bool Enabled
        {
            get => Activator != null && Activator.FPS.enabled;
            set
            {
                if (Activator != null)
                {
                    Activator.FPS.enabled = value;
                }
            }
        }

        [TweakableItemFloat("FPS Overlay.Opacity", Min = 0, Max = 1, DependsOnFlag = "FPS Overlay.Enabled")]
        public static float Opacity
        {
            get => Activator != null ? Activator.FPS.Configuration.Opacity / 255f : 0;
            set
            {
                if (Activator != null)
                {
                    // Opacity is stored as a byte from 0 to 255 and shown as 0 to 1; the cast
                    // truncates, so 0.5 stores 127 and reads back as about 0.498.
                    Activator.FPS.Configuration.Opacity = (byte)(value * 255);
                }
            }
        }

        public void OnEnable()
        {
            Activator = this;
        }

        public void OnDisable()
        {
            Activator = null;
        }
    }
}
