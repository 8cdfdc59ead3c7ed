/*
 * Drives a multi-listener audio mixer inside the engine host and checks the volume it writes to
 * each source's AudioSource. The helpers place listeners and sources on the x axis, and every
 * source gets a min distance of 2 and a max of 10, so the expected volumes can be worked out by
 * hand. The mixer's results come from a job, so each fact steps frames until the expected values
 * appear and then asserts them; a timeout then fails with the value actually reached.
 */
using System;
using System.Threading;
using UnityEngine;
using VALTERO.Audio.MultiListenerEnvironmentAudio;
using Xunit;

namespace Tests.Packages
{
    public class AudioMultiListenerTests
    {
        /// <summary>
        /// A listen mask of -1 has every layer bit set, so the listener hears all layers by
        /// default.
        /// </summary>
        private static VirtualAudioListener Listener(float x, int listenMask = -1)
        {
            var go = new GameObject("Listener");
            go.transform.position = new Vector3(x, 0f, 0f);
            var listener = go.AddComponent<VirtualAudioListener>();
            listener.ListenToLayers = listenMask;
            return listener;
        }

        private static MultiListenerAudioSource Source(float x, AudioRolloffMode mode, float volume = 1f, int layer = 0)
        {
            var go = new GameObject("Source");
            go.layer = layer;
            go.transform.position = new Vector3(x, 0f, 0f);
            var audio = go.AddComponent<AudioSource>();
            audio.rolloffMode = mode;
            audio.minDistance = 2f;
            audio.maxDistance = 10f;
            var source = go.AddComponent<MultiListenerAudioSource>();
            source.Source = audio;
            // Volume is the component's own factor, multiplied into the rolloff result.
            source.Volume = volume;
            return source;
        }

        // The mixer's job runs on the job system's worker threads: frames until its results show
        // (or two seconds pass).
        private static void FramesUntil(Func<bool> applied)
        {
            // This loop runs at most 1000 frames with 2 ms sleeps. It asserts nothing itself; the
            // assertions after it report the failure.
            for (int i = 0; i < 1000 && !applied(); i++)
            {
                EngineHost.Step();
                Thread.Sleep(2);
            }
        }

        private static bool Near(MultiListenerAudioSource source, float volume)
        {
            // The 1e-3 tolerance matches the three-decimal precision of the assertions.
            return Math.Abs(source.Source.volume - volume) < 1e-3f;
        }

        [Fact]
        public void MixerSetsEachSourceVolumeFromItsNearestListener()
        {
            EngineHost.Reset();
            new GameObject("Mixer").AddComponent<VirtualMultiListenerMixer>();
            Listener(0f);
            Listener(10f);
            // The source at 4 is 4 from the listener at 0 and 6 from the one at 10; the nearest
            // wins, giving (10 − 4) / (10 − 2) = 0.75.
            var nearFirst = Source(4f, AudioRolloffMode.Linear);
            var nearSecond = Source(13f, AudioRolloffMode.Linear, 0.8f);

            FramesUntil(() => Near(nearFirst, 0.75f) && Near(nearSecond, 0.7f));

            // Linear from min 2 (full) to max 10 (silent): 4 m gives 0.75, 3 m gives 0.875 x 0.8.
            Assert.Equal(0.75f, nearFirst.Source.volume, 3);
            Assert.Equal(0.7f, nearSecond.Source.volume, 3);
        }

        [Fact]
        public void OnlyEnabledListenersThatHearTheLayerCountAndRemovedSourcesAreLeftAlone()
        {
            EngineHost.Reset();
            new GameObject("Mixer").AddComponent<VirtualMultiListenerMixer>();
            // For the layer-8 source at x = 1, the listener at 0 is deaf to its layer and the one
            // at 9 is disabled, so the listener at 6 decides: (10 − 5) / 8 = 0.625. The other
            // sources hear the listener at 0 from 1 m, inside the min distance, so at full volume.
            Listener(0f, ~(1 << 8));        // near, but deaf to layer 8
            var off = Listener(9f);
            off.enabled = false;
            Listener(6f);
            var onLayer8 = Source(1f, AudioRolloffMode.Linear, 1f, 8);
            var removed = Source(1f, AudioRolloffMode.Linear);
            var last = Source(1f, AudioRolloffMode.Linear);
            FramesUntil(() => Near(onLayer8, 0.625f) && Near(last, 1f));
            Assert.Equal(0.625f, onLayer8.Source.volume, 3);   // 5 m from the listener at 6
            Assert.Equal(1f, last.Source.volume, 3);           // 1 m from the one at 0

            // The disabled source's volume is set by hand to 0.5 and is later read back unchanged,
            // showing the mixer no longer writes to it.
            removed.enabled = false;
            removed.Source.volume = 0.5f;
            // At 9.5 the disabled listener at 9 still does not count, so the listener at 6 is
            // nearest at 3.5 m: (10 − 3.5) / 8 = 0.8125.
            last.transform.position = new Vector3(9.5f, 0f, 0f);
            FramesUntil(() => Near(last, 0.8125f));
            Assert.Equal(0.5f, removed.Source.volume, 3);
            Assert.Equal(0.8125f, last.Source.volume, 3);      // 3.5 m from the one at 6
            Assert.Equal(0.625f, onLayer8.Source.volume, 3);
        }

        [Fact]
        public void LogarithmicAndCustomRolloffFollowTheirCurves()
        {
            EngineHost.Reset();
            new GameObject("Mixer").AddComponent<VirtualMultiListenerMixer>();
            Listener(0f);
            var log = Source(8f, AudioRolloffMode.Logarithmic, 0.5f);
            var custom = Source(5f, AudioRolloffMode.Custom);
            // The custom curve is sampled at distance / max distance, 5 / 10 = 0.5; a line from 1
            // down to 0.2 gives 0.6 there.
            custom.Source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

            FramesUntil(() => Near(log, 0.125f) && Near(custom, 0.6f));

            Assert.Equal(0.125f, log.Source.volume, 3);   // min 2 / 8 m, x 0.5
            Assert.Equal(0.6f, custom.Source.volume, 3);  // curve at 5 / max 10
        }
    }
}
