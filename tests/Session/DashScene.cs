/*
 * Builds the 100 m dash that the session tests load and race. Description makes a
 * HundredMetresDashDescription, sets its scene path by reflection and registers Build under that
 * path with EngineHost. Build then creates the running game logic, its UI, lanes, HUDs and
 * breakdown rows. Athletes gives characters one athlete object per discipline, and World adds the
 * fader, crowd, achievement unlocker and split-screen cameras under a root. Race waits until the
 * game logic mode is initialised, then steps frames through Play until the caller's condition
 * holds. The static Went flag ties these together: Build clears it and sets it from OnGo, and Play
 * presses sprint only once it is set.
 */
using System.Collections.Generic;
using System.Reflection;
using SportGamesCollection;
using SportGamesCollection.Audio;
using SportGamesCollection.Camera;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.DashRun;
using SportGamesCollection.UI.GameUI.Running;
using TMPro;
using UnityEngine;

namespace Tests.Session
{
    // Plays the fader's animation: opaque while fades are asked for, clear when none are.
    internal class FadeAnimation : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before the first Update runs; World assigns it right after adding the
        /// component.
        /// </summary>
        public ScreenFader Fader;

        void Update()
        {
            // Each frame this reads the "FadingOperations" integer from the fader's Animator and
            // calls the fader's animation-event methods directly. Any count above zero reports
            // opaque; zero or a negative count reports transparent.
            if (Fader.StateMachine.GetInteger("FadingOperations") > 0) Fader.AnimationEventIsOpaque();
            else Fader.AnimationEventIsTransparent();
        }
    }

    // The 100 m dash as the game ships it: its description asset, and what its scene and the world
    // scene around it hold.
    internal static class DashScene
    {
        /// <summary>
        /// The scene name serves as both the asset name and the scene file. For example, "Dash100m"
        /// gives the path "Assets/Scenes/Dash100m.unity", and the score type is time.
        /// </summary>
        internal static HundredMetresDashDescription Description(string scene)
        {
            var dash = ScriptableObject.CreateInstance<HundredMetresDashDescription>();
            dash.name = scene;
            dash.ScoreType = DisciplineDescription.DisciplineScoreType.Time;
            dash.SceneAsset = new VALTERO.Tools.SerializableSceneReference();
            // The path is written into the reference's non-public scenePath field. The next line
            // reads it back through ScenePath, so the two must name the same value.
            typeof(VALTERO.Tools.SerializableSceneReference).GetField("scenePath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(dash.SceneAsset, "Assets/Scenes/" + scene + ".unity");
            // The lambda ignores its argument and calls Build. Every time EngineHost builds this
            // path, the scene gets a new game logic and UI, and Went is cleared.
            EngineHost.SetSceneContent(dash.SceneAsset.ScenePath, s => Build());
            return dash;
        }

        // The athletes the characters bring to these disciplines.
        internal static void Athletes(CharacterTypeB character, params DisciplineDescription[] disciplines)
        {
            // One inactive object with only an Animator becomes the athlete prefab for every
            // listed discipline and also the winner and in-game prefab.
            var athlete = new GameObject("AthletePrefab");
            athlete.SetActive(false);
            athlete.AddComponent<Animator>();
            var list = new List<CharacterTypeB.DisciplineAthletes>();
            foreach (var d in disciplines)
                list.Add(new CharacterTypeB.DisciplineAthletes { Discipline = d, AthletePrefab = athlete });
            // This replaces the character's whole list. With no disciplines the array is empty,
            // but the winner and in-game prefabs are still set.
            character.ListOfDisciplineAthletes = list.ToArray();
            character.WinnerPrefab = athlete;
            character.InGamePrefab = athlete;
        }

        // World-scene parts the running screens use: fader, crowd, achievement unlocker, cameras.
        internal static void World(Transform root)
        {
            // Each object is created inactive, parented and filled, then activated. Its
            // components' Awake and OnEnable therefore run only after their fields are set.
            var fader = new GameObject("ScreenFader");
            fader.SetActive(false);
            fader.transform.SetParent(root);
            var screenFader = fader.AddComponent<ScreenFader>();
            screenFader.StateMachine = fader.AddComponent<Animator>();
            fader.AddComponent<FadeAnimation>().Fader = screenFader;
            fader.SetActive(true);
            var crowd = new GameObject("Crowd");
            crowd.SetActive(false);
            crowd.transform.SetParent(root);
            // The crowd's fields are filled while the object is still inactive.
            SessionHost.Fill(crowd.AddComponent<CrowdNoise>(), 1);
            crowd.SetActive(true);
            // This object is never deactivated, so SGAchievementUnlocker starts as soon as it is
            // added.
            var unlocker = new GameObject("AchievementUnlocker");
            unlocker.transform.SetParent(root);
            unlocker.AddComponent<SGAchievementUnlocker>();
            var cameras = new GameObject("SplitscreenCameras");
            cameras.SetActive(false);
            cameras.transform.SetParent(root);
            var manager = cameras.AddComponent<SplitscreenCameraManager>();
            // The default camera and the four split-screen cameras are new root objects, not
            // children of root. MultiplayerTests counts how many of them are active.
            manager.DefaultCamera = new GameObject("DefaultCamera").AddComponent<UnityEngine.Camera>();
            // Four slots hold one camera for each possible player.
            manager.Cameras = new UnityEngine.Camera[4];
            for (int i = 0; i < 4; i++)
                manager.Cameras[i] = new GameObject("Camera" + i).AddComponent<UnityEngine.Camera>();
            cameras.SetActive(true);
        }

        /// <summary>
        /// Content of the dash scene: the game logic for 100 m, the running UI with four lanes and
        /// four athlete slots, the HUD factory, and four breakdown rows.
        /// </summary>
        static void Build()
        {
            var logic = new GameObject("GameLogic").AddComponent<GameLogicModeRunningDash>();
            logic.DistanceToCover = 100f;
            // Every public instance field whose type derives from UnityEventBase and is still null
            // gets a new instance from its parameterless constructor. Without this, the
            // AddListener call on OnGo below would have no object to call.
            foreach (var f in logic.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(logic) == null)
                    f.SetValue(logic, System.Activator.CreateInstance(f.FieldType));
            // Went is cleared on each build, so a restarted race waits for its own start before
            // Play mashes again.
            Went = false;
            logic.OnGo.AddListener(() => Went = true);

            // The UI object stays inactive until the whole setup is done and is activated last.
            var go = new GameObject("RunningUI");
            go.SetActive(false);
            var ui = go.AddComponent<RunningDashUIController>();
            ui.SprintActionName = "Accelerate";
            ui.SprintMashingConfig = new SportGamesCollection.PuzzleLogic.ButtonSmashing.Configuration
                { TickLength = 0.05, ExpectedRequency = 5, IntensityScale = 1, FrequencyPullUpDeclineFactor = 0.5, FrequencySmoothingChangeFactor = 0.5 };
            // Set together with the mashing configuration before SessionHost.Fill fills the rest
            // of the controller.
            ui.PlayerVelocityFactor = 12f;
            SessionHost.Fill(ui, 0);
            // Each array has four slots, one per possible player.
            ui.Athletes = new GameObject[4];
            ui.AthleteCarriages = new GameObject[4];
            ui.AthleteCameras = new GameObject[4];
            ui.PerAthleteRunningLanes = new RunningLane[4];
            for (int i = 0; i < 4; i++)
            {
                ui.Athletes[i] = new GameObject("Placeholder" + i);
                ui.AthleteCarriages[i] = new GameObject("Carriage" + i);
                ui.AthleteCameras[i] = new GameObject("AthleteCamera" + i);
                // Lane i runs along z from (i, 0, 0) to (i, 0, 100), matching DistanceToCover. For
                // example, lane 2 goes from (2, 0, 0) to (2, 0, 100).
                var lane = new GameObject("Lane" + i).AddComponent<StraightRunningLane>();
                lane.LocalFrom = new Vector3(i, 0, 0);
                lane.LocalTo = new Vector3(i, 0, 100f);
                ui.PerAthleteRunningLanes[i] = lane;
            }
            // The factory stays inactive while its InstanceRoot and HUDRoot are set. The HUD it
            // copies from stays inactive.
            var factory = new GameObject("HUDs");
            factory.SetActive(false);
            factory.AddComponent<RectTransform>();
            factory.AddComponent<Canvas>();
            var hudFactory = factory.AddComponent<MultiPlayerHUDFactory>();
            hudFactory.InstanceRoot = new GameObject("HUDRoot").AddComponent<SplitScreenCanvasLayout>();
            var hud = new GameObject("HUD");
            hud.SetActive(false);
            SessionHost.Fill(hud.AddComponent<DashRunPlayerHUDUIController>(), 0);
            hudFactory.HUDRoot = hud;
            factory.SetActive(true);
            ui.HUDFactory = hudFactory;
            ui.BreakdownUI.RowDefinitions = new RunningBreakdownUIController.RowDefinition[4];
            for (int i = 0; i < 4; i++)
            {
                // The row is held in an object variable so that reflection's SetValue writes into
                // the same instance that is then cast back and stored. If RowDefinition is a value
                // type, writing to an unboxed local would change only a copy.
                object row = new RunningBreakdownUIController.RowDefinition { PlayerColors = new List<GameObject>(), TeamIcons = new List<GameObject>(), RowRoot = new GameObject("Row" + i) };
                // Every public TextMeshProUGUI field gets a new text object named after the field
                // plus the row index. For example, a field X on row 2 becomes "X2".
                foreach (var f in typeof(RunningBreakdownUIController.RowDefinition).GetFields())
                    if (f.FieldType == typeof(TextMeshProUGUI))
                        f.SetValue(row, new GameObject(f.Name + i).AddComponent<TextMeshProUGUI>());
                ui.BreakdownUI.RowDefinitions[i] = (RunningBreakdownUIController.RowDefinition)row;
            }
            // The breakdown starts hidden. Play confirms it only while it is shown.
            ui.BreakdownUI.CanvasRoot.SetActive(false);
            // Four empty target slots, one per possible athlete.
            ui.AllAthletesTargetGroup.m_Targets = new Cinemachine.CinemachineTargetGroup.Target[4];
            go.SetActive(true);
        }

        /// <summary>
        /// Shared between Build's OnGo listener, which sets it, and Play, which reads it.
        /// </summary>
        static bool Went;
        /// <summary>
        /// The name of the scene that holds the current race, recorded by Race.
        /// </summary>
        internal static string RaceScene;
        // Frames between two presses of the sprint button.
        internal static int MashEvery = 3;

        // A race from its loading on, run frame by frame until the session has moved on.
        internal static GameLogicModeRunningDash Race(int humans, System.Func<bool> over)
        {
            // Steps frames until a game logic mode exists and reports itself initialised.
            SessionHost.StepWhile(() => BaseGameLogicMode.Instance == null || !BaseGameLogicMode.Instance.IsInitialized);
            var race = (GameLogicModeRunningDash)BaseGameLogicMode.Instance;
            RaceScene = race.gameObject.scene.name;
            int frame = 0;
            // frame++ hands Play 0, 1, 2 and so on. On each step Play runs before over is checked,
            // and stepping stops as soon as over returns true.
            SessionHost.StepWhile(() => { Play(humans, frame++); return !over(); }, 20000);
            return race;
        }

        // The human players at the start screen, in the race and at the results, frame by frame:
        // they confirm the start screen and the breakdown and mash the sprint button from the gun on.
        internal static void Play(int humans, int frame)
        {
            // Before the dash scene is built, or once it is gone, there is no UI, and the frame
            // does nothing.
            var ui = Object.FindObjectOfType<RunningDashUIController>();
            if (ui == null)
                return;
            // On frames 0, 30, 60 and so on, whichever of the start screen and the breakdown is
            // showing gets its continue button pressed.
            if (ui.GameStartUI.CanvasRoot.activeSelf && frame % 30 == 0)
                ui.GameStartUI.ContinueButtonPressed();
            if (ui.BreakdownUI.CanvasRoot.activeSelf && frame % 30 == 0)
                ui.BreakdownUI.ContinueButtonPressed();
            // Players 0 to humans - 1 hold Accelerate on frames divisible by MashEvery after the
            // start and release it on all other frames. With MashEvery 3, it is down on frames 0,
            // 3, 6 and up on frames 1, 2, 4, 5. Before Went is set, it is held up.
            for (int p = 0; p < humans; p++)
                Rewired.ReInputHost.SetButton(p, SportGamesCollection.RewiredConsts.Action.Accelerate, Went && frame % MashEvery == 0);
        }
    }
}
