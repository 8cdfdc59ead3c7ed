/*
 * Builds the start-up, splash and UI scenes in the test engine host, so session tests can drive
 * the real PersistentApplicationManager from boot into the menus. UiScene and SplashScene hand
 * EngineHost a callback for each scene path. In the UI callback, every menu is created inactive
 * through Menu, and Fill and Make fill its unset public fields. After the optional build callback,
 * the UI object and then every GameObject recorded in UiRoots are activated. Start creates the
 * manager, and UntilStarted and ToMainMenu advance it with Frame, StepFor and StepWhile. Non-Log
 * messages collected by the static constructor go into Log, which a timed-out StepWhile prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using SportGamesCollection;
using SportGamesCollection.Audio;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.Menus;
using SportGamesCollection.UI.RewiredExt;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VALTERO.Platform;
using VALTERO.Steam;
using VALTERO.Tools;
using Xunit;

namespace Tests.Session
{
    // The podium cutscene's timeline, without tracks.
    internal class CutsceneTimeline : UnityEngine.Playables.PlayableAsset
    {
        /// <summary>
        /// Returning Playable.Null gives the director an asset that has nothing to play.
        /// </summary>
        public override UnityEngine.Playables.Playable CreatePlayable(UnityEngine.Playables.PlayableGraph graph, GameObject owner)
        {
            return UnityEngine.Playables.Playable.Null;
        }
    }

    // The persistent objects of the game's start-up scene, as that scene holds them.
    internal static class SessionHost
    {
        internal static LightweightSerializableSceneReference Scene(string path)
        {
            // The default value is boxed before the reflection write. SetValue then changes the
            // boxed copy, and the unboxing cast returns that changed value; writing to an unboxed
            // struct local would only change a temporary copy.
            object reference = default(LightweightSerializableSceneReference);
            typeof(LightweightSerializableSceneReference).GetField("scenePath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(reference, path);
            return (LightweightSerializableSceneReference)reference;
        }

        // A folder of its own for Steam's remote storage.
        internal static string NewCloudFolder()
        {
            // The "N" format gives the Guid as 32 hex digits without hyphens, so each call names a
            // new path. The folder itself is not created here.
            return Path.Combine(Path.GetTempPath(), "sgc-h8-" + Guid.NewGuid().ToString("N"));
        }

        // The platform as SteamPlatform leaves it once Steam has let the game in: its cloud on the bridge.
        internal static void SteamWithCloud(string folder)
        {
            SteamworksHost.Reset();
            SteamworksHost.RemoteStorageFolder = folder;
            var platform = new SteamPlatform(new SteamConfiguration { AppId = 480, UsesSteamCloud = true });
            typeof(SteamPlatform).GetProperty("SteamCloud").SetValue(platform,
                new GameObject("SteamPlatformBridge").AddComponent<SteamCloud>());
            // The platform is installed last, once its cloud is attached, so anything that reads
            // CurrentPlatform.Instance gets it complete.
            CurrentPlatform.Instance = platform;
        }

        /// <summary>
        /// Undoes SteamWithCloud. The existence check lets this run even if nothing ever created
        /// the folder, for example when a test fails before saving.
        /// </summary>
        internal static void SteamGone(string folder)
        {
            CurrentPlatform.Instance = null;
            SteamworksHost.Reset();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Holds the GameObjects that Menu creates. UiScene clears the list when it builds the
        /// scene and activates each entry after build has run, which keeps every menu asleep while
        /// its fields are set.
        /// </summary>
        internal static readonly List<GameObject> UiRoots = new List<GameObject>();

        // The Rewired Input Manager's players and the actions the game defines.
        internal static void Rewired(int gamePlayers)
        {
            ReInputHost.Initialize(gamePlayers);
            // Each public constant of the Action class becomes an action: its id is the constant's
            // value and its name is the field's name.
            foreach (FieldInfo f in typeof(SportGamesCollection.RewiredConsts.Action).GetFields())
                ReInputHost.AddAction((int)f.GetRawConstantValue(), f.Name);
        }

        // A menu (or screen part) as the UI scene holds it: its unset references to objects,
        // animators, texts, sounds and the game's own parts filled with plain objects of their own,
        // made inactive so that the test sets its other fields before it wakes.
        internal static T Menu<T>(UIController ui) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            // In Unity a component on an inactive GameObject does not run Awake or OnEnable until
            // the object is activated. So everything Fill and the test set is in place before the
            // menu wakes.
            go.SetActive(false);
            go.transform.SetParent(ui.MenuRoot);
            var menu = go.AddComponent<T>();
            // Depth 0 here lets Make build nested game components up to four levels below the
            // menu.
            Fill(menu, 0);
            // This applies only when T has a public field named Root that holds a GameObject.
            if (typeof(T).GetField("Root")?.GetValue(menu) is GameObject root)
                root.SetActive(false); // closed until opened
            // The slot is the first public UIController field whose type is exactly T. A field
            // declared with a base type does not match, and a menu with no matching slot is still
            // created but not linked.
            FieldInfo slot = typeof(UIController).GetFields().FirstOrDefault(f => f.FieldType == typeof(T));
            if (slot != null)
                slot.SetValue(ui, menu);
            UiRoots.Add(go);
            return menu;
        }

        /// <summary>
        /// Only public instance fields that are unset get a value from Make. Fields that already
        /// hold a value are kept, and fields Make returns null for stay null. Returns c so callers
        /// can chain the call.
        /// </summary>
        internal static T Fill<T>(T c, int depth) where T : Component
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = f.GetValue(c);
                // Unity objects are checked with Unity's own ==, so a destroyed reference also
                // counts as unset. Value-type fields box to non-null and are always skipped.
                if (value is UnityEngine.Object o ? o != null : value != null)
                    continue;
                object made = Make(f.FieldType, c.transform, f.Name, depth);
                if (made != null)
                    f.SetValue(c, made);
            }
            return c;
        }

        /// <summary>
        /// The cases are tried in order, and the depth limit only stops new components. Events,
        /// arrays of non-primitive elements (made empty) and GameObject or Transform fields are
        /// made at any depth. Primitive-element arrays, other non-component types, abstract types
        /// and DisciplineUIController subclasses come back null.
        /// </summary>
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
                // Every GameObject or Transform made here carries an Animator, so code that
                // fetches one from such a reference finds it.
                go.AddComponent<Animator>();
                return t == typeof(Transform) ? (object)go.transform : go;
            }
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || depth > 3
                || typeof(DisciplineUIController).IsAssignableFrom(t))
                return null;
            var child = new GameObject(name);
            // The child stays inactive while its component is added and filled. Under an inactive
            // menu, the activation below still leaves it asleep until the menu itself wakes.
            child.SetActive(false);
            child.transform.SetParent(parent);
            Component made = t == typeof(Animator) ? child.AddComponent<Animator>() : child.AddComponent(t);
            // Only components from the game's own assembly are filled recursively; engine and
            // library components keep their defaults. Trace: Menu fills at 0, so Make at depths 0,
            // 1, 2 and 3 creates components, and the Fill at depth 4 leaves further component
            // fields null.
            if (t.Assembly == typeof(PersistentApplicationManager).Assembly)
                Fill(made, depth + 1);
            child.SetActive(true);
            return made;
        }

        // A score table's rows: name, rank, sum, one cell per discipline, colours and team icons.
        static void ScoreRows(List<ScoreRow> rows)
        {
            // Builds four rows, each with three score cells and ten colour and ten team objects.
            // Fill starts at depth 1, so nested components stop one level earlier than under a
            // menu.
            for (int i = 0; i < 4; i++)
            {
                var row = Fill(new GameObject("ScoreRow" + i).AddComponent<ScoreRow>(), 1);
                for (int d = 0; d < 3; d++)
                    row.ScoresText.Add(new GameObject("Score" + d).AddComponent<TMPro.TextMeshProUGUI>());
                for (int f = 0; f < 10; f++)
                {
                    row.PlayerColor.Add(new GameObject("Color" + f));
                    row.PlayerTeam.Add(new GameObject("Team" + f));
                }
                rows.Add(row);
            }
        }

        // The UI scene: UIController, the input controller on the event system, the menu backdrop
        // and every menu the session manager opens; build sets what a test needs on them.
        internal static void UiScene(Action<UIController> build = null)
        {
            EngineHost.SetSceneContent("Assets/Scenes/UI.unity", scene =>
            {
                // Each build of the scene starts a fresh list, so no GameObject from an earlier
                // build is activated again.
                UiRoots.Clear();
                var go = new GameObject("UI");
                // Kept inactive until after build, so UIController and UIInputController wake with
                // every menu slot already filled.
                go.SetActive(false);
                var ui = go.AddComponent<UIController>();
                // The three roots are new top-level objects and are not parented under the UI
                // object.
                ui.MenuRoot = new GameObject("Menus").transform;
                ui.InGameRoot = new GameObject("InGame").transform;
                ui.OutOfGameRoot = new GameObject("OutOfGame").transform;
                var eventSystem = new GameObject("EventSystem");
                go.AddComponent<UIInputController>().CurrentEventSystem = eventSystem.AddComponent<RewiredStandaloneInputModuleExtended>();
                var background = new GameObject("MenuBackground").AddComponent<MenuBackgroundController>();
                background.Root = new GameObject("Backdrop");
                Menu<MainMenuController>(ui);
                var single = Menu<CharacterTeamSelectionSinglePlayerController>(ui);
                // TeamSelection here is the component that Fill created for the menu. Each of its
                // ten teams gets an Animator.
                for (int i = 0; i < 10; i++)
                    single.TeamSelection.Teams.Add(new GameObject("Team" + i, typeof(Animator)));
                Menu<DisciplineSelectionSingleCompetitionController>(ui);
                Menu<DifficultySelectionSingleCompetitionController>(ui);
                Menu<DifficultySelectionCompetitionController>(ui);
                Menu<CharacterTeamSelectionMultiplayerController>(ui);
                Menu<DisciplineSelectionMultiplayerController>(ui);
                Menu<PauseMenuSingleCompetitionController>(ui);
                Menu<PauseMenuCompetitionController>(ui);
                Menu<PauseMenuMultiplayerController>(ui);
                ScoreRows(Menu<BreakDownController>(ui).ScoreRows);
                // These two menus are reached through the UIController slots that Menu filled when
                // they were created.
                ScoreRows(ui.PauseMenuCompetition.ScoreRows);
                ScoreRows(ui.PauseMenuMultiplayer.ScoreRows);
                // PlayerSlot is not a component, so Fill does not make these slots and every field
                // is set by hand. The picker stays inactive while ActiveOnEnable is set, so its
                // OnEnable sees false. Because it is parented under the still-inactive menu, it
                // wakes only with that menu.
                foreach (var slot in Enumerable.Range(0, 4).Select(i => new CharacterTeamSelectionMultiplayerController.PlayerSlot()))
                {
                    slot.JoinInfo = new GameObject("Join");
                    slot.SelectionRoot = new GameObject("Selection");
                    slot.ReadyInfo = new GameObject("Ready");
                    var picker = new GameObject("Team", typeof(Animator));
                    picker.SetActive(false);
                    picker.transform.SetParent(ui.CharacterTeamSelectionMultiplayer.transform);
                    slot.Team = Fill(picker.AddComponent<TeamSelection>(), 1);
                    slot.Team.ActiveOnEnable = false;
                    picker.SetActive(true);
                    for (int i = 0; i < 10; i++)
                        slot.Team.Teams.Add(new GameObject("Team" + i, typeof(Animator)));
                    ui.CharacterTeamSelectionMultiplayer.Slots.Add(slot);
                }
                Menu<ConfirmationWindowController>(ui);
                var cutscene = Menu<CutsceneController>(ui);
                // The Director was made by Fill; it gets an empty timeline. Each of the four
                // podium roots gets four Place children.
                cutscene.Director.playableAsset = ScriptableObject.CreateInstance<CutsceneTimeline>();
                foreach (var podium in new[] { cutscene.WinnerRoot, cutscene.RunnerUpRoot, cutscene.ThirdRoot, cutscene.LoserRoot })
                    for (int i = 0; i < 4; i++)
                        new GameObject("Place" + i).transform.SetParent(podium.transform);
                Menu<SplitScreenController>(ui);
                var options = Menu<OptionsMenuController>(ui);
                // These replace the sliders Fill made with sliders on top-level objects of their
                // own.
                options.MusicSlider = new GameObject("Music").AddComponent<Slider>();
                options.EffectsSlider = new GameObject("Effects").AddComponent<Slider>();
                if (build != null)
                    build(ui);
                // The UI object wakes first, then each menu in the order it was created.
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

        // The start-up scene's session manager with audio options, music, loading and saving
        // screens, one character, and the world scene's parts.
        internal static PersistentApplicationManager Start()
        {
            // Clears Log so that a timed-out wait shows only this session's messages.
            Log.Clear();
            var go = new GameObject("PersistentApplicationManager");
            go.AddComponent<AudioOptions>().MainAudioMixer = new AudioMixer();
            var music = go.AddComponent<MusicManager>();
            music.MainMenuMusicSource = go.AddComponent<AudioSource>();
            music.IngameMusicSource = go.AddComponent<AudioSource>();
            music.MainMenuMusicClips = new AudioClip[0];
            music.IngameMusicClips = new AudioClip[0];
            var screens = new GameObject("LoadingAndSavingScreens");
            screens.AddComponent<Animator>();
            screens.AddComponent<SavingScreen>().StateMachine = screens.GetComponent<Animator>();
            // Both screens share the one Animator on their object as their state machine.
            screens.AddComponent<LoadingScreen>().StateMachine = screens.GetComponent<Animator>();
            var manager = go.AddComponent<PersistentApplicationManager>();
            // These paths are the same strings UiScene and SplashScene register, so the manager's
            // scene loads find that content.
            manager.UIScene = Scene("Assets/Scenes/UI.unity");
            manager.SplashScreenScene = Scene("Assets/Scenes/Splash.unity");
            manager.AvailableCharacters.Add(ScriptableObject.CreateInstance<SportGamesCollection.Character.CharacterTypeB>());
            DashScene.World(go.transform);
            return manager;
        }

        /// <summary>
        /// Steps frames while the condition holds, up to maxFrames, then checks the condition once
        /// more. If it stays true through all 600 default frames, the assertion fails and reports
        /// every line in Log.
        /// </summary>
        internal static void StepWhile(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && condition(); i++)
                Frame();
            Assert.False(condition(), string.Join("\n", Log));
        }

        // The game's warnings and errors of the running session, shown when a wait runs out.
        internal static readonly List<string> Log = new List<string>();

        static SessionHost()
        {
            // Registered once, when the class is first used. Warnings, errors, asserts and
            // exceptions are recorded with their stack; plain Log messages are not.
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
            // About sixty frames of start-up, then as many more as loading needs, up to
            // StepWhile's limit.
            StepFor(1f);
            StepWhile(() => LoadingScreen.IsLoading);
        }

        // The splash scene's end: the session manager opens the main menu.
        internal static UIController ToMainMenu()
        {
            // The test calls StartGameNow directly instead of waiting for the splash animation to
            // end.
            UnityEngine.Object.FindObjectOfType<StartGameOnSplashScreen>().StartGameNow();
            StepFor(2f);
            Assert.True(UIController.Instance.MainMenu.Root.activeSelf);
            return UIController.Instance;
        }

        internal static void StepFor(float seconds)
        {
            // Counts simulated time in 1/60 s steps: one second is roughly sixty frames, and float
            // rounding may add one.
            for (float t = 0; t < seconds; t += 1 / 60f)
                Frame();
        }
    }
}
