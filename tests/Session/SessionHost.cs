using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.Menus;
using SportGamesCollection.UI.RewiredExt;
using UnityEngine.UI;
using SportGamesCollection;
using SportGamesCollection.Audio;
using UnityEngine;
using UnityEngine.Audio;
using VALTERO.Tools;
using Xunit;

namespace Tests.Session
{
    // The persistent objects of the game's start-up scene, as that scene holds them.
    internal static class SessionHost
    {
        internal static LightweightSerializableSceneReference Scene(string path)
        {
            object reference = default(LightweightSerializableSceneReference);
            typeof(LightweightSerializableSceneReference).GetField("scenePath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(reference, path);
            return (LightweightSerializableSceneReference)reference;
        }

        internal static readonly List<GameObject> UiRoots = new List<GameObject>();

        // The Rewired Input Manager's players and the actions the game defines.
        internal static void Rewired(int gamePlayers)
        {
            ReInputHost.Initialize(gamePlayers);
            foreach (FieldInfo f in typeof(SportGamesCollection.RewiredConsts.Action).GetFields())
                ReInputHost.AddAction((int)f.GetRawConstantValue(), f.Name);
        }

        // A menu (or screen part) as the UI scene holds it: its unset references to objects,
        // animators, texts, sounds and the game's own parts filled with plain objects of their own,
        // made inactive so that the test sets its other fields before it wakes.
        internal static T Menu<T>(UIController ui) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(ui.MenuRoot);
            var menu = go.AddComponent<T>();
            Fill(menu, 0);
            FieldInfo slot = typeof(UIController).GetFields().FirstOrDefault(f => f.FieldType == typeof(T));
            if (slot != null)
                slot.SetValue(ui, menu);
            UiRoots.Add(go);
            return menu;
        }

