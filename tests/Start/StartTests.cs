/*
 * Checks the boot chain with no platform set. Loading the first scene and running up to MaxFrames
 * must end in a quit request before the limit, leave a SteamPlatform installed, and log the
 * resolution check and the start of Steam initialisation, but never Steamworks being initialised.
 */
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Platform;
using VALTERO.Steam;
using Xunit;

namespace Tests.Start
{
    public class StartTests
    {
        [Fact]
        public void TheBootChainQuitsAtTheSteamCheck()
        {
            Fresh.Start();
            CurrentPlatform.Instance = null;
            var log = new List<string>();
            // Every message type is collected, not only warnings and errors.
            Application.LogCallback collect = (message, stackTrace, type) => log.Add(message);
            Application.logMessageReceived += collect;
            try
            {
                GamePlayer.Program.LoadFirstScene();
                int frames = EngineHost.Run(GamePlayer.Program.MaxFrames);

                Assert.True(EngineHost.QuitRequested);
                Assert.True(frames < GamePlayer.Program.MaxFrames);
                Assert.IsType<SteamPlatform>(CurrentPlatform.Instance);
                Assert.Contains(log, line => line.StartsWith("Check resolution"));
                Assert.Contains(log, line => line.Contains("Beginning initialization of steam platform"));
                Assert.DoesNotContain(log, line => line.Contains("Steamworks initialized"));
            }
            finally
            {
                // The handler is removed so that later tests do not add to this list.
                Application.logMessageReceived -= collect;
            }
        }
    }
}
