// Stand-in for the part of the Unity player that drives the engine (the Unity engine cannot be had
// here): the one entry the host (the player/ program, a test) uses to run frames. Step runs one
// frame (the first one after start or Reset first runs the [RuntimeInitializeOnLoadMethod] methods
// of the loaded script assemblies); Run steps until Application.Quit was called or a frame limit;
// Reset destroys every object and clears PlayerPrefs, time, scenes and the quit flag.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class EngineHost {
        public const float DefaultDeltaTime = 1f / 60f;

        // Runs one frame that advances the clocks by deltaTime seconds (unscaled).
        public static void Step(float deltaTime = DefaultDeltaTime) {
            CoreLoop.Step(deltaTime);
        }

        // Steps frames until Application.Quit was called (and not cancelled by wantsToQuit) or
        // maxFrames frames have run; returns the number of frames run.
        public static int Run(int maxFrames, float deltaTime = DefaultDeltaTime) {
            int frames = 0;
            while (frames < maxFrames) {
                if (CoreLoop.QuitRequested) {
                    if (!CoreLoop.QuitHandled) {
                        CoreLoop.HandleQuit();
                    }
                    if (CoreLoop.QuitRequested) {
                        break;
                    }
                }
                CoreLoop.Step(deltaTime);
                frames++;
                if (CoreLoop.QuitRequested) {
                    break;
                }
            }
            return frames;
        }

        // True once Application.Quit has been called (until Reset).
        public static bool QuitRequested {
            get { return CoreLoop.QuitRequested; }
        }

        // Destroys every game object (OnDisable/OnDestroy are sent) and ScriptableObject, stops all
        // coroutines and clears the queues, PlayerPrefs, Time, the scenes (back to the one initial
        // scene, with no registered content) and the quit flag. Assets such as meshes and textures
        // are left alone. The next Step runs the [RuntimeInitializeOnLoadMethod] methods again.
        public static void Reset() {
            CoreLoop.Reset();
        }

        // What loading a scene builds, since the game's scenes are not here: build runs when the
        // scene named (by name, by path, or by path without ".unity") finishes loading, and the game
        // objects it creates go into that scene. Null removes it. Reset forgets them all.
        public static void SetSceneContent(string sceneNameOrPath, Action<Scene> build) {
            if (string.IsNullOrEmpty(sceneNameOrPath)) {
                throw new ArgumentException("A scene name or path is needed.", "sceneNameOrPath");
            }
            CoreScenes.SetContent(sceneNameOrPath, build);
        }
    }
}
