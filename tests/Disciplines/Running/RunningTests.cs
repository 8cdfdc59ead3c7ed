/*
 * Plays each running discipline from the start screen to the results breakdown. Each test resets
 * shared state with Fresh.Start, builds a RunningScene from a logic mode, screen controller, HUD
 * controller and description plus a callback that configures them, then calls Load. Extra input
 * actions are registered with Rewired.ReInputHost before Load. DisciplineStage.StepUntil then
 * advances 1/60 s frames, calling a per-frame lambda that holds or releases simulated buttons,
 * until a condition holds or the frame cap runs out. Listeners on the logic's events record what
 * happened, and the checks read the player states and the breakdown's "P<player>#<place>" strings.
 */
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.UI.GameUI.DashRun;
using SportGamesCollection.UI.GameUI.HurdlesRun;
using SportGamesCollection.UI.GameUI.LongDistanceRun;
using SportGamesCollection.UI.GameUI.RelayRun;
using HurdlesRunner = SportGamesCollection.UI.GameUI.HurdlesRun.Runner;
using LongDistanceRunner = SportGamesCollection.UI.GameUI.LongDistanceRun.Runner;
using RelayRunner = SportGamesCollection.UI.GameUI.RelayRun.Runner;
using UnityEngine;
using Xunit;
using static SportGamesCollection.GameLogic.GameLogicModeRunningHurdles;
using static SportGamesCollection.GameLogic.GameLogicModeRunningLongDistance;

namespace Tests.Disciplines.Running
{
    // The four running disciplines, each played through its screen controller to the results
    // breakdown, and the false-start rule they share.
    public class RunningTests
    {
        /// <summary>
        /// Action id registered as "Jump" in the hurdles test and held by the jump input there.
        /// </summary>
        private const int Jump = 5;
        /// <summary>
        /// Action id registered as "Ready"; the hurdles test registers the same number as the
        /// literal 6.
        /// </summary>
        private const int ReadyAction = 6;

        [Fact]
        public void HundredMetresDashPlaysToTheBreakdown()
        {
            Fresh.Start();
            var scene = Dash();
            var logic = (GameLogicModeRunningDash)scene.Logic;
            // Set by the OnGo listener; gating the mashing on it keeps the human from pressing
            // before the gun and false-starting.
            bool went = false;
            logic.OnGo.AddListener(() => went = true);
            // The human mashes the sprint button from the gun on: pressed every third frame.
            Assert.True(DisciplineStage.StepUntil(() => scene.BreakdownShown, 20000,
                f => DisciplineStage.Hold(RunningScene.SprintAction, went && f % 3 == 0), 1f / 60f));

            // Every player, computers included, must have finished before the breakdown is
            // accepted.
            Assert.All(logic.PlayerStates, s => Assert.True(((BaseGameLogicModeRunning.BaseRunningPlayerState)s).Finished));
            // The breakdown ranks come from the DisciplineResult (low time is best): the mashing
            // human wins, the computers follow by strength.
            Assert.Equal(new[] { "P0#1", "P3#2", "P2#3", "P1#4" }, scene.BreakdownRanks());
        }

