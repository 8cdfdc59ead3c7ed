using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection.UI;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A fresh start for each test: the engine reset; its random numbers seeded alike whatever ran
    /// before (the game draws handover times, variants and reactions from them); and the loading
    /// requests that an earlier test's game left open (its session cut short behind the Steam
    /// check) closed, since the game keeps them in a static list as a Unity player would for its
    /// whole run.
    /// </summary>
    public static class Fresh
    {
        public static void Start()
        {
            EngineHost.Reset();
            Random.InitState(0);
            var openLoads = (List<string>)typeof(LoadingScreen)
                .GetField("loadingTags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            openLoads.Clear();
        }
    }
}
