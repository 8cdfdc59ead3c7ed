using System;
using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using SportGamesCollection.UI.RewiredExt;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Tests.Disciplines.Ice
{
    /// <summary>
    /// What the persistent scenes hold around a discipline (fader, UI input, the session manager
    /// after a multiplayer start), the wiring of screen objects a scene would serialize, and the
    /// discipline's own loader run on base and track scenes the test supplies.
    /// </summary>
    internal static class IceScene
    {
        public static BreakDownData Standings;

        /// <summary>Plays the fader's animation: opaque while fades are requested, clear when none.</summary>
        private class FaderAnimation : MonoBehaviour
        {
            public ScreenFader Fader;

            private void Update()
            {
                if (Fader.StateMachine.GetInteger("FadingOperations") > 0)
                    Fader.AnimationEventIsOpaque();
                else
                    Fader.AnimationEventIsTransparent();
            }
        }

        private static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Rewired players and the UI actions, fader, UI input and a session manager holding the
        /// discipline and its players as a multiplayer start leaves it (kept disabled so its own
        /// start-up boot does not run). Its FinishDiscipline unloads the discipline's scenes and
        /// adds the result to Standings; it then stops at the profile manager and the menus,
        /// which belong to the start-up and menu scenes and are not built here.
        /// </summary>
        public static void Persistent(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players)
        {
            Rewired.ReInputHost.Initialize(2);
            Rewired.ReInputHost.AddAction(5, "UISubmit");
            Rewired.ReInputHost.AddAction(6, "UICancel");
            Rewired.ReInputHost.AddAction(7, "UIHorizontal");
            Rewired.ReInputHost.AddAction(8, "UIVertical");
            Rewired.ReInputHost.AddAction(12, "UIPause");
            var root = new GameObject("Persistent");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            var fader = root.AddComponent<ScreenFader>();
            fader.StateMachine = root.AddComponent<Animator>();
            root.AddComponent<FaderAnimation>().Fader = fader;
            root.AddComponent<UIInputController>().CurrentEventSystem = root.AddComponent<RewiredStandaloneInputModuleExtended>();
            root.AddComponent<WGAchievementUnlocker>();
            var manager = root.AddComponent<PersistentApplicationManager>();
            root.SetActive(true);
            manager.enabled = false;
            PersistentApplicationManager.Instance = manager;
            Standings = new BreakDownData();
            foreach (var p in players) Standings.AddPlayer(p);
            Set(manager, "isSingleplayer", false);
            Set(manager, "breakDownData", Standings);
            Set(manager, "disciplineList", new List<DisciplineDescription> { discipline });
        }

        public static DisciplineDescription Description(string typeName, string scene, string track)
        {
            Type type = typeof(DisciplineDescription).Assembly.GetType("SportGamesCollection.Discipline." + typeName);
            var d = (DifficultyDependentMultiSceneDisciplineDescription)ScriptableObject.CreateInstance(type);
            d.SceneAsset = SceneRef(scene);
            d.PerDifficultyTrackScenes = new[] { SceneRef(track) };
            return d;
        }

        private static VALTERO.Tools.SerializableSceneReference SceneRef(string path)
        {
            var r = new VALTERO.Tools.SerializableSceneReference();
            Set(r, "scenePath", path);
            return r;
        }

        public static CharacterTypeB Character(DisciplineDescription discipline, GameObject athletePrefab)
        {
            var c = ScriptableObject.CreateInstance<CharacterTypeB>();
            c.ListOfDisciplineAthletes = new[] { new CharacterTypeB.DisciplineAthletes { Discipline = discipline, AthletePrefab = athletePrefab } };
            return c;
        }

        /// <summary>Runs the discipline's loader as the session manager does and waits until it is done.</summary>
        public static void Load(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players)
        {
            var prep = new DisciplineDescription.DisciplinePreparationParams { Difficulty = DifficultLevel.Difficult01 };
            prep.Players.AddRange(players);
            bool done = false;
            PersistentApplicationManager.Instance.StartCoroutine(Then(discipline.PrepareDiscipline(prep), () => done = true));
            RunUntil(() => done, 2000);
        }

        private static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>Steps frames until the condition holds; eachFrame is what the player does meanwhile.</summary>
        public static void RunUntil(Func<bool> condition, int maxFrames, Action eachFrame = null, float dt = 0.05f)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                eachFrame?.Invoke();
                EngineHost.Step(dt);
            }
            if (!condition()) throw new TimeoutException("Not reached within " + maxFrames + " frames.");
        }

        public static void Run(int frames, Action eachFrame = null)
        {
            for (int i = 0; i < frames; i++)
            {
                eachFrame?.Invoke();
                EngineHost.Step(0.05f);
            }
        }

        /// <summary>A button press as a player makes it: held for one frame, then let go.</summary>
        public static void Press(int actionId)
        {
            Rewired.ReInputHost.SetButton(0, actionId, true);
            EngineHost.Step(0.05f);
            Rewired.ReInputHost.SetButton(0, actionId, false);
            EngineHost.Step(0.05f);
        }

        public static Animator Anim(GameObject canvas)
        {
            return canvas.GetComponentInChildren<Animator>(true);
        }

        public static T Trigger<T>(string name, Transform parent) where T : Collider
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<T>().isTrigger = true;
            go.AddComponent<SportGamesCollection.GameLogic.Bobsled.TriggerHelper>();
            return go.GetComponent<T>();
        }

        /// <summary>A collider's trigger entry, as the physics engine reports it to the trigger's object.</summary>
        public static void Enter(Component trigger, Collider other)
        {
            trigger.SendMessage("OnTriggerEnter", other);
        }

        /// <summary>
        /// A screen object as its scene holds it: the component on an object with an Animator,
        /// its unset references to canvases, texts, images, cameras and the game's other screen
        /// components filled with plain objects of their own (colliders, the game logic and
        /// anything else are left to the test), then made active.
        /// </summary>
        public static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
        {
            bool wasActive = go.activeSelf;
            go.SetActive(false);
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            Fill(c, 2);
            go.SetActive(wasActive);
            return c;
        }

        private static void Fill(Component c, int depth)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(c);
                if (v is Object o ? o != null : v != null) continue;
                Type t = f.FieldType;
                if (t == typeof(GameObject))
                    f.SetValue(c, Canvas(f.Name));
                else if (t == typeof(Transform))
                    f.SetValue(c, new GameObject(f.Name).transform);
                else if (t.IsArray && !t.GetElementType().IsPrimitive)
                    f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (depth > 0 && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Collider).IsAssignableFrom(t)
                         && (t.Assembly == typeof(GameObject).Assembly || (t.Namespace ?? "").StartsWith("SportGamesCollection.UI.GameUI")))
                {
                    var go = Canvas(f.Name);
                    go.SetActive(false);
                    Component made = go.AddComponent(t);
                    Fill(made, depth - 1);
                    go.SetActive(true);
                    f.SetValue(c, made);
                }
            }
        }

        private static GameObject Canvas(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<Animator>();
            return go;
        }
    }
}
