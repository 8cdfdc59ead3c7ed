using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
using Object = UnityEngine.Object;

namespace Tests.Disciplines.JumpsAndTargets
{
    /// <summary>
    /// What the persistent scenes hold around a discipline (fader, UI input, crowd, achievement
    /// unlocker, the session manager), the screen objects a discipline scene serializes, and the
    /// discipline's own loader run on a scene the test builds.
    /// </summary>
    internal static class Stage
    {
        public static BreakDownData Standings;

        /// <summary>Plays the fader's animation: opaque while fades are requested, clear when none.</summary>
        private class FaderAnimation : MonoBehaviour
        {
            public ScreenFader Fader;

            private void Update()
            {
                if (Fader.StateMachine.GetInteger("FadingOperations") > 0) Fader.AnimationEventIsOpaque();
                else Fader.AnimationEventIsTransparent();
            }
        }

        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// The single event's players as the session manager makes them: P1 human on Rewired
        /// player 0, three computers of the given strengths; all share one character.
        /// </summary>
        public static BaseGameLogicMode.PlayerDescription[] Players(DisciplineDescription discipline, params float[] computerStrengths)
        {
            var athlete = new GameObject("AthletePrefab");
            athlete.AddComponent<Animator>();
            athlete.SetActive(false);
            var character = ScriptableObject.CreateInstance<CharacterTypeB>();
            character.ListOfDisciplineAthletes = new[] { new CharacterTypeB.DisciplineAthletes { Discipline = discipline, AthletePrefab = athlete } };
            var players = new List<BaseGameLogicMode.PlayerDescription>
            {
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "P1", Flag = 0, Icon = 0 }
            };
            foreach (float s in computerStrengths)
                players.Add(new BaseGameLogicMode.PlayerDescription
                    { Character = character, IsComputer = true, ComputerStrength = s, Name = "COM" + players.Count, Flag = players.Count, Icon = players.Count });
            return players.ToArray();
        }

        /// <summary>
        /// Rewired players and actions, fader, UI input, crowd, achievement unlocker and a session
        /// manager holding the discipline and its standings as a multiplayer start leaves them. Its
        /// menus, profiles and start-up are not here: after recording the result, its finish stops
        /// at the missing profile manager.
        /// </summary>
        public static void Persistent(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players, params string[] actionNames)
        {
            Rewired.ReInputHost.Initialize(4);
            foreach (string name in new[] { "UIPause", "UIHorizontal", "UIVertical" }.Concat(actionNames))
                Rewired.ReInputHost.AddAction((int)typeof(SportGamesCollection.RewiredConsts.Action).GetField(name).GetValue(null), name);
            var root = new GameObject("Persistent");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            var fader = root.AddComponent<ScreenFader>();
            fader.StateMachine = root.AddComponent<Animator>();
            root.AddComponent<FaderAnimation>().Fader = fader;
            root.AddComponent<UIInputController>().CurrentEventSystem = root.AddComponent<RewiredStandaloneInputModuleExtended>();
            root.AddComponent<SGAchievementUnlocker>();
            Fill(root.AddComponent<CrowdNoise>(), 1);
            var manager = root.AddComponent<PersistentApplicationManager>();
            root.SetActive(true);
            // Its own start-up (profiles, menus) is not run: disabled before its first frame.
            manager.enabled = false;
            PersistentApplicationManager.Instance = manager;
            Standings = new BreakDownData();
            foreach (var p in players) Standings.AddPlayer(p);
            Set(manager, "isSingleplayer", false);
            Set(manager, "breakDownData", Standings);
            Set(manager, "disciplineList", new List<DisciplineDescription> { discipline });
        }

        public static T Description<T>(string scene) where T : SingleSceneDisciplineDescription
        {
            var d = ScriptableObject.CreateInstance<T>();
            d.SceneAsset = new VALTERO.Tools.SerializableSceneReference();
            Set(d.SceneAsset, "scenePath", scene);
            return d;
        }

        /// <summary>Runs the discipline's loader as the session manager does and waits until it is done.</summary>
        public static void Load(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players)
        {
            var prep = new DisciplineDescription.DisciplinePreparationParams { Difficulty = DifficultLevel.Difficult01 };
            prep.Players.AddRange(players);
            bool done = false;
            PersistentApplicationManager.Instance.StartCoroutine(Then(discipline.PrepareDiscipline(prep), () => done = true));
            RunUntil(() => done, 200);
        }

        private static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>Steps frames, calling perFrame before each, until the condition holds.</summary>
        public static void RunUntil(Func<bool> condition, int maxFrames, Action<int> perFrame = null)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                perFrame?.Invoke(i);
                EngineHost.Step(0.05f);
            }
            if (!condition()) throw new TimeoutException("Not reached within " + maxFrames + " frames.");
        }

        /// <summary>Player 1's button state from the next frame on (Rewired reports a press one frame later).</summary>
        public static void Hold(int actionId, bool down)
        {
            Rewired.ReInputHost.SetButton(0, actionId, down);
        }

        /// <summary>
        /// A screen object as its scene holds it: the component on an object with an Animator,
        /// its unset references to canvases, texts, audio, cameras and the game's other screen
        /// components filled with plain objects of their own, then made active.
        /// </summary>
        public static T Add<T>(string name, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            Fill(c, 3);
            setup?.Invoke(c);
            go.SetActive(true);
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
                    f.SetValue(c, Canvas(f.Name, c.transform));
                else if (t == typeof(Transform))
                    f.SetValue(c, Canvas(f.Name, c.transform).transform);
                else if (t.IsArray && !t.GetElementType().IsPrimitive)
                    f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (depth > 0 && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typeof(DisciplineUIController).IsAssignableFrom(t)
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

        public static GameObject Canvas(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<Animator>();
            return go;
        }

        /// <summary>n plain screen objects (each with an Animator) carrying a T, for the arrays a scene fills.</summary>
        public static T[] Many<T>(int n, string name) where T : Component
        {
            var items = new T[n];
            for (int i = 0; i < n; i++)
            {
                var go = Canvas(name + i);
                items[i] = typeof(T) == typeof(Animator) ? (T)(Component)go.GetComponent<Animator>() : go.AddComponent<T>();
            }
            return items;
        }
    }
}
