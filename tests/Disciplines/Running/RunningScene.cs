/*
 * Builds a running discipline's scene for tests and plays the loader's part. Build registers four
 * Rewired players and their actions, and creates the persistent managers, the game logic and the
 * running UI with its HUD factory and breakdown rows. It returns them with four player
 * descriptions. Most objects are built inactive, have their references filled, and are only then
 * activated. Fill and Make walk public fields by reflection and create a child object for each
 * unset reference, recursing into the game's own components up to a fixed depth. Load initializes
 * the logic and dismisses the start screen after its lockout.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Audio;
using SportGamesCollection.Camera;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine;
using UnityEngine.Events;
using static Tests.Disciplines.DisciplineStage;

namespace Tests.Disciplines.Running
{
    /// <summary>
    /// Builds what a running discipline's scene (and the persistent UI scene) holds, as plain
    /// GameObjects with the game's components, and plays the loader's part.
    /// </summary>
    internal class RunningScene
    {
        /// <summary>
        /// Rewired action id the tests hold to run.
        /// </summary>
        public const int SprintAction = 1;
        public BaseGameLogicModeRunning Logic;
        public BaseRunningUIController Ui;
        public BaseGameLogicMode.PlayerDescription[] Players;

        /// <summary>
        /// The first `humans` players are human and the rest computers of strength 0.25 × index, so
        /// 0, 0.25, 0.5 and 0.75 for indices 0–3. Each type in hudParts is added to the HUD object
        /// and filled.
        /// </summary>
        public static RunningScene Build<TLogic, TUi, THud, TDiscipline>(float distance, int humans, Action<TLogic, TUi> configure = null, Type generalUi = null, params Type[] hudParts)
            where TLogic : BaseGameLogicModeRunning where TUi : BaseRunningUIController
            where THud : BaseRunningPlayerHUDUIController where TDiscipline : DisciplineDescription
        {
            // Four Rewired players, then the sprint action and the three UI actions with ids 1 to
            // 4.
            Rewired.ReInputHost.Initialize(4);
            Rewired.ReInputHost.AddAction(SprintAction, "Sprint");
            Rewired.ReInputHost.AddAction(2, "UIPause");
            Rewired.ReInputHost.AddAction(3, "UIHorizontal");
            Rewired.ReInputHost.AddAction(4, "UIVertical");

            // The session's manager, left inactive (its start would load the menus): the start
            // screen reads IsSingleplayer from it. Its FinishDiscipline comes after the breakdown,
            // where the tests stop; it needs the session begun from the menus.
            var pam = Inactive("PersistentApplicationManager").AddComponent<PersistentApplicationManager>();
            PersistentApplicationManager.Instance = pam;
            var fader = Inactive("ScreenFader");
            // The fader is built inactive and activated only after its parts are added, so its
            // Unity start-up calls see them.
            AddFader(fader);
            fader.SetActive(true);
            Filled<CrowdNoise>("Crowd");
            New<SGAchievementUnlocker>("AchievementUnlocker");
            ProfileManager.CreateInstance();
            // A fresh profile so code reading the current profile finds one.
            ProfileManager.Instance.CurrentProfile = new Profile();
            New<AudioOptions>("AudioOptions").MainAudioMixer = new UnityEngine.Audio.AudioMixer();
            var uiInput = Inactive("UIInput");
            AddUIInput(uiInput, new GameObject("EventSystem"));
            uiInput.SetActive(true);
            var uiController = Inactive("UIController").AddComponent<UIController>();
            uiController.SplitScreen = Filled<SplitScreenController>("SplitScreen");
            uiController.gameObject.SetActive(true);
            // A default camera plus one camera per split-screen slot, set before the manager is
            // activated.
            var cameras = Inactive("SplitscreenCameras").AddComponent<SplitscreenCameraManager>();
            cameras.DefaultCamera = new GameObject("DefaultCamera").AddComponent<UnityEngine.Camera>();
            cameras.Cameras = new UnityEngine.Camera[4];
            for (int i = 0; i < 4; i++) cameras.Cameras[i] = new GameObject("Camera" + i).AddComponent<UnityEngine.Camera>();
            cameras.gameObject.SetActive(true);

            var logic = new GameObject("GameLogic").AddComponent<TLogic>();
            logic.DistanceToCover = distance;
            // Gives the logic's unset UnityEvent fields instances so listeners can be added.
            CreateEvents(logic);

            // The UI stays inactive through filling and configure and is activated at the end of
            // the UI setup.
            var ui = Inactive("RunningUI").AddComponent<TUi>();
            Fill(ui);
            ui.Athletes = new GameObject[4];
            ui.AthleteCarriages = new GameObject[4];
            ui.AthleteCameras = new GameObject[4];
            ui.PerAthleteRunningLanes = new RunningLane[4];
            for (int i = 0; i < 4; i++)
            {
                ui.Athletes[i] = new GameObject("Placeholder" + i);
                ui.AthleteCarriages[i] = new GameObject("Carriage" + i);
                ui.AthleteCameras[i] = new GameObject("AthleteCamera" + i);
                var lane = new GameObject("Lane" + i).AddComponent<StraightRunningLane>();
                // Lane i runs parallel at x = i from z 0 to the race distance.
                lane.LocalFrom = new Vector3(i, 0, 0);
                lane.LocalTo = new Vector3(i, 0, distance);
                ui.PerAthleteRunningLanes[i] = lane;
            }
            var factory = Inactive("HUDs");
            factory.AddComponent<RectTransform>();
            factory.AddComponent<Canvas>();
            var hudFactory = factory.AddComponent<MultiPlayerHUDFactory>();
            hudFactory.InstanceRoot = new GameObject("HUDRoot").AddComponent<SplitScreenCanvasLayout>();
            var hud = Inactive("HUD");
            var hudController = hud.AddComponent<THud>();
            // GeneralUI is made from the given type before Fill, so Fill leaves it as set.
            if (generalUi != null) hudController.GeneralUI = (RunningGeneralUIController)Make(generalUi, hud.transform, "GeneralUI", 1);
            Fill(hudController);
            foreach (var part in hudParts) Fill(hud.AddComponent(part));
            hudFactory.HUDRoot = hud;
            factory.SetActive(true);
            ui.HUDFactory = hudFactory;
            ui.BreakdownUI.RowDefinitions = new RunningBreakdownUIController.RowDefinition[4];
            for (int i = 0; i < 4; i++)
            {
                var row = new RunningBreakdownUIController.RowDefinition { PlayerColors = new List<GameObject>(), TeamIcons = new List<GameObject>() };
                // Fields are set through the boxed copy and the copy is cast back. For a value
                // type, SetValue on the unboxed variable would change only a temporary copy. Null
                // fields get objects made at depth 0 under the breakdown.
                object boxed = row;
                foreach (var f in typeof(RunningBreakdownUIController.RowDefinition).GetFields())
                    if (f.GetValue(boxed) == null) f.SetValue(boxed, Make(f.FieldType, ui.BreakdownUI.transform, f.Name + i, 0));
                ui.BreakdownUI.RowDefinitions[i] = (RunningBreakdownUIController.RowDefinition)boxed;
            }
            // Hidden at first, so BreakdownShown reports true only once the game shows the
            // breakdown.
            ui.BreakdownUI.CanvasRoot.SetActive(false);
            // Four target-group slots, one per athlete.
            ui.AllAthletesTargetGroup.m_Targets = new Cinemachine.CinemachineTargetGroup.Target[4];
            // Runs before activation, so the caller's changes are in place when the UI starts up.
            configure?.Invoke(logic, ui);
            ui.gameObject.SetActive(true);

            var athlete = AthletePrefab("AthletePrefab");
            // All four players share one character built on a fresh instance of the discipline
            // type.
            var character = Character(ScriptableObject.CreateInstance<TDiscipline>(), athlete);
            var players = new BaseGameLogicMode.PlayerDescription[4];
            for (int i = 0; i < 4; i++)
                players[i] = new BaseGameLogicMode.PlayerDescription { Character = character, IsComputer = i >= humans, ComputerStrength = 0.25f * i, ControllingReWiredPlayerId = i, Name = "P" + i, Flag = i, Icon = i };
            return new RunningScene { Logic = logic, Ui = ui, Players = players };
        }

        /// <summary>The loader's part: initialization with time frozen, then time runs again.</summary>
        public void Load()
        {
            // Initializes the logic with these players through DisciplineStage.Initialize.
            Initialize(Logic, Players);
            // The start screen ignores presses during its first second.
            for (int i = 0; i < 90; i++) EngineHost.Step();
            Ui.GameStartUI.ContinueButtonPressed();
        }

        public bool BreakdownShown => Ui.BreakdownUI.CanvasRoot.activeSelf;

        public string[] BreakdownRanks()
        {
            var rows = Ui.BreakdownUI.RowDefinitions;
            var shown = new string[rows.Length];
            // Each row's shown name and rank joined, in row order.
            for (int i = 0; i < rows.Length; i++) shown[i] = rows[i].PlayerName.text + rows[i].Rank.text;
            return shown;
        }

        /// <summary>Gives every unset event field the instance Unity's serializer would make.</summary>
        public static void CreateEvents(object target)
        {
            // Only public instance fields whose type derives from UnityEventBase and that are
            // still null.
            foreach (var f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(target) == null)
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
        }

        /// <summary>
        /// Fills each unset reference a scene would hold (GameObjects, components, events) with a
        /// plain child object, recursing into the game's own components.
        /// </summary>
        public static T Fill<T>(T c, int depth = 0) where T : Component
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = f.GetValue(c);
                // Unity objects are checked with Unity's overloaded !=, so a destroyed object
                // counts as unset and is replaced.
                if (value is UnityEngine.Object o ? o != null : value != null) continue;
                object made = Make(f.FieldType, c.transform, f.Name, depth);
                if (made != null) f.SetValue(c, made);
            }
            return c;
        }

        private static object Make(Type t, Transform parent, string name, int depth)
        {
            // Events are made whatever the depth.
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return Activator.CreateInstance(t);
            if (t == typeof(GameObject))
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent);
                // Every made GameObject carries an Animator.
                go.AddComponent<Animator>();
                return go;
            }
            // Non-components, abstract types and anything past depth 3 are left null. A component
            // filled at depth 3 recurses to depth 4, where its component fields stay unset.
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || depth > 3) return null;
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            // A Transform field gets the new child's own transform.
            if (t == typeof(Transform)) return child.transform;
            var made = child.AddComponent(t);
            // Only components from the game's own assembly are filled recursively, one level
            // deeper.
            if (t.Assembly == typeof(BaseGameLogicMode).Assembly) Fill(made, depth + 1);
            return made;
        }

        private static T Filled<T>(string name) where T : Component
        {
            // Added while inactive and filled, then activated so its start-up runs with its
            // references set.
            var go = Inactive(name);
            var c = Fill(go.AddComponent<T>());
            go.SetActive(true);
            return c;
        }

        private static T New<T>(string name) where T : Component
        {
            // Active from the start and left unfilled.
            return new GameObject(name).AddComponent<T>();
        }
    }
}
