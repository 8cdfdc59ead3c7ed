/*
 * Tests for the cheat menu, driven through GUIHost, which records the labels drawn and replays
 * clicks by label. PackagesTestTweakables declares attributed static fields that the tweaking pane
 * finds, and two pane classes fail in different ways. OpenMenu resets the engine, the GUI recorder
 * and the tweakable values, adds the menu, queues the clicks and runs one OnGUI pass, in which the
 * clicks take effect.
 */
using System;
using System.Reflection;
using UnityEngine;
using VALTERO.CheatMenu;
using VALTERO.Tweaking;
using Xunit;

namespace Tests.Packages
{
    public enum PackagesTestMode { Quiet, Noisy }

    /// <summary>
    /// The byte base type checks that enum writing is not limited to int enums.
    /// </summary>
    public enum PackagesTestSize : byte { Small, Large }

    // Tweakables of this test assembly: the tweaking pane finds them as it finds the game's.
    public static class PackagesTestTweakables
    {
        [TweakableItemBoolean("Packages Test.Loud", DefaultBooleanNames.YesNo)]
        public static bool Loud;

        /// <summary>
        /// Hidden while Loud is false; once shown, its value is clamped to 0..1, so the 3 set by
        /// OpenMenu becomes 1.
        /// </summary>
        [TweakableItemFloat("Packages Test.Volume", DependsOnFlag = "Packages Test.Loud")]
        public static float Volume;

        [TweakableItemInteger("Packages Test.Count", Max = 5)]
        public static int Count;

        [TweakableItemEnumeration("Packages Test.Mode")]
        public static PackagesTestMode Mode;

        [TweakableItemEnumeration("Packages Test.Size")]
        public static PackagesTestSize Size;

        [TweakableItemDisplay("Packages Test.Label")]
        public static string Label = "shown";

        /// <summary>
        /// Stays null, so it checks that a missing value is drawn as an empty label.
        /// </summary>
        [TweakableItemDisplay("Packages Test.Unset")]
        public static string Unset;
    }

    // Panes of this test assembly that fail: one cannot be made, one cannot tell if it applies.
    public class PackagesBrokenPane : ICheatMenuPane
    {
        /// <summary>
        /// The constructor always throws, so the menu can never create this pane.
        /// </summary>
        public PackagesBrokenPane() { throw new InvalidOperationException("no pane"); }
        public string Name { get { return "Broken"; } }
        public bool IsApplicable { get { return true; } }
        public void OnOpen() { }
        public void OnClose() { }
        public void OnGUI() { }
    }

    public class PackagesUnsurePane : ICheatMenuPane
    {
        /// <summary>
        /// Static, so the test resets it before the menu runs.
        /// </summary>
        public static bool Drawn;
        public string Name { get { return "Unsure"; } }
        /// <summary>
        /// Throws on every read, so the menu cannot tell whether to show this pane.
        /// </summary>
        public bool IsApplicable { get { throw new InvalidOperationException("unsure"); } }
        public void OnOpen() { }
        public void OnClose() { }
        public void OnGUI() { Drawn = true; }
    }

    public class CheatMenuTests
    {
        private static GameObject OpenMenu(params string[] clicks)
        {
            EngineHost.Reset();
            GUIHost.Clear();
            // Statics keep their values across tests, so each run starts from known values; Count
            // 9 and Volume 3 lie outside their ranges so the clamping shows.
            PackagesTestTweakables.Loud = false;
            PackagesTestTweakables.Volume = 3f;
            PackagesTestTweakables.Count = 9;
            PackagesTestTweakables.Mode = PackagesTestMode.Quiet;
            PackagesTestTweakables.Size = PackagesTestSize.Small;
            var go = new GameObject("$CheatMenu");
            go.AddComponent<CheatMenu>();
            foreach (string click in clicks)
                GUIHost.Click(click);
            go.SendMessage("OnGUI");
            return go;
        }

        [Fact]
        public void TweakingPaneFoundByReflectionReadsAndSetsATweakable()
        {
            // Clicks follow the menu path, pane then tree nodes down to the Loud toggle.
            var menu = OpenMenu("General Tweaking", "Root", "Packages Test", "Packages Test.Loud");
            Assert.True(PackagesTestTweakables.Loud);

            // Clears the recorded labels so the second pass shows the state after the toggle.
            GUIHost.Clear();
            menu.SendMessage("OnGUI");
            Assert.Contains("Yes", GUIHost.Labels);
        }

        [Fact]
        public void TweakingOptionsClampHideOnTheirFlagAndWriteEnumMembers()
        {
            var menu = OpenMenu("General Tweaking", "Root", "Packages Test");
            Assert.Equal(5, PackagesTestTweakables.Count);      // clamped to its range
            Assert.Equal(3f, PackagesTestTweakables.Volume);    // hidden while Loud is off
            Assert.Contains("shown", GUIHost.Labels);
            // The label drawn right after a display item's name is its value.
            Assert.Equal("", GUIHost.Labels[GUIHost.Labels.IndexOf("Packages Test.Unset") + 1]);   // unset shows empty

            GUIHost.Click("Packages Test.Loud");
            GUIHost.Click("Noisy");
            GUIHost.Click("Large");
            // The clicks above act during this pass.
            menu.SendMessage("OnGUI");
            Assert.Equal(1f, PackagesTestTweakables.Volume);    // shown now, clamped to 0..1
            Assert.Equal(PackagesTestMode.Noisy, PackagesTestTweakables.Mode);
            Assert.Equal(PackagesTestSize.Large, PackagesTestTweakables.Size);  // a byte enum too
        }

        [Fact]
        public void APaneThatCannotBeMadeShowsItsErrorAndOneThatThrowsIsLeftOut()
        {
            PackagesUnsurePane.Drawn = false;
            OpenMenu("Unsure", "PackagesBrokenPane");

            // The message of an empty TargetInvocationException gives the default text without
            // writing it into the test.
            Assert.Contains(new TargetInvocationException(null).Message, GUIHost.Labels);
            Assert.False(PackagesUnsurePane.Drawn);
        }
    }
}
