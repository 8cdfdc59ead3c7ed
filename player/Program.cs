using System;
using SportGamesCollection;
using UnityEngine;

namespace GamePlayer
{
    /// <summary>
    /// Does the Unity player's part and no more: creates what the game's first scenes hold, with
    /// their serialized fields set as loading the scene would, and runs frames until the game quits
    /// or the frame limit is reached. The game's log goes to the console.
    /// </summary>
    public static class Program
    {
        public const string ApplicationScenePath = "Assets/Scenes/Application.unity";
        public const string StartUpScenePath = "Assets/Scenes/StartUp.unity";
        public const int MaxFrames = 60 * 60 * 5;

        public static int Main(string[] args)
        {
            LoadFirstScene();
            int frames = EngineHost.Run(MaxFrames);
            Console.WriteLine("Player: {0} frames, {1}", frames, EngineHost.QuitRequested ? "the game quit" : "frame limit reached");
            // The game's worker threads end with the process, as in the Unity player.
            Environment.Exit(EngineHost.QuitRequested ? 0 : 1);
            return 0;
        }

        /// <summary>
        /// The boot scene holds ApplicationBoot; the application scene it loads holds
        /// ApplicationStartup with its Steam settings.
        /// </summary>
        public static void LoadFirstScene()
        {
            EngineHost.SetSceneContent(ApplicationScenePath, scene =>
            {
                var startup = new GameObject("ApplicationStartup");
                startup.SetActive(false);
                JsonUtility.FromJsonOverwrite("{\"StartUpScene\":{\"scenePath\":\"" + StartUpScenePath + "\"}}", startup.AddComponent<ApplicationStartup>());
                JsonUtility.FromJsonOverwrite("{\"SteamConfiguration\":{\"UsesSteamCloud\":true}}", startup.AddComponent<ApplicationStartupDataSteam>());
                startup.SetActive(true);
            });

            var boot = new GameObject("ApplicationBoot");
            boot.SetActive(false);
            JsonUtility.FromJsonOverwrite("{\"FirstApplicationScene\":{\"scenePath\":\"" + ApplicationScenePath + "\"}}", boot.AddComponent<ApplicationBoot>());
            boot.SetActive(true);
        }
    }
}