        internal static T Fill<T>(T c, int depth) where T : Component
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = f.GetValue(c);
                if (value is UnityEngine.Object o ? o != null : value != null)
                    continue;
                object made = Make(f.FieldType, c.transform, f.Name, depth);
                if (made != null)
                    f.SetValue(c, made);
            }
            return c;
        }

        static object Make(Type t, Transform parent, string name, int depth)
        {
            if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t))
                return Activator.CreateInstance(t);
            if (t.IsArray && !t.GetElementType().IsPrimitive)
                return Array.CreateInstance(t.GetElementType(), 0);
            if (t == typeof(GameObject) || t == typeof(Transform))
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent);
                go.AddComponent<Animator>();
                return t == typeof(Transform) ? (object)go.transform : go;
            }
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || depth > 3
                || typeof(SportGamesCollection.UI.GameUI.DisciplineUIController).IsAssignableFrom(t))
                return null;
            var child = new GameObject(name);
            child.SetActive(false);
            child.transform.SetParent(parent);
            Component made = t == typeof(Animator) ? child.AddComponent<Animator>() : child.AddComponent(t);
            if (t.Assembly == typeof(PersistentApplicationManager).Assembly)
                Fill(made, depth + 1);
            child.SetActive(true);
            return made;
        }

        // The UI scene: UIController, the input controller on the event system, the menu backdrop,
        // main and options menus; build adds the menus a test needs.
        internal static void UiScene(Action<UIController> build = null)
        {
            EngineHost.SetSceneContent("Assets/Scenes/UI.unity", scene =>
            {
                UiRoots.Clear();
                var go = new GameObject("UI");
                go.SetActive(false);
                var ui = go.AddComponent<UIController>();
                ui.MenuRoot = new GameObject("Menus").transform;
                ui.InGameRoot = new GameObject("InGame").transform;
                ui.OutOfGameRoot = new GameObject("OutOfGame").transform;
                var eventSystem = new GameObject("EventSystem");
                go.AddComponent<UIInputController>().CurrentEventSystem = eventSystem.AddComponent<RewiredStandaloneInputModuleExtended>();
                var background = new GameObject("MenuBackground").AddComponent<MenuBackgroundController>();
                background.Root = new GameObject("Backdrop");
                Menu<MainMenuController>(ui);
                Menu<CharacterTeamSelectionSinglePlayerController>(ui);
                Menu<DisciplineSelectionSingleCompetitionController>(ui);
                Menu<DifficultySelectionSingleCompetitionController>(ui);
                Menu<DifficultySelectionCompetitionController>(ui);
                Menu<CharacterTeamSelectionMultiplayerController>(ui);
                Menu<DisciplineSelectionMultiplayerController>(ui);
                Menu<PauseMenuSingleCompetitionController>(ui);
                Menu<PauseMenuCompetitionController>(ui);
                Menu<PauseMenuMultiplayerController>(ui);
                Menu<BreakDownController>(ui);
                Menu<ConfirmationWindowController>(ui);
                Menu<CutsceneController>(ui);
                Menu<SplitScreenController>(ui);
                var options = Menu<OptionsMenuController>(ui);
                options.MusicSlider = new GameObject("Music").AddComponent<Slider>();
                options.EffectsSlider = new GameObject("Effects").AddComponent<Slider>();
                if (build != null)
                    build(ui);
                go.SetActive(true);
                foreach (var menu in UiRoots)
                    menu.SetActive(true);
            });
        }

        // The splash scene's animation starts the menus when it ends.
        internal static void SplashScene()
        {
            EngineHost.SetSceneContent("Assets/Scenes/Splash.unity", scene => new GameObject("Splash").AddComponent<StartGameOnSplashScreen>());
        }

        internal static PersistentApplicationManager Start()
        {
            Log.Clear();
            // A new process: no loading left over from an earlier test's session.
            ((System.Collections.IList)typeof(LoadingScreen).GetField("loadingTags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            var go = new GameObject("PersistentApplicationManager");
            go.AddComponent<AudioOptions>().MainAudioMixer = new AudioMixer();
            var music = go.AddComponent<MusicManager>();
            music.MainMenuMusicSource = go.AddComponent<AudioSource>();
            music.IngameMusicSource = go.AddComponent<AudioSource>();
            music.MainMenuMusicClips = new AudioClip[0];
            music.IngameMusicClips = new AudioClip[0];
            var screens = new GameObject("LoadingAndSavingScreens");
            screens.AddComponent<Animator>();
            screens.AddComponent<SportGamesCollection.UI.SavingScreen>().StateMachine = screens.GetComponent<Animator>();
            screens.AddComponent<SportGamesCollection.UI.LoadingScreen>().StateMachine = screens.GetComponent<Animator>();
            var manager = go.AddComponent<PersistentApplicationManager>();
            manager.UIScene = Scene("Assets/Scenes/UI.unity");
            manager.SplashScreenScene = Scene("Assets/Scenes/Splash.unity");
            manager.AvailableCharacters.Add(ScriptableObject.CreateInstance<SportGamesCollection.Character.CharacterTypeB>());
            DashScene.World(go.transform);
            return manager;
        }

        internal static void StepWhile(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && condition(); i++)
                Frame();
            Assert.False(condition(), string.Join("\n", Log));
        }

        internal static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

        static SessionHost()
        {
            Application.logMessageReceived += (message, stack, type) => { if (type != LogType.Log) Log.Add(type + ": " + message + " " + stack); };
        }

        // A frame, and the wall-clock moment the game's file jobs get on their worker thread.
        internal static void Frame()
        {
            EngineHost.Step();
            System.Threading.Thread.Sleep(1);
        }

        // Start-up until the splash scene is up and nothing loads any more.
        internal static void UntilStarted()
        {
            StepFor(1f);
            StepWhile(() => LoadingScreen.IsLoading);
        }

        internal static void StepFor(float seconds)
        {
            for (float t = 0; t < seconds; t += 1 / 60f)
                Frame();
        }
    }
}
