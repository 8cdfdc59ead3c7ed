/*
 * Exercises three static services whose state outlives a single test. Each test therefore resets
 * the engine host first and restores any static it changes in a finally block. The tweakables
 * provider maps names to static game members with typed get and set. The master loop calls its
 * registered updateables on variable and fixed frames. The version class builds a plain and an
 * extended name, with an optional suffix on the extended one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Parallelism;
using VALTERO.Tweaking;
using VALTERO.UpdateLoop;
using VALTERO.Versioning;
using Xunit;

namespace Tests.Libraries
{
    // 020 tweakables, 021 update loop, 022 versioning.
    public class MiscTests
    {
        [Fact]
        public void TweakablesProviderReadsAndSetsStaticFieldsAndPropertiesOfTheGame()
        {
            EngineHost.Reset();
            EngineHost.Step();
            var provider = new DirectTweakablesProvider();
            Assert.Contains("Jobs.Implementation", provider.TweakableNames);
            // An unknown name throws KeyNotFoundException instead of returning null.
            Assert.Throws<KeyNotFoundException>(() => provider.GetTweakable("No.Such.Item"));

            // The name differs from the member it reaches,
            // UpdateablesMasterLoop.EnableProfilerInstrumentation, a bool whose attribute labels
            // true as "Enabled".
            ITweakableValue field = provider.GetTweakable("Game.UpdateablesMasterLoop.Profiler Sample per Update");
            Assert.Equal(typeof(bool), field.ValueType);
            Assert.Equal("Enabled", ((TweakableItemBooleanAttribute)field.Attribute).TrueValue);
            try
            {
                field.SetValue(true);
                Assert.True(UpdateablesMasterLoop.EnableProfilerInstrumentation);
                // A value of the wrong type is refused and the old value stays.
                field.SetValue("yes");
                Assert.Equal(true, field.GetValue());
            }
            finally
            {
                // Restores the static so later tests start with instrumentation off.
                UpdateablesMasterLoop.EnableProfilerInstrumentation = false;
            }

            ITweakableValue implementation = provider.GetTweakable("Jobs.Implementation");
            try
            {
                // Setting this tweakable replaces the global instance: Synchronous gives a
                // SynchronousJobSystem, and setting Asynchronous back gives a JobSystem again.
                implementation.SetValue(GlobalJobSystem.JobSystemType.Synchronous);
                Assert.Equal(GlobalJobSystem.JobSystemType.Synchronous, implementation.GetValue());
                Assert.IsType<SynchronousJobSystem>(GlobalJobSystem.Instance);
            }
            finally
            {
                GlobalJobSystem.JobSystemImplementation = GlobalJobSystem.JobSystemType.Asynchronous;
            }
            Assert.IsType<JobSystem>(GlobalJobSystem.Instance);
        }

        /// <summary>
        /// Counts each call before it may throw, so the counts include the calls that failed.
        /// </summary>
        class Counter : IVariableFrameUpdateable, IFixedFrameUpdateable
        {
            public int Variable, Fixed;
            public bool Throw;
            public void VariableFrameUpdate() { Variable++; if (Throw) throw new InvalidOperationException("update failed"); }
            public void FixedFrameUpdate() { Fixed++; if (Throw) throw new InvalidOperationException("fixed update failed"); }
        }

        [Fact]
        public void UpdateablesMasterLoopCallsEachRegisteredUpdateableOnEveryFrame()
        {
            EngineHost.Reset();
            EngineHost.Step();
            Assert.NotNull(UpdateablesMasterLoop.Instance);
            // One engine step creates the loop's game object under this name.
            Assert.Equal("$UpdateablesMasterLoop", UpdateablesMasterLoop.Instance.gameObject.name);
            var failing = new Counter { Throw = true };
            var counter = new Counter();
            var exceptions = new List<string>();
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            // failing is added ahead of counter in both lists. Counter's updates then show that an
            // exception from one updateable does not stop the rest of the frame.
            UpdateablesMasterLoop.VariableFrameUpdateables.Add(failing);
            UpdateablesMasterLoop.FixedFrameUpdateables.Add(failing);
            UpdateablesMasterLoop.VariableFrameUpdateables.Add(counter);
            UpdateablesMasterLoop.FixedFrameUpdateables.Add(counter);
            Application.logMessageReceived += onLog;
            try
            {
                float fixedStep = Time.fixedDeltaTime;
                for (int i = 0; i < 3; i++)
                    EngineHost.Step(fixedStep * 2);
                Assert.Equal(3, counter.Variable);
                Assert.True(counter.Fixed >= 3);
                Assert.Equal(counter.Variable, failing.Variable);
                Assert.Equal(counter.Fixed, failing.Fixed);
                // Every failed call is logged as an exception: one for each variable and each
                // fixed update of failing.
                Assert.Equal(failing.Variable + failing.Fixed, exceptions.Count);

                // Removing counter from one list stops only that kind of update, so its Variable
                // count stays at 3.
                UpdateablesMasterLoop.VariableFrameUpdateables.Remove(counter);
                EngineHost.Step(fixedStep * 2);
                Assert.Equal(3, counter.Variable);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                // The lists are static, so the test's updateables are removed even when an
                // assertion fails.
                UpdateablesMasterLoop.VariableFrameUpdateables.Remove(failing);
                UpdateablesMasterLoop.FixedFrameUpdateables.Remove(failing);
                UpdateablesMasterLoop.VariableFrameUpdateables.Remove(counter);
                UpdateablesMasterLoop.FixedFrameUpdateables.Remove(counter);
            }
        }

        [Fact]
        public void GameVersionComesFromTheShippedResourceAndTakesTheSteamSuffix()
        {
            EngineHost.Reset();
            // Drops any cached values so the properties are read again after the reset.
            GameVersion.InvalidateCache();
            try
            {
                // Starts with no suffix, in case an earlier test left one.
                GameVersion.AdditionalSuffix = string.Empty;
                Assert.Equal("1.0.0 r0", GameVersion.VersionName);
                Assert.Equal(0u, GameVersion.Version);
                Assert.True(GameVersion.IsDevelopmentVersion);
                string plain = GameVersion.VersionNameExtended;
                // The extended name is the version name, a space and further text. The suffix is
                // appended to it after another space and leaves VersionName unchanged.
                Assert.StartsWith("1.0.0 r0 ", plain);
                GameVersion.SetSteamVersionSuffix();
                Assert.Equal(plain + " Steam", GameVersion.VersionNameExtended);
                Assert.Equal("1.0.0 r0", GameVersion.VersionName);
            }
            finally
            {
                GameVersion.AdditionalSuffix = string.Empty;
            }
        }
    }
}
