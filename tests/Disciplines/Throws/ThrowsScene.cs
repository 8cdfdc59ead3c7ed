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
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Disciplines.Throws
{
    /// <summary>
    /// A throwing or jumping discipline as the game joins it: the persistent objects (session
    /// manager, UI input, fader, crowd, standings screen), the discipline's scene (its game logic
    /// and screen controller with every panel it names) loaded by the session manager's
    /// multiplayer start, one human (Rewired player 0) and computer players.
    /// </summary>
    internal sealed class ThrowsScene<TLogic, TScreen> where TLogic : BaseGameLogicMode where TScreen : DisciplineUIController
    {
        public TLogic Logic;
        public TScreen Screen;
        public BaseGameLogicMode.PlayerState[] States;
        public readonly List<BaseGameLogicMode.PlayerDescription> Players = new List<BaseGameLogicMode.PlayerDescription>();
        public readonly BreakDownController Standings;
        public readonly Human Player;
        private readonly List<string> exceptions = new List<string>();

        /// <summary>
        /// computerStrengths: one computer player per entry (none gives a one-player session).
        /// </summary>
        public ThrowsScene(DisciplineDescription description, Action<TScreen> configure, Action<GameObject> athlete, params float[] computerStrengths)
        {
            Fresh.Start();
            Application.logMessageReceived += OnLog;
            DisciplineStage.Actions(1, "UISubmit", "UICancel", "UIHorizontal", "UIVertical", "UIPause");

            // The session manager's own start-up (profile, menus) is kept off; it only runs the
            // discipline and takes its result.
            var app = DisciplineStage.KeepSessionManager(new GameObject("App").AddComponent<PersistentApplicationManager>());
            var input = DisciplineStage.Inactive("EventSystem");
            DisciplineStage.AddUIInput(input);
            input.SetActive(true);
            var fader = DisciplineStage.Inactive("Fader");
            DisciplineStage.AddFader(fader);
            fader.SetActive(true);
            Build<CrowdNoise>("Crowd", null, null);
            Build<SGAchievementUnlocker>("Achievements", null, null);
            Build<MusicManager>("Music", null, null);
            new GameObject("Profiles").AddComponent<ProfileManager>();
            // Of the menus, only the standings screen that follows a discipline.
            var ui = new GameObject("UI");
            ui.SetActive(false);
            Standings = ui.AddComponent<UIController>().BreakDown = Build<BreakDownController>("BreakDown", ui.transform, null);
            for (int i = 0; i < 4; i++)
                Standings.ScoreRows.Add(Build<ScoreRow>("Row" + i, Standings.transform, null));
            Standings.Root.SetActive(false);
            ui.SetActive(true);
            Player = new GameObject("Human").AddComponent<Human>();

            var prefab = DisciplineStage.AthletePrefab("AthletePrefab");
            athlete?.Invoke(prefab);
            var character = DisciplineStage.Character(description, prefab);
            character.CharacterGender = CharacterTypeB.Gender.Female;
            Players.Add(new BaseGameLogicMode.PlayerDescription { Character = character, Name = "P1" });
            for (int i = 0; i < computerStrengths.Length; i++)
                Players.Add(new BaseGameLogicMode.PlayerDescription { Character = character, Name = "COM" + (i + 1), IsComputer = true, ComputerStrength = computerStrengths[i], Flag = i + 1, Icon = i + 1 });

            // The discipline's scene holds the game logic and the screen controller with its panels.
            var sceneReference = DisciplineStage.SceneRef("Assets/Scenes/" + typeof(TLogic).Name + ".unity");
            ((SingleSceneDisciplineDescription)description).SceneAsset = sceneReference;
            EngineHost.SetSceneContent(sceneReference.ScenePath, scene => {
                Logic = new GameObject("GameLogic").AddComponent<TLogic>();
                Screen = Build<TScreen>("Screen", null, screen => {
                    AddContinueButton(screen.GameStartUI);
                    AddContinueButton((Component)typeof(TScreen).GetField("BreakdownUI").GetValue(screen));
                    configure?.Invoke(screen);
                });
            });

            // The session manager's start of a multiplayer session with this one discipline (what
            // its discipline selection runs once its menu has closed): it loads the scene,
            // initializes the logic with the players and hands over to the screen.
            var discipline = new GameObject("Discipline").AddComponent<DisciplineData>();
            discipline.Description = description;
            var start = typeof(PersistentApplicationManager).GetMethod("StartMultipLayerGame", BindingFlags.NonPublic | BindingFlags.Instance);
            app.StartCoroutine((IEnumerator)start.Invoke(app, new object[] { Players, new List<DisciplineData> { discipline } }));
        }

        /// <summary>
        /// Runs frames until the standings screen shows the session after this discipline.
        /// </summary>
        public void PlayToStandings(int maxFrames = 40000)
        {
            DisciplineStage.StepUntil(() => Standings.Root.activeSelf, maxFrames, frame =>
            {
                if (States == null && Logic != null && Logic.IsInitialized)
                    States = Logic.PlayerStates;
            }, 1f / 60f);
            Application.logMessageReceived -= OnLog;
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
            Assert.True(Standings.Root.activeSelf, "the standings screen did not open");
        }

        private void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Exception)
                exceptions.Add(text + "\n" + stack);
        }

        /// <summary>
        /// The standings screen's rows, top first: name, rank and points.
        /// </summary>
        public string[] StandingsRows()
        {
            var rows = new List<string>();
            foreach (ScoreRow row in Standings.ScoreRows)
                if (row.RowRoot.activeSelf)
                    rows.Add(row.PlayerNameText.text + " " + row.RankText.text + " " + row.ScoreSumText.text);
            return rows.ToArray();
        }

        /// <summary>
        /// The standings after one discipline: best distance first, 5, 3, 2 and 1 points by place.
        /// </summary>
        public string[] StandingsByBestAttempt()
        {
            var order = new List<int>();
            for (int i = 0; i < States.Length; i++)
                order.Add(i);
            order.Sort((a, b) => Best(b).CompareTo(Best(a)));
            var rows = new List<string>();
            for (int place = 0; place < order.Count; place++)
                rows.Add(Players[order[place]].Name + " #" + (place + 1) + " " + new[] { 5, 3, 2, 1 }[place]);
            return rows.ToArray();
        }

        private int Best(int player)
        {
            return Math.Max(0, Attempts(player).Max());
        }

        // The attempt the human is at (0 before the game is initialized).
        public int Attempt
        {
            get { return States == null ? 0 : (int)States[0].GetType().GetField("attemptIndex").GetValue(States[0]); }
        }

        public int[] Attempts(int player)
        {
            return (int[])States[player].GetType().GetField("attempts").GetValue(States[player]);
        }

        // A button on the panel's canvas (hidden until shown), selected when the canvas shows,
        // that presses continue (the human confirms it with UISubmit).
        private static void AddContinueButton(Component panel)
        {
            var canvas = (GameObject)panel.GetType().GetField("CanvasRoot").GetValue(panel);
            var go = new GameObject("Continue");
            go.transform.SetParent(canvas.transform, false);
            go.AddComponent<Button>().onClick.AddListener(() => panel.GetType().GetMethod("ContinueButtonPressed").Invoke(panel, null));
            go.AddComponent<AutoSelectTarget>().Target = go;
            canvas.SetActive(false);
        }

        /// <summary>
        /// A component on an object of its own, its scene references filled before it wakes.
        /// </summary>
        public static T Build<T>(string name, Transform parent, Action<T> configure) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var component = go.AddComponent<T>();
            Wire(component, go.transform, 0);
            configure?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        // Fills each unset public field a game class declares for a scene object: a GameObject (with
        // the Animator the UI canvases carry), a component on a child object (itself filled), an
        // array of four of them or of rows (structs, each filled), an empty list or array.
        private static void Wire(object target, Transform parent, int depth)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.DeclaringType.Namespace == null || !field.DeclaringType.Namespace.StartsWith("SportGamesCollection") || depth > 4)
                    continue;
                Type type = field.FieldType;
                object current = field.GetValue(target);
                if (type.IsArray && (current == null || ((Array)current).Length == 0))
                {
                    Type element = type.GetElementType();
                    bool fill = IsSceneObject(element) || element.IsValueType && !element.IsPrimitive && !element.IsEnum;
                    Array array = Array.CreateInstance(element, fill ? 4 : 0);
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Make(element, field.Name + i, parent, depth), i);
                    field.SetValue(target, array);
                }
                else if (IsSceneObject(type) && (current == null || (current as UnityEngine.Object) == null))
                    field.SetValue(target, Make(type, field.Name, parent, depth));
                else if (current == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(type));
            }
        }

        private static bool IsSceneObject(Type type)
        {
            return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
        }

        private static object Make(Type type, string name, Transform parent, int depth)
        {
            if (!IsSceneObject(type))
            {
                object row = Activator.CreateInstance(type);
                Wire(row, parent, depth + 1);
                return row;
            }
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (type == typeof(GameObject))
            {
                go.AddComponent<Animator>();
                return go;
            }
            Component component = go.GetComponent(type) ?? go.AddComponent(type);
            Wire(component, go.transform, depth + 1);
            return component;
        }
    }

    /// <summary>
    /// The human at Rewired player 0: each frame Hold says which actions are held; mashed actions
    /// and confirm (UISubmit) go down every fourth frame. A change is seen the frame after it is
    /// made, so an action changes at most every other frame.
    /// </summary>
    internal sealed class Human : MonoBehaviour
    {
        public Func<IEnumerable<int>> Hold = () => new int[0];
        public int[] Mash = new int[0];
        // Mashed in turn, one per press.
        public int[] Alternate = new int[0];
        private readonly Dictionary<int, int> changed = new Dictionary<int, int>();
        private readonly HashSet<int> held = new HashSet<int>();

        private void Update()
        {
            var now = new HashSet<int>(Hold());
            if (Time.frameCount / 2 % 2 == 0)
            {
                now.Add(Action.UISubmit);
                now.UnionWith(Mash);
                if (Alternate.Length > 0)
                    now.Add(Alternate[Time.frameCount / 4 % Alternate.Length]);
            }
            var actions = new HashSet<int>(now);
            actions.UnionWith(held);
            foreach (int action in actions)
            {
                int last;
                if (now.Contains(action) == held.Contains(action) || changed.TryGetValue(action, out last) && last >= Time.frameCount - 1)
                    continue;
                DisciplineStage.Hold(action, now.Contains(action));
                changed[action] = Time.frameCount;
                if (now.Contains(action))
                    held.Add(action);
                else
                    held.Remove(action);
            }
        }
    }
}
