/*
 * Unit tests for four puzzle-logic mechanics, run with hand-built configurations and no scene.
 * They cover single-button smashing, two-button alternation, the moving target and the timed hit.
 * Each test feeds TickInput delta times to Update, registers presses between calls, and reads
 * CurrentState. The delta times are chosen just over whole tick multiples so that the number of
 * ticks run is exact.
 */
using System;
using SportGamesCollection.PuzzleLogic;
using Xunit;

namespace Tests.Disciplines.Running
{
    public class PuzzleLogicTests
    {
        /// <summary>
        /// Counts the per-tick calls the smashing logic makes on its dependable.
        /// </summary>
        private class TickCounter : ButtonSmashing.IDependable
        {
            public int Ticks;
            public void Update(double tick, ButtonSmashing.State state) { Ticks++; }
        }

        /// <summary>
        /// Tick 0.05 s and an expected rate of 5 presses per second, one press every 0.2 s.
        /// </summary>
        private static readonly ButtonSmashing.Configuration Smash = new ButtonSmashing.Configuration
            { TickLength = 0.05, ExpectedRequency = 5, IntensityScale = 1, FrequencyPullUpDeclineFactor = 0.2, FrequencySmoothingChangeFactor = 0.5 };

        [Fact]
        public void ButtonSmashingIntensityFollowsThePressRateAndDecays()
        {
            var smashing = new ButtonSmashing(Smash);
            var counter = new TickCounter();
            // Ticks run in whole steps, the rest carries over: 0.12 s gives two ticks, then 0.04 s one more.
            smashing.Update(new ButtonSmashing.TickInput { DeltaTime = 0.12, Dependable = counter });
            // 0.12 s holds two 0.05 s ticks and leaves 0.02 s, and 0.02 + 0.04 = 0.06 s holds one
            // more.
            Assert.Equal(2, counter.Ticks);
            smashing.Update(new ButtonSmashing.TickInput { DeltaTime = 0.04, Dependable = counter });
            Assert.Equal(3, counter.Ticks);

            // Pressing at the expected rate (every 0.2 s) settles near intensity 0.5.
            for (int tick = 0; tick < 200; tick++)
            {
                // A press every fourth tick of 0.05 s is the expected 0.2 s rate. The extra 0.0001
                // s per update adds up to only 0.02 s over 200 updates, so no extra tick runs.
                if (tick % 4 == 0) smashing.RegisterPress();
                smashing.Update(new ButtonSmashing.TickInput { DeltaTime = 0.0501 });
            }
            Assert.InRange(smashing.CurrentState.Intensity, 0.4, 0.55);
            // With no presses for 200 ticks, intensity falls below 0.01.
            for (int tick = 0; tick < 200; tick++) smashing.Update(new ButtonSmashing.TickInput { DeltaTime = 0.0501 });
            Assert.True(smashing.CurrentState.Intensity < 0.01);
        }

        [Fact]
        public void FrequencySmashingCountsOnlyAlternatingButtons()
        {
            var config = new FrequencyButtonsSmashing.Configuration
                { TickLength = 0.05, ExpectedRequency = 5, IntensityScale = 1, FrequencyPullUpDeclineFactor = 0.2, FrequencySmoothingChangeFactor = 0.5 };
            var alternating = new FrequencyButtonsSmashing(config);
            var repeating = new FrequencyButtonsSmashing(config);
            for (int tick = 0; tick < 100; tick++)
            {
                // Both instances press every fourth tick. alternating switches between button 1
                // (every eighth tick) and button 2, while repeating always presses button 1.
                if (tick % 4 == 0)
                {
                    if (tick % 8 == 0) alternating.RegisterPressButton1(); else alternating.RegisterPressButton2();
                    repeating.RegisterPressButton1();
                }
                alternating.Update(new FrequencyButtonsSmashing.TickInput { DeltaTime = 0.0501 });
                repeating.Update(new FrequencyButtonsSmashing.TickInput { DeltaTime = 0.0501 });
            }
            Assert.InRange(alternating.CurrentState.Intensity, 0.4, 0.55);
            Assert.False(alternating.CurrentState.WrongButtonPressed);
            // Only the very first press of the same button counts; the rest are wrong presses.
            Assert.True(repeating.CurrentState.WrongButtonPressed);
            Assert.True(repeating.CurrentState.Intensity < 0.01);
        }

        [Fact]
        public void MovingTargetIsPushedByForceAndClampedToItsLimit()
        {
            var config = new HitMovingTarget.Configuration
            {
                HorizontalNoise = new[] { new HitMovingTarget.Configuration.NoiseLayer { TimeScale = 1, Amplitude = 0.5f } },
                VerticalNoise = new HitMovingTarget.Configuration.NoiseLayer[0],
                CursorLimit = 1, TickLength = 0.02
            };
            var target = new HitMovingTarget(config, 0);
            // Runs to just past t = π/2, where sin t ≈ 1, so the horizontal cursor is near 0.5.
            target.Update(new HitMovingTarget.TickInput { DeltaTime = Math.PI / 2 + 0.01 });
            // Noise alone: sin(t) * 0.5, with no vertical layer the cursor stays at 0.
            Assert.Equal(0.5, target.CurrentState.CursorPositionX, 2);
            Assert.Equal(0, target.CurrentState.CursorPositionY);
            // Sixty seconds under force: the horizontal cursor ends pinned at its limit of 1, and
            // the vertical one settles at -0.5, within the limit.
            for (int i = 0; i < 60; i++)
                target.Update(new HitMovingTarget.TickInput { DeltaTime = 1, CursorForceHorizontal = 5, CursorForceVertical = -0.5 });
            Assert.Equal(1, target.CurrentState.CursorPositionX);
            Assert.Equal(-0.5, target.CurrentState.CursorPositionY, 2);
        }

        [Fact]
        public void TimedHitSweepsAsTriangleOrCosine()
        {
            // Rectification 1 gives the triangle sweep and 0 the cosine sweep.
            var triangle = new PredictableTimedHit(new PredictableTimedHit.Configuration { TickLength = 0.05, Rectification = 1 }, 0);
            var cosine = new PredictableTimedHit(new PredictableTimedHit.Configuration { TickLength = 0.05, Rectification = 0 }, 0);
            triangle.Update(new PredictableTimedHit.TickInput { DeltaTime = 0.2501 });
            cosine.Update(new PredictableTimedHit.TickInput { DeltaTime = 0.2501 });
            // At t = 0.25 the triangle reads 0.25 and the cosine 0.5 − 0.5·cos(π/4) ≈ 0.146.
            Assert.Equal(0.25, triangle.CurrentState.CursorPosition, 6);
            Assert.Equal(0.5 - 0.5 * Math.Cos(Math.PI / 4), cosine.CurrentState.CursorPosition, 6);
            // Peak at time 1, back to 0 at time 2.
            triangle.Update(new PredictableTimedHit.TickInput { DeltaTime = 0.75 });
            Assert.Equal(1, triangle.CurrentState.CursorPosition, 6);
            // One more second reaches t = 2 and the cursor is back at 0.
            triangle.Update(new PredictableTimedHit.TickInput { DeltaTime = 1 });
            Assert.Equal(0, triangle.CurrentState.CursorPosition, 6);
        }
    }
}
