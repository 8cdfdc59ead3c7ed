/*
 * Builds downhill and slalom race scenes out of bare GameObjects and plays the human skier's runs
 * frame by frame for the skiing tests. SkiRace first sets up the shared persistent objects through
 * Common. It then adds the course, the athlete, the game logic and a screen controller whose
 * panels Wire creates, and initializes the logic with the players. Ski drives that Race until the
 * discipline starts loading its way out. The static SkiingCharReset.Skier.CurrentSkier is shared
 * state: SkiRace clears it and Ski reads it every frame to follow the start box and the run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.Downhill;
using SportGamesCollection.UI.GameUI.Skiing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Disciplines.DisciplineStage;
using Act = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Disciplines.Skiing
{
    // The objects the ski scenes and the persistent scene hold around a discipline, created as
    // plain GameObjects with the game's components.
    public static class SkiScene
    {
        /// <summary>
        /// Rewired player id of the human; Player gives it to every non-computer player, while
        /// computer players get 1.
        /// </summary>
        public const int Human = 0;

        public static void Common()
        {
            Actions(2, "UIPause");

            // The fader and UI input are built on inactive objects, so their components are
            // complete before Unity runs their Awake on activation.
            var fader = Inactive("ScreenFader");
            AddFader(fader);
            fader.SetActive(true);

            var ui = Inactive("UIInput");
            AddUIInput(ui);
            ui.SetActive(true);
            new GameObject("Achievements").AddComponent<WGAchievementUnlocker>();
            // The persistent manager is held but does not start the application (its Start loads the
            // world and menus); it stands as the Instance the discipline scenes call.
            KeepSessionManager(new GameObject("PersistentApplicationManager").AddComponent<PersistentApplicationManager>());
        }

        /// <summary>
        /// What a test needs from one built race: the logic, the screen controller and its panels,
        /// the three course triggers, and the players in the order passed to the logic.
        /// </summary>
        public class Race
        {
            public BaseGameLogicModeSkiing Logic;
            public SkiingUIController UI;
            public CommonGameStartUIController Intro;
            public SkiingIntermediateResultUIController Intermediate;
            public SkiingBreakdownUIController Breakdown;
            public Collider GatePass, GateMiss, Finish;
            public BaseGameLogicMode.PlayerDescription[] Players;
            /// <summary>
            /// The first athlete's control component, whose type follows Slalom; Send delivers
            /// trigger and collision messages to it.
            /// </summary>
            public MonoBehaviour Controls { get { return (MonoBehaviour)Logic.Athletes[0].GetComponent(Slalom ? typeof(SlalomPlayerControls) : typeof(DownhillPlayerControls)); } }
            public bool Slalom;
        }

        // A downhill or slalom scene: the course (one gate and the finish gate under "Gates", the
        // start box), the game logic, the screen controller with its panels, and the players.
        public static Race SkiRace(bool slalom, bool withComputer)
        {
            // Ski does nothing while this is null, so clearing it keeps Ski from following a skier
            // left over from an earlier race.
            SkiingCharReset.Skier.CurrentSkier = null;
            Common();
            var race = new Race { Slalom = slalom };
            var gates = new GameObject("Gates").transform;
            var gate = Child("Gate01", gates);
            gate.AddComponent<Animator>();
            race.GatePass = Trigger("GateTrigger", gate.transform);
            race.GateMiss = Trigger("GateMissTrigger", gate.transform);
            var finish = Child("FinishGate", gates);
            finish.AddComponent<Animator>();
            race.Finish = Trigger("FinishGateTrigger", finish.transform);
            // The start box stays inactive until its gate and light are set, so its component
            // wakes with both in place.
            var reset = Inactive("StartingBox").AddComponent<SkiingCharReset>();
            reset.startGate = Child("StartGate", reset.transform);
            reset.startGate.AddComponent<Animator>();
            reset.startLight = Child("StartLight", reset.transform);
            reset.startLight.AddComponent<Animator>();
            reset.gameObject.SetActive(true);

            var athlete = AthletePrefab("Skier");
            athlete.AddComponent<Rigidbody>();
            SportGamesCollection.Discipline.DisciplineDescription discipline;
            if (slalom)
            {
                // Only the slalom controls go through Wire; the downhill controls keep their
                // fields as added.
                var c = Wire(athlete.AddComponent<SlalomPlayerControls>());
                c.StartId = Act.Start; c.SteerId = Act.Steer;
                c.CarveLeftId = Act.CarveL; c.CarveRightId = Act.CarveR;
                discipline = ScriptableObject.CreateInstance<SportGamesCollection.Discipline.SlalomDescription>();
                race.Logic = new GameObject("GameLogic").AddComponent<GameLogicModeSlalomSkiing>();
            }
            else
            {
                var c = athlete.AddComponent<DownhillPlayerControls>();
                c.StartFromBoxId = Act.Start; c.SteerId = Act.Steer;
                c.AccelerateDId = Act.AccelerateD; c.BrakeId = Act.Brake;
                discipline = ScriptableObject.CreateInstance<SportGamesCollection.Discipline.DownhillSkiingDescription>();
                race.Logic = new GameObject("GameLogic").AddComponent<GameLogicModeDownhillSkiing>();
            }
            var character = Character(discipline, athlete);

            // The screen root stays inactive until every panel controller is added, wired and
            // linked to the others and to the logic.
            var ui = Inactive("SkiingUI");
            race.UI = Wire(ui.AddComponent<SkiingUIController>());
            race.UI.IsInSlalom = slalom;
            race.Intro = Wire(Child("GameStart", ui.transform).AddComponent<CommonGameStartUIController>());
            race.UI.GameStartUI = race.Intro;
            var general = Wire(ui.AddComponent<SkiingGeneralUIController>());
            var hud = Wire(ui.AddComponent<SkiingRaceUIController>());
            hud.GeneralUI = general; hud.GameLogic = race.Logic;
            var start = Wire(ui.AddComponent<SkiingStartInformationUIController>());
            start.GameLogic = race.Logic;
            var countdown = Wire(ui.AddComponent<SkiingCountdownUIController>());
            countdown.GameLogic = race.Logic; countdown.GeneralUI = general;
            var finished = Wire(ui.AddComponent<SkiingFinishedUIController>());
            finished.GameLogic = race.Logic; finished.GeneralUI = general;
            race.Intermediate = Wire(ui.AddComponent<SkiingIntermediateResultUIController>());
            race.Breakdown = Wire(ui.AddComponent<SkiingBreakdownUIController>());
            race.UI.StartInformationUI = start; race.UI.CountdownUI = countdown; race.UI.FinishedUI = finished;
            race.UI.GeneralUI = general; race.UI.IntermediateUI = race.Intermediate; race.UI.BreakdownUI = race.Breakdown;
            ui.SetActive(true);

            // Anna is the human on Rewired player 0; with a computer there are two players, and
            // both share one character.
            race.Players = withComputer
                ? new[] { Player("Anna", character, false, 0), Player("CPU", character, true, 1) }
                : new[] { Player("Anna", character, false, 0) };
            Initialize(race.Logic, race.Players);
            return race;
        }

        /// <summary>
        /// A new child with a box collider marked as a trigger, so the skier's controls can be sent
        /// OnTriggerEnter with it.
        /// </summary>
        static Collider Trigger(string name, Transform parent)
        {
            var c = Child(name, parent).AddComponent<BoxCollider>();
            c.isTrigger = true;
            return c;
        }

        // The human skier's runs until the discipline is finished: the continue buttons of the
        // screens are pressed, the start button is held in the start box and let go as the gate
        // opens, and then the physics engine's part is played: after framesToFinish frames on the
        // course the skier's trigger messages are sent (onCourse first, then the finish gate),
        // since no body moves here.
        public static void Ski(Race race, int framesToFinish, Action<Race, int> onCourse, int maxFrames)
        {
            // The loop below ends as soon as a loading screen starts, so loading must not already
            // be under way.
            Assert.False(LoadingScreen.IsLoading);
            bool held = false;
            int onTrack = 0, attempt = 0;
            RunUntil(() => LoadingScreen.IsLoading, maxFrames, () => {
                // Every frame, any visible intro, intermediate or breakdown panel is continued, so
                // the flow between runs never waits on input.
                if (race.Intro.CanvasRoot.activeSelf) race.Intro.ContinueButtonPressed();
                if (race.Intermediate.CanvasRoot.activeSelf) race.Intermediate.ContinueButtonPressed();
                if (race.Breakdown.CanvasRoot.activeSelf) race.Breakdown.ContinueButtonPressed();
                var s = SkiingCharReset.Skier.CurrentSkier;
                if (s == null) return;
                // Start is held while the skier waits ready in the box and released on the frame
                // the gate opens; that release counts one more attempt, so the first run is
                // attempt 1. After that, frames on the course are counted while the timer runs.
                if (s.Ready && !s.OpenGate && !held) { Hold(Act.Start, true); held = true; }
                else if (s.OpenGate && held) { Hold(Act.Start, false); held = false; onTrack = 0; attempt++; }
                else if (s.OpenGate && !held && !s.StopTimer)
                {
                    onTrack++;
                    // With framesToFinish 120, onCourse runs on frame 60 and the finish trigger is
                    // sent on frame 120, two seconds at the 1/60 s step; 121 would still give 60
                    // by integer division.
                    if (onTrack == framesToFinish / 2) onCourse?.Invoke(race, attempt);
                    if (onTrack == framesToFinish) Send(race.Controls, "OnTriggerEnter", race.Finish);
                }
            }, 1f / 60f);
            // Completes the loading the discipline began on its way out.
            LoadingScreen.FinishLoading("UnloadDiscipline");
        }

        public static void Send(MonoBehaviour target, string message, object arg)
        {
            // Looks up a public method of that name on the component's runtime type and calls it
            // with the one argument, in place of the engine's own message.
            target.GetType().GetMethod(message).Invoke(target, new[] { arg });
        }

        public static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its local position; a null parent
            // leaves it at the scene root.
            go.transform.SetParent(parent, false);
            return go;
        }

        public static BaseGameLogicMode.PlayerDescription Player(string name, CharacterTypeB c, bool computer, int flag)
        {
            // Computer players get strength 0.5 and Rewired player 1; the flag index is also used
            // as the icon.
            return new BaseGameLogicMode.PlayerDescription {
                Name = name, Character = c, IsComputer = computer, ComputerStrength = 0.5f,
                ControllingReWiredPlayerId = computer ? 1 : Human, Flag = flag, Icon = flag
            };
        }

        // Fills a screen controller's unset scene references as its prefab holds them: panels
        // (GameObjects with an Animator), texts, sliders, sounds and rows of them. References to
        // other controllers are set by the caller.
        public static T Wire<T>(T component) where T : Component
        {
            // Returns the component itself, so building and wiring fit in one expression.
            Fill(component, component.transform);
            return component;
        }

        static void Fill(object target, Transform parent)
        {
            // GetFields also returns public fields inherited from base classes, so references
            // declared by a controller's base are filled too.
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // A set reference is kept unless it is a destroyed Unity object, which compares
                // equal to null. Value-type fields always reach Make, which returns null for them,
                // so they stay as they are.
                if (!f.FieldType.IsValueType && f.GetValue(target) != null && !(f.GetValue(target) is UnityEngine.Object o && o == null)) continue;
                object value = Make(f.FieldType, f.Name, parent);
                // Types Make does not build, such as strings or other controllers, are left unset.
                if (value != null) f.SetValue(target, value);
            }
        }

        static object Make(Type t, string name, Transform parent)
        {
            // A GameObject field stands for a panel and gets an Animator, as panels carry one.
            if (t == typeof(GameObject))
            {
                var go = Child(name, parent);
                go.AddComponent<Animator>();
                return go;
            }
            if (t == typeof(TextMeshProUGUI)) return Child(name, parent).AddComponent<TextMeshProUGUI>();
            if (t == typeof(Slider)) return Child(name, parent).AddComponent<Slider>();
            if (t == typeof(Animator)) return Child(name, parent).AddComponent<Animator>();
            if (t == typeof(AudioSource)) return Child(name, parent).AddComponent<AudioSource>();
            if (t == typeof(Transform)) return Child(name, parent).transform;
            // GameObject arrays are not built and stay unset.
            if (t.IsArray && t != typeof(GameObject[]))
            {
                Type e = t.GetElementType();
                // A row is a struct that is neither primitive nor enum; four rows are built, with
                // each field filled. Other arrays get two elements named after the field and
                // index, such as Sounds0 and Sounds1, and only when Make builds the element type.
                bool row = e.IsValueType && !e.IsPrimitive && !e.IsEnum;
                if (!row && Make(e, name, parent) == null) return null;
                var array = Array.CreateInstance(e, row ? 4 : 2);
                for (int i = 0; i < array.Length; i++)
                {
                    if (row)
                    {
                        // The struct is held boxed, so FieldInfo.SetValue changes this box, which
                        // is then copied into the array.
                        object item = Activator.CreateInstance(e);
                        foreach (FieldInfo f in e.GetFields())
                        {
                            // Lists of GameObjects in a row start empty; every row's children
                            // share the field names, with no index.
                            object v = f.FieldType == typeof(List<GameObject>) ? new List<GameObject>() : Make(f.FieldType, f.Name, parent);
                            if (v != null) f.SetValue(item, v);
                        }
                        array.SetValue(item, i);
                    }
                    else array.SetValue(Make(e, name + i, parent), i);
                }
                return array;
            }
            // Any other type yields null, so the caller leaves its field alone.
            return null;
        }
    }
}
