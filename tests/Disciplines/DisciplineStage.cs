using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Audio;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.RewiredExt;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Disciplines
{
    /// <summary>
    /// Plays the fader's animation: its Animator raises "is opaque" while fades are requested and
    /// "is transparent" when none are (the clip's animation events).
    /// </summary>
    internal sealed class FadeAnimation : MonoBehaviour
    {
        public ScreenFader Fader;

        private void Update()
        {
            if (Fader.StateMachine.GetInteger("FadingOperations") > 0) Fader.AnimationEventIsOpaque();
            else Fader.AnimationEventIsTransparent();
        }
    }

    /// <summary>
    /// What every discipline's tests set up on the stand-in engine: Rewired players, the
    /// persistent objects around a discipline (fader, UI input, session manager), screen objects
    /// as a scene serializes them, the discipline's loader, and frames run until a condition.
    /// </summary>
    internal static class DisciplineStage
    {
        public static BreakDownData Standings;

        /// <summary>Rewired game players and the named actions, with their ids from RewiredConsts.Action.</summary>
        public static void Actions(int players, params string[] names)
        {
            Rewired.ReInputHost.Initialize(players);
            foreach (string name in names)
                Rewired.ReInputHost.AddAction((int)typeof(SportGamesCollection.RewiredConsts.Action).GetField(name).GetValue(null), name);
        }

        /// <summary>Player 1's button state from the next frame on (Rewired reports a press one frame later).</summary>
        public static void Hold(int actionId, bool down)
        {
            Rewired.ReInputHost.SetButton(0, actionId, down);
        }

        /// <summary>The screen fader with its Animator and its animation's events, on go (best inactive).</summary>
        public static ScreenFader AddFader(GameObject go)
        {
            var fader = go.AddComponent<ScreenFader>();
            fader.StateMachine = go.AddComponent<Animator>();
            go.AddComponent<FadeAnimation>().Fader = fader;
            return fader;
        }

        /// <summary>The UI input controller on go, its event system on eventSystem (go when not given).</summary>
        public static UIInputController AddUIInput(GameObject go, GameObject eventSystem = null)
        {
            var input = go.AddComponent<UIInputController>();
            input.CurrentEventSystem = (eventSystem ?? go).AddComponent<RewiredStandaloneInputModuleExtended>();
            return input;
        }

        /// <summary>The session manager as the Instance the discipline scenes call, disabled so its own start-up (profiles, menus) does not run.</summary>
        public static PersistentApplicationManager KeepSessionManager(PersistentApplicationManager manager)
        {
            manager.enabled = false;
            PersistentApplicationManager.Instance = manager;
            return manager;
        }

        /// <summary>
        /// Fader, UI input, achievement unlocker, crowd (if asked) and a session manager holding
        /// the discipline and its players as a multiplayer start leaves it, on one object kept
        /// across scene loads. Its FinishDiscipline adds the result to Standings; it then stops at
        /// the profile manager and the menus, which are not built here.
        /// </summary>
        public static void Persistent<TUnlocker>(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players, bool crowd) where TUnlocker : Component
        {
            var root = new GameObject("Persistent");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            AddFader(root);
            AddUIInput(root);
            root.AddComponent<TUnlocker>();
            if (crowd) Fill(root.AddComponent<CrowdNoise>(), 1);
            var manager = root.AddComponent<PersistentApplicationManager>();
            root.SetActive(true);
            KeepSessionManager(manager);
            Standings = new BreakDownData();
            foreach (var p in players) Standings.AddPlayer(p);
            Set(manager, "isSingleplayer", false);
            Set(manager, "breakDownData", Standings);
            Set(manager, "disciplineList", new List<DisciplineDescription> { discipline });
        }

        /// <summary>Sets a field, private or inherited, by name.</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static VALTERO.Tools.SerializableSceneReference SceneRef(string path)
        {
            var r = new VALTERO.Tools.SerializableSceneReference();
            Set(r, "scenePath", path);
            return r;
        }

        /// <summary>A character whose athlete for the discipline is athletePrefab.</summary>
        public static CharacterTypeB Character(DisciplineDescription discipline, GameObject athletePrefab)
        {
            var c = ScriptableObject.CreateInstance<CharacterTypeB>();
            c.ListOfDisciplineAthletes = new[] { new CharacterTypeB.DisciplineAthletes { Discipline = discipline, AthletePrefab = athletePrefab } };
            return c;
        }

        /// <summary>Runs the discipline's loader as the session manager does and waits until it is done.</summary>
        public static void Load(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players, int maxFrames)
        {
            var prep = new DisciplineDescription.DisciplinePreparationParams { Difficulty = DifficultLevel.Difficult01 };
            prep.Players.AddRange(players);
            bool done = false;
            PersistentApplicationManager.Instance.StartCoroutine(Then(discipline.PrepareDiscipline(prep), () => done = true));
            RunUntil(() => done, maxFrames);
        }

        private static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>The loader's part when a test builds the scene itself: initialization with time frozen, then time runs again.</summary>
        public static void Initialize(BaseGameLogicMode logic, params BaseGameLogicMode.PlayerDescription[] players)
        {
            Time.timeScale = 0f;
            logic.BeginInitialization(players);
            RunUntil(() => logic.IsInitialized, 100, dt: 1f / 60f);
            Time.timeScale = 1f;
        }

        /// <summary>Steps frames, calling perFrame (with the frame's number) before each, until done holds or maxFrames have run; says whether it holds.</summary>
        public static bool StepUntil(Func<bool> done, int maxFrames, Action<int> perFrame = null, float dt = 0.05f)
        {
            for (int frame = 0; frame < maxFrames; frame++)
            {
                if (done()) return true;
                perFrame?.Invoke(frame);
                EngineHost.Step(dt);
            }
            return done();
        }

        /// <summary>Steps frames as StepUntil does; the test fails if done does not hold within maxFrames.</summary>
        public static void RunUntil(Func<bool> done, int maxFrames, Action<int> perFrame = null, float dt = 0.05f)
        {
            Assert.True(StepUntil(done, maxFrames, perFrame, dt), "not reached within " + maxFrames + " frames");
        }

        public static void RunUntil(Func<bool> done, int maxFrames, Action eachFrame, float dt = 0.05f)
        {
            RunUntil(done, maxFrames, frame => eachFrame?.Invoke(), dt);
        }

        /// <summary>
        /// A screen object as its scene holds it: the component T on go, setup run before its
        /// references are filled, then its unset references to canvases, texts, audio, cameras
        /// and the game's other screen components filled (to depth) with plain objects under
        /// it, then finish run and go made active again if it was.
        /// </summary>
        public static T Screen<T>(GameObject go, int depth, Action<T> setup, Action<T> finish) where T : Component
        {
            bool wasActive = go.activeSelf;
            go.SetActive(false);
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            Fill(c, depth);
            finish?.Invoke(c);
            go.SetActive(wasActive);
            return c;
        }

        // Colliders, the game logic and other discipline controllers are left to the test; arrays
        // are left empty.
        private static void Fill(Component c, int depth)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(c);
                if (v is Object o ? o != null : v != null) continue;
                Type t = f.FieldType;
                if (t == typeof(GameObject))
                    f.SetValue(c, Canvas(f.Name, c.transform));
                else if (t == typeof(Transform))
                    f.SetValue(c, Canvas(f.Name, c.transform).transform);
                else if (t.IsArray && !t.GetElementType().IsPrimitive)
                    f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (depth > 0 && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
                         && !typeof(DisciplineUIController).IsAssignableFrom(t) && !typeof(Collider).IsAssignableFrom(t)
                         && (t.Assembly == typeof(GameObject).Assembly || (t.Namespace ?? "").StartsWith("SportGamesCollection.UI.GameUI")))
                {
                    var go = Canvas(f.Name, c.transform);
                    go.SetActive(false);
                    Component made = t == typeof(Animator) ? go.GetComponent<Animator>() : go.AddComponent(t);
                    Fill(made, depth - 1);
                    go.SetActive(true);
                    f.SetValue(c, made);
                }
            }
        }

        /// <summary>A plain screen object (with the Animator UI canvases carry).</summary>
        public static GameObject Canvas(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<Animator>();
            return go;
        }

        /// <summary>An athlete prefab as the characters list it: an inactive object with its Animator.</summary>
        public static GameObject AthletePrefab(string name)
        {
            var athlete = Inactive(name);
            athlete.AddComponent<Animator>();
            return athlete;
        }

        public static GameObject Inactive(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }
    }
}