        [Fact]
        public void SecondFalseStartDisqualifiesAndRanksLast()
        {
            Fresh.Start();
            var scene = Dash();
            var logic = (GameLogicModeRunningDash)scene.Logic;
            var human = (BaseGameLogicModeRunning.BaseRunningPlayerState)logic.PlayerStates[0];
            int falseStarts = 0, gos = 0;
            // The listener fails the test if anyone but player 0 false-starts, so the computers
            // are shown never to jump the gun.
            logic.OnFalseStart.AddListener((callback, player) => { Assert.Equal(0, player); falseStarts++; });
            // Counts guns, to show that the restarted start after the first false start never
            // reached a gun.
            logic.OnGo.AddListener(() => gos++);
            // The human mashes before every gun: the first false start restarts the race, the
            // second disqualifies, and the computers then run it alone.
            Assert.True(DisciplineStage.StepUntil(() => scene.BreakdownShown, 20000,
                f => DisciplineStage.Hold(RunningScene.SprintAction, f % 3 == 0), 1f / 60f));

            // Two false starts but one gun: the only gun fired after the disqualification, for the
            // computers' run.
            Assert.Equal(2, falseStarts);
            Assert.Equal(1, gos);
            Assert.True(human.IsDisqualified);
            Assert.False(human.Finished);
            // The disqualified human drops to fourth place, behind all three computers.
            Assert.Equal(new[] { "P3#1", "P2#2", "P1#3", "P0#4" }, scene.BreakdownRanks());
            // Row 3 is the fourth and last row, the disqualified human's, which shows "-" because
            // no time was run.
            Assert.Equal("-", scene.Ui.BreakdownUI.RowDefinitions[3].BestTimeSeconds.text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OneFalseStartLeavesTheNextStartClean(bool relay)
        {
            // The same false-start rule is checked on the dash and on the relay.
            Fresh.Start();
            var scene = relay ? Relay() : Dash();
            var human = (BaseGameLogicModeRunning.BaseRunningPlayerState)scene.Logic.PlayerStates[0];
            // The logic is typed as the base mode here, so OnGo is read by reflection as a public
            // field of whichever logic class was built.
            bool went = false;
            ((BaseGameLogicMode.GenericEvent)scene.Logic.GetType().GetField("OnGo").GetValue(scene.Logic)).AddListener(() => went = true);
            // The human mashes until the first false start, then waits for the gun.
            Assert.True(DisciplineStage.StepUntil(() => went || human.IsDisqualified, 20000,
                f => DisciplineStage.Hold(RunningScene.SprintAction, human.FalseStartCount == 0 && f % 3 == 0), 1f / 60f));

            // The loop stopped on the gun, not on disqualification: one false start is counted and
            // the human is still in the race.
            Assert.Equal(1, human.FalseStartCount);
            Assert.False(human.IsDisqualified);
        }

        /// <summary>
        /// Builds and loads a 100 m dash scene; the callback sets the sprint action name and the
        /// button-mashing tuning on the screen controller before Load.
        /// </summary>
        private static RunningScene Dash()
        {
            var scene = RunningScene.Build<GameLogicModeRunningDash, RunningDashUIController, DashRunPlayerHUDUIController, HundredMetresDashDescription>(100f, 1, (logic, ui) =>
            {
                ui.SprintActionName = "Sprint";
                ui.SprintMashingConfig = new SportGamesCollection.PuzzleLogic.ButtonSmashing.Configuration
                    { TickLength = 0.05, ExpectedRequency = 5, IntensityScale = 1, FrequencyPullUpDeclineFactor = 0.5, FrequencySmoothingChangeFactor = 0.5 };
                ui.PlayerVelocityFactor = 12f;
            });
            // Load runs after the callback, so the logic and UI start with the values set above.
            scene.Load();
            return scene;
        }
    

        [Fact]
        public void FourHundredMetresHurdlesPlaysToTheBreakdown()
        {
            Fresh.Start();
            var scene = RunningScene.Build<GameLogicModeRunningHurdles, RunningHurdlesUIController, RunningHurdlesPlayerHUDUIController, FourHundredMetresHurdlesDescription>(400f, 1, (logic, ui) =>
            {
                ui.SpeedUpActionName = "Sprint";
                ui.ReadyActionName = "Ready";
                ui.JumpActionName = "Jump";
                ui.RunnerParameters = new HurdlesRunner.SharedParameters
                {
                    BaseVelocity = 8, MaximumSpeed = 10, StaminaReplenishRate = 0.2f, StaminaDepletionSpeed = 0.4f, SpeedBonusPerStamina = 6,
                    SpeedBonusDurationPerStamina = 2, LowStaminaThreshold = 0.1f, LowStaminaSpeed = 5, StumbleTime = 1, StumbleVelocity = 2, StaminaDepletionPerSpeedup = 0.1f
                };
                // The logic and the UI share the same per-athlete lane objects, so the hurdles
                // placed below belong to the lanes the runners use.
                logic.Lanes = ui.PerAthleteRunningLanes;
                logic.StartCanJump = 3; logic.FailedCanJump = 0.5f;
                logic.BeginBestJumpZone = 1.5f; logic.EndBestJumpZone = 1; logic.BeginOkayJumpZone = 2.5f; logic.EndOkayJumpZone = 0.5f;
                // Ten hurdles per lane, the first at 45 m and then every 35 m.
                logic.HurdleRoots = new GameObject[4];
                // One hurdle root for each of the four lanes, matching the four athletes.
                for (int lane = 0; lane < 4; lane++)
                {
                    logic.HurdleRoots[lane] = new GameObject("HurdleLane" + lane);
                    for (int h = 0; h < 10; h++)
                    {
                        var hurdle = RunningScene.Fill(new GameObject("Hurdle").AddComponent<Hurdle>());
                        // Each hurdle renderer gets a one-element material array built from a null
                        // shader.
                        hurdle.Renderer.sharedMaterials = new[] { new Material((Shader)null) };
                        hurdle.transform.SetParent(logic.HurdleRoots[lane].transform);
                        // The probe gets 45 + 35·h (h = 0 gives 45, h = 9 gives 360) and its lane.
                        // NextHurdleWithin assumes the same spacing.
                        var probe = hurdle.gameObject.AddComponent<RunningLaneProbe>();
                        probe.S = 45 + 35 * h;
                        probe.On = ui.PerAthleteRunningLanes[lane];
                    }
                }
                // The UI is given the same hurdle roots the logic uses.
                ui.HurdleLanes = logic.HurdleRoots;
            }, typeof(RunningHurdlesGeneralUIController));
            // Jump and Ready are registered before Load so the scene finds them when it loads.
            Rewired.ReInputHost.AddAction(Jump, "Jump");
            Rewired.ReInputHost.AddAction(6, "Ready");
            scene.Load();
            // Player 0 is the human; its state supplies Stamina, CanJump and Distance to the input
            // lambda.
            var human = (RunningHurdlesPlayerState)scene.Logic.PlayerStates[0];
            var logic = (GameLogicModeRunningHurdles)scene.Logic;
            bool went = false;
            logic.OnGo.AddListener(() => went = true);
            int perfect = 0, failed = 0;
            // Only player 0's perfect and failed jumps are counted.
            logic.OnHurdleJump.AddListener((player, info) =>
            {
                if (player == 0 && info == RunningHurdlesPlayerState.JumpInfo.Perfect) perfect++;
                if (player == 0 && info == RunningHurdlesPlayerState.JumpInfo.Fail) failed++;
            });
            // The human sprints while stamina lasts and jumps once inside a hurdle's best zone.
            Assert.True(DisciplineStage.StepUntil(() => scene.BreakdownShown, 10000, f =>
            {
                // Sprinting only above 0.3 stamina keeps a reserve, so the runner does not drop to
                // the low-stamina speed.
                DisciplineStage.Hold(RunningScene.SprintAction, went && human.Stamina > 0.3f);
                // At MaximumSpeed 10 a 1/60 s frame covers about 0.17 m, so the first frame at or
                // under 1.4 m to the next hurdle falls between about 1.23 and 1.4 m.
                DisciplineStage.Hold(Jump, human.CanJump && NextHurdleWithin(human.Distance, 1.4f));
            }, 1f / 60f));

            Assert.Equal(0, failed);
            Assert.True(perfect > 0);
            // Only the human's win is fixed; the computers may finish in any order behind it.
            Assert.Matches("^P0#1 P[1-3]#2 P[1-3]#3 P[1-3]#4$", string.Join(" ", scene.BreakdownRanks()));
        }

        /// <summary>
        /// Finds the next hurdle at or ahead of distance, using the same 45 + 35·h spacing as the
        /// course. Examples: 100 m gives ceil(55/35) = 2, hurdle 115, 15 m away. 30 m gives a
        /// negative quotient, clamped to 0, so the hurdle is at 45. Exactly 80 m gives 0 m, which
        /// counts as within.
        /// </summary>
        private static bool NextHurdleWithin(float distance, float metres)
        {
            float toNext = (45 + 35 * Mathf.Max(0, Mathf.CeilToInt((distance - 45) / 35f))) - distance;
            return toNext <= metres;
        }
    

        [Fact]
        public void EightHundredMetresPlaysToTheBreakdown()
        {
            Fresh.Start();
            var scene = RunningScene.Build<GameLogicModeRunningLongDistance, RunningLongDistanceUIController, LongDistanceRunPlayerHUDUIController, EighthundredMetresDescription>(800f, 1, (logic, ui) =>
            {
                // This screen controller takes action ids, not the action names the dash and
                // hurdles controllers take.
                ui.SpeedUpActionId = RunningScene.SprintAction;
                ui.ReadyActionId = ReadyAction;
                ui.RunnerParameters = new LongDistanceRunner.SharedParameters
                    { BaseVelocity = 7, MaximumSpeed = 9, StaminaReplenishRate = 0.1f, StaminaDepletionSpeed = 0.3f, SpeedBonusPerStamina = 6, SpeedBonusDurationPerStamina = 2 };
            }, typeof(LongDistanceRunGeneralUIController));
            Rewired.ReInputHost.AddAction(ReadyAction, "Ready");
            scene.Load();
            var logic = (GameLogicModeRunningLongDistance)scene.Logic;
            var human = (LongDistancePlayerState)logic.PlayerStates[0];
            bool went = false;
            logic.OnGo.AddListener(() => went = true);
            // The human holds "ready" until the gun, then sprints while stamina lasts.
            Assert.True(DisciplineStage.StepUntil(() => scene.BreakdownShown, 10000, f =>
            {
                // Ready is held only until the gun; sprinting takes over after it.
                DisciplineStage.Hold(ReadyAction, !went);
                DisciplineStage.Hold(RunningScene.SprintAction, went && human.Stamina > 0.3f);
            }, 1f / 60f));

            Assert.Matches("^P0#1 P[1-3]#2 P[1-3]#3 P[1-3]#4$", string.Join(" ", scene.BreakdownRanks()));
        }
    

        /// <summary>
        /// Builds and loads a relay scene whose handovers use quick-time presses on actions 10..13.
        /// </summary>
        private static RunningScene Relay()
        {
            var scene = RunningScene.Build<GameLogicModeRunningRelay, RunningRelayUIController, RunningRelayPlayerHUDUIController, FourXHundredMetresRelayDescription>(400f, 1, (logic, ui) =>
            {
                logic.RelayDistance = 100f;
                logic.Lanes = ui.PerAthleteRunningLanes;
                ui.SpeedUpActionName = "Sprint";
                ui.SwitchActionName = "Switch";
                // Up, right, down, left: actions 10..13.
                ui.QTEActionDefinitions = new RunningRelayUIController.QTEActions { ActionQTEUp = 10, ActionQTERight = 11, ActionQTEDown = 12, ActionQTELeft = 13 };
                // The perfect window is 0.05 and the good window 0.15, both inside the runner's
                // QTEMaxPressTime of 0.3.
                ui.perfectPressTime = 0.05f;
                ui.goodPressTime = 0.15f;
                ui.RunnerParameters = new RelayRunner.SharedParameters
                {
                    ButtonMashingConfig = new SportGamesCollection.PuzzleLogic.ButtonSmashing.Configuration
                        { TickLength = 0.05, ExpectedRequency = 5, IntensityScale = 1, FrequencyPullUpDeclineFactor = 0.5, FrequencySmoothingChangeFactor = 0.5 },
                    PlayerVelocityFactor = 12, StumbleTime = 1, StumbleVelocity = 2, QTEMaxPressTime = 0.3f, BoostTime = 1, BoostOkTime = 0.5f, BoostVelocity = 2
                };
            }, typeof(RunningRelayGeneralUIController), typeof(RunningRelayQualityQTEUIController), typeof(RunningRelayQTEResultController));
            // Registers action 7 as "Switch", the name given to SwitchActionName above.
            Rewired.ReInputHost.AddAction(7, "Switch");
            scene.Load();
            return scene;
        }

        [Fact]
        public void FourTimesHundredMetresRelayPlaysToTheBreakdown()
        {
            Fresh.Start();
            var scene = Relay();
            var logic = (GameLogicModeRunningRelay)scene.Logic;
            bool went = false;
            logic.OnGo.AddListener(() => went = true);
            RunningRelayQualityQTEUIController qte = null;
            int perfectHandovers = 0;
            // The human mashes from the gun and, at each handover, presses the shown direction
            // when the timing marker reaches its mark.
            Assert.True(DisciplineStage.StepUntil(() => scene.BreakdownShown, 20000, f =>
            {
                DisciplineStage.Hold(RunningScene.SprintAction, went && f % 3 == 0);
                // The QTE controller is looked up each frame until it exists; before then only the
                // sprint input is fed.
                if (qte == null) qte = Object.FindObjectOfType<RunningRelayQualityQTEUIController>();
                if (qte == null) return;
                bool shown = qte.Animator.GetBool("Enabled");
                float marker = qte.Animator.GetFloat("ThrowPoint");
                // Indexed by the animator's Variant: 0 gives 10 (Up), 1 gives 12 (Down), 2 gives
                // 13 (Left), 3 gives 11 (Right).
                int[] actions = { 10, 12, 13, 11 }; // Variant order: Up, Down, Left, Right
                // Only the action for the shown variant is held, and only once the marker reaches
                // 0.985; the other three are released.
                for (int v = 0; v < 4; v++)
                    DisciplineStage.Hold(actions[v], shown && v == qte.Animator.GetInteger("Variant") && marker >= 0.985f);
                // The comment's animation would consume its trigger.
                var perfect = qte.GetComponent<RunningRelayQTEResultController>().Perfect.Animator;
                // Without the reset the bool stays true and one handover would be counted again on
                // every later frame.
                if (perfect.GetBool("Enable")) { perfectHandovers++; perfect.ResetTrigger("Enable"); }
            }, 1f / 60f));

            // At least one handover must land as perfect with the late-marker timing above.
            Assert.True(perfectHandovers > 0);
            Assert.Matches("^P0#1 P[1-3]#2 P[1-3]#3 P[1-3]#4$", string.Join(" ", scene.BreakdownRanks()));
        }
    
    }
}
