/*
 * Drives the bobsled and luge disciplines through the test engine host. Each scene-based test
 * builds a bare sled prefab, a two-sector track and the screen objects inside each scene's content
 * callback, loads the discipline, then steps frames while it presses buttons and sends the trigger
 * entries that physics would otherwise report. The content callbacks fill the locals the later
 * steps read, so every test calls EngineHost.Reset, then registers scene content, and only then
 * calls Load. The last test skips the scenes and drives GameLogicModeBobsled through its event
 * listeners, answering each attempt with scripted times to check order, computer times and points.
 */
using System;
using System.Linq;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Bobsled;
using SportGamesCollection.GameLogic.IceTrackCommon;
using SportGamesCollection.UI.GameUI.Bobsled;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.IcedTrackDriving;
using SportGamesCollection.UI.GameUI.Luge;
using UnityEngine;
using Xunit;
using static Tests.Disciplines.DisciplineStage;
using static Tests.Disciplines.Ice.IceScene;

namespace Tests.Disciplines.Ice
{
    public class IceTrackTests
    {
        /// <summary>
        /// Rewired action ids passed to Press and ReInputHost.SetButton; SledStart and LugePush
        /// share the same id.
        /// </summary>
        private const int SledStart = 48, SledJump = 49, LugePush = 48, LugeUp = 53, LugeDown = 54;

        /// <summary>
        /// The smallest track the run logic reads: two timed sectors (a SectorGroup with its
        /// trigger children and the computer's reference times) and, in a scene, a start point.
        /// No spline: the sled is carried along the track by physics, which is not here.
        /// </summary>
        private static SectorGroup Sectors()
        {
            var group = new GameObject("Sectors").AddComponent<SectorGroup>();
            // With ComputerStrength 0 the last test expects the computer's total to be exactly
            // this bad reference, 90 s.
            group.FinalReferenceTimeBad = 90f;
            group.FinalReferenceTimePerfect = 60f;
            for (int i = 0; i < 2; i++)
            {
                var trigger = Trigger<BoxCollider>("Sector" + i, group.transform).gameObject;
                // Reference times grow per sector: sector 0 gets 30 bad and 20 perfect, sector 1
                // gets 60 and 40. The last test reads the bad column back as the computer's
                // splits, {30, 60}.
                group.Sectors.Add(new SectorGroup.Sector { Trigger = trigger, ReferenceTimeBad = 30f * (i + 1), ReferenceTimePerfect = 20f * (i + 1) });
            }
            return group;
        }

        /// <summary>
        /// The caller's setup receives the discipline's sled component, the vehicle and the
        /// animator, so each test wires its own fields. The prefab stays inactive, so its
        /// components do not wake until a copy is activated.
        /// </summary>
        private static GameObject SledPrefab<T>(Action<T, IceTrackVehicle, Animator> setup) where T : IceTrackDrivableVehicleBase
        {
            var prefab = new GameObject("Sled");
            prefab.SetActive(false);
            prefab.AddComponent<BoxCollider>();
            var vehicle = prefab.AddComponent<IceTrackVehicle>();
            vehicle.VehicleRigidbody = prefab.AddComponent<Rigidbody>();
            // The velocity checks depend on this mass: an impulse of 150 on 10 kg gives 15 m/s.
            vehicle.VehicleRigidbody.mass = 10f;
            vehicle.COM = new GameObject("COM").transform;
            vehicle.COM.SetParent(prefab.transform, false);
            // The vehicle gets an empty axle list, so it has no wheels; the sled only moves by
            // impulses and by the velocities the tests set.
            vehicle.AxleInfos = new System.Collections.Generic.List<IceTrackVehicle.AxleInfo>();
            vehicle.Config = ScriptableObject.CreateInstance<IceTrackVehicleConfig>();
            vehicle.Config.MaxSteeringAngle = 20f;
            setup(prefab.AddComponent<T>(), vehicle, prefab.AddComponent<Animator>());
            return prefab;
        }

        /// <summary>
        /// The human is at index 0, which AssertHumanWonBothRunsAndTheDiscipline reads. The
        /// computer has strength 0, so its times are the bad references and a human time under 30 s
        /// beats it.
        /// </summary>
        private static BaseGameLogicMode.PlayerDescription[] Players(CharacterTypeB character)
        {
            return new[]
            {
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "P1", Flag = 0 },
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "COM1", Flag = 1, IsComputer = true, ComputerStrength = 0f }
            };
        }

        /// <summary>The player clicks on through the start screen and the result tables.</summary>
        private static Action Clicks(CommonGameStartUIController start, IcedTrackDrivingIntermediateResultUICanvas intermediate, IcedTrackDrivingBreakdownUIController breakdown)
        {
            // The action is called once per stepped frame. Each continue button is pressed only
            // while its screen's animator shows it: the start screen until its "Disable" flag is
            // set, and the result screens while "Enable" is set.
            return () =>
            {
                if (!Anim(start.CanvasRoot).GetBool("Disable")) start.ContinueButtonPressed();
                if (Anim(intermediate.CanvasRoot).GetBool("Enable")) intermediate.ContinueButtonPressed();
                if (Anim(breakdown.CanvasRoot).GetBool("Enable")) breakdown.ContinueButtonPressed();
            };
        }

        /// <summary>
        /// Expects both human run times between 1 and 30 s, well under the computer's 90, and
        /// points of 5 for P1 and 3 for COM1.
        /// </summary>
        private static void AssertHumanWonBothRunsAndTheDiscipline(GameLogicModeIcedTrackDriving logic)
        {
            var human = (GameLogicModeIcedTrackDriving.IcedTrackPlayerState)logic.PlayerStates[0];
            Assert.All(human.AttemptTimes, t => Assert.InRange(t, 1f, 30f));
            // Each split is the run's clock at that sector's trigger, the total at the finish's.
            float[] splits = human.attempts[0].SectorTimes;
            Assert.True(splits[0] > 0f && splits[1] > splits[0] && human.attempts[0].TotalTime > splits[1]);
            // The discipline's result reached the session's standings: the faster human 5, the computer 3.
            Assert.Equal(new[] { "P1", "COM1" }, Standings.Rows.Select(r => r.Player.Name));
            Assert.Equal(new[] { 5, 3 }, Standings.Rows.Select(r => r.GetSum()));
        }

        [Fact]
        public void BobsledIsPushedJumpedAndTimedThroughTwoRunsToTheResult()
        {
            EngineHost.Reset();
            var discipline = Description("BobsledDescription", "Assets/Scenes/Bobsled.unity", "Assets/Scenes/BobsledTrack01.unity");
            var prefab = SledPrefab<Bobsledder>((sled, vehicle, anim) =>
            {
                sled.Vehicle = vehicle;
                sled.BobsledderAnimator = sled.Player1Animator = sled.Player2Animator = anim;
            });
            var players = Players(Character(discipline, prefab));
            Persistent(discipline, players);

            BobsledUIController ui = null;
            BobsledRunningUIController run = null;
            GameObject placeholder = null;
            EngineHost.SetSceneContent("Assets/Scenes/Bobsled.unity", scene =>
            {
                new GameObject("Logic").AddComponent<GameLogicModeBobsled>();
                run = Add<BobsledRunningUIController>(new GameObject("RunningUI"));
                ui = Add<BobsledUIController>(new GameObject("UI"), c => c.ThrowingUI = run);
                // The check after loading uses Unity's overloaded ==, which treats a destroyed
                // object as null.
                placeholder = new GameObject("EditorAthlete");
                placeholder.transform.SetParent(ui.AthleteAnchor.transform, false);
            });
            SectorGroup sectors = null;
            Collider jump = null, redLine = null, finish = null;
            EngineHost.SetSceneContent("Assets/Scenes/BobsledTrack01.unity", scene =>
            {
                sectors = Sectors();
                var start = new GameObject("Start");
                jump = Trigger<BoxCollider>("StartJumping", start.transform);
                redLine = Trigger<BoxCollider>("RedLine", start.transform);
                finish = Trigger<BoxCollider>("Finish", start.transform);
                Add<BobsledStartPoint>(start, p => { p.StartJumpingCollider = jump; p.RedLineCollider = redLine; p.FinishLineCollider = finish; });
            });
            // Load needs the content callbacks registered above; up to 2000 frames are allowed for
            // the discipline to come up.
            Load(discipline, players, 2000);
            var logic = (GameLogicModeIcedTrackDriving)BaseGameLogicMode.Instance;
            Assert.Equal(1f, Time.timeScale);
            var clicks = Clicks(ui.GameStartUI, ui.IntermediateResultUI, ui.BreakdownUI);
            // The athlete left under the anchor in the editor makes way for the players' sleds.
            Assert.True(placeholder == null);
            var countdown = Anim(run.CountdownUI.CanvasRoot);
            var controls = Anim(run.ControlsUI.CanvasRoot);

            for (int attempt = 0; attempt < 2; attempt++)
            {
                // The result screens are clicked through while waiting. The trigger is reset
                // afterwards so that the second attempt waits for a fresh "Go" instead of seeing
                // the old one.
                RunUntil(() => countdown.GetBool("Go"), 2000, clicks);
                countdown.ResetTrigger("Go");
                var sled = ui.Athletes[0];
                Press(SledStart);
                RunUntil(() => controls.GetBool("SpeedEnabled"), 100);
                // Each Press steps two 0.05 s frames, so these eight presses span 0.8 s of game
                // time.
                for (int i = 0; i < 8; i++) Press(SledStart);
                // Go's start impulse (150 on 10 kg) is kept; the pushing force needs the simulation.
                Assert.Equal(15f, sled.GetComponent<Rigidbody>().velocity.z, 3);
                // Physics would report these as the sled slides through the track's triggers.
                Enter(jump, sled.GetComponent<Collider>());
                // The jump is only pressed once the controls screen enables it; a press sent
                // before that would have no effect on the flag being waited for.
                RunUntil(() => controls.GetBool("JumpEnabled"), 100);
                Press(SledJump);
                RunUntil(() => controls.GetBool("CornerControlsEnabled"), 100);
                foreach (var sector in sectors.Sectors)
                {
                    // Twenty frames between the trigger entries give each sector a nonzero time,
                    // so the splits strictly increase as the final assertion requires.
                    Run(20);
                    Enter(sector.Trigger.GetComponent<Collider>(), sled.GetComponent<Collider>());
                }
                Enter(finish, sled.GetComponent<Collider>());
                // The run has ended once the finish entry has switched the corner controls off.
                RunUntil(() => !controls.GetBool("CornerControlsEnabled"), 100);
                // Stopped in the outrun while the screen fades out: no crash for the next run.
                sled.GetComponent<Rigidbody>().velocity = Vector3.zero;
            }
            // The wait ends when the first standings row holds one points entry, meaning the
            // discipline's result has been recorded. The player keeps clicking through the result
            // screens until then.
            RunUntil(() => Standings.Rows[0].Points.Count == 1, 3000, clicks);
            AssertHumanWonBothRunsAndTheDiscipline(logic);
        }

        [Fact]
        public void LugeStartQuickTimeEventsAndPushPhaseLeadToTimedRunsAndTheResult()
        {
            EngineHost.Reset();
            var discipline = Description("LugeDescription", "Assets/Scenes/Luge.unity", "Assets/Scenes/LugeTrack01.unity");
            var prefab = SledPrefab<SportGamesCollection.GameLogic.Luge.Luge>((sled, vehicle, anim) =>
            {
                sled.Vehicle = vehicle;
                sled.LugeAnimator = anim;
            });
            var players = Players(Character(discipline, prefab));
            Persistent(discipline, players);

            LugeUIController ui = null;
            LugeRunningUIController run = null;
            EngineHost.SetSceneContent("Assets/Scenes/Luge.unity", scene =>
            {
                new GameObject("Logic").AddComponent<GameLogicModeLuge>();
                run = Add<LugeRunningUIController>(new GameObject("RunningUI"));
                ui = Add<LugeUIController>(new GameObject("UI"), c => c.ThrowingUI = run);
            });
            SectorGroup sectors = null;
            Collider finish = null;
            EngineHost.SetSceneContent("Assets/Scenes/LugeTrack01.unity", scene =>
            {
                sectors = Sectors();
                var start = new GameObject("Start");
                finish = Trigger<BoxCollider>("Finish", start.transform);
                Add<LugeStartPoint>(start, p => p.FinishLineCollider = finish);
            });
            Load(discipline, players, 2000);
            var logic = (GameLogicModeIcedTrackDriving)BaseGameLogicMode.Instance;
            var clicks = Clicks(ui.GameStartUI, ui.IntermediateResultUI, ui.BreakdownUI);

            // In the first run the player answers each prompt late in its window (a late press
            // rates best); in the second he lets every prompt pass. He mashes the push button while
            // its prompt shows; one frame pressed, one released.
            var prompts = new[] { (run.Phase01Down, LugeDown), (run.Phase01Up, LugeUp), (run.Phase03Down, LugeDown) };
            // pressed holds the action currently held down, with -1 meaning none. attempt is
            // captured by the lambda, so the loop's increment switches the player to the second
            // run's behaviour of answering no prompts.
            int pressed = -1, attempt = 0;
            Action player = () =>
            {
                clicks();
                // A button held since the last frame is released and nothing else happens this
                // frame, which gives the one-frame-down, one-frame-up rhythm.
                if (pressed >= 0) { Rewired.ReInputHost.SetButton(0, pressed, false); pressed = -1; return; }
                foreach (var (qte, action) in prompts)
                    if (attempt == 0 && qte.Animator.GetBool("Enabled") && qte.Animator.GetFloat("ThrowPoint") >= 0.8f) pressed = action;
                // The push button overrides any quick-time answer chosen in the same frame, and it
                // is mashed in both runs.
                if (run.Phase02Button.Animator.GetBool("Enabled")) pressed = LugePush;
                if (pressed >= 0) Rewired.ReInputHost.SetButton(0, pressed, true);
            };
            var controls = Anim(run.ControlsUI.CanvasRoot);
            for (; attempt < 2; attempt++)
            {
                // Controls become enabled once the start phase is over, so the sled's velocity can
                // be checked right after this wait.
                RunUntil(() => controls.GetBool("Enabled"), 2000, player);
                var sled = ui.Athletes[0].GetComponent<SportGamesCollection.GameLogic.Luge.Luge>();
                // Release and lay-down impulses (up to 1000 and 200 on 10 kg) are kept: a good start;
                // unanswered prompts rate nothing.
                Assert.InRange(sled.Vehicle.VehicleRigidbody.velocity.z, attempt == 0 ? 80f : 0f, attempt == 0 ? 120f : 10f);
                foreach (var sector in sectors.Sectors)
                {
                    Run(20);
                    Enter(sector.Trigger.GetComponent<Collider>(), sled.GetComponent<Collider>());
                }
                Enter(finish, sled.GetComponent<Collider>());
                RunUntil(() => !controls.GetBool("Enabled"), 100);
                // The sled brakes to a stop in the outrun while the screen fades out (as physics
                // would have it); that is no crash for the next run.
                sled.Vehicle.VehicleRigidbody.velocity = Vector3.zero;
            }
            RunUntil(() => Standings.Rows[0].Points.Count == 1, 3000, clicks);
            AssertHumanWonBothRunsAndTheDiscipline(logic);
        }

        [Fact]
        public void ComputerTimesAndBestRunsComeFirstAndACrashedRunEndsThePlayersDayInLastPlace()
        {
            EngineHost.Reset();
            var discipline = Description("BobsledDescription", "Assets/Scenes/Bobsled.unity", "Assets/Scenes/BobsledTrack01.unity");
            // These players carry no Character, because no sled is ever spawned: every attempt is
            // answered by the listener below.
            var players = new[]
            {
                new BaseGameLogicMode.PlayerDescription { Name = "Crasher", Flag = 0 },
                new BaseGameLogicMode.PlayerDescription { Name = "Driver", Flag = 1 },
                // Strength 0 stays 0 through the jitter: the bad reference times.
                new BaseGameLogicMode.PlayerDescription { Name = "COM", Flag = 2, IsComputer = true, ComputerStrength = 0f }
            };
            Persistent(discipline, players);
            // The group is created bare, with no track scene. Its bad reference times are what the
            // computer's results are expected to match.
            Sectors();
            var logic = new GameObject("Logic").AddComponent<GameLogicModeBobsled>();
            // Run times per attempt index. Crasher's 0 s stands for a crashed run, and the entries
            // it is never asked for are ignored.
            var runs = new System.Collections.Generic.Dictionary<string, float[]> { ["Crasher"] = new[] { 0f, 40f }, ["Driver"] = new[] { 50f, 45f } };
            var seen = new System.Collections.Generic.List<string>();
            // The listener records each driven attempt as name@best total, with -1 when there is
            // no best run yet. It then answers with the scripted time and sets the first split to
            // a third of it: 50 s gives about 16.667 s, which is checked below.
            logic.ExecuteAttemptForPlayer.AddListener((done, index, best) =>
            {
                var state = (GameLogicModeIcedTrackDriving.IcedTrackPlayerState)logic.PlayerStates[index];
                seen.Add(state.Description.Name + "@" + (best.HasValue ? best.Value.TotalTime : -1f));
                var result = new GameLogicModeIcedTrackDriving.RunResult(2) { TimeInSeconds = runs[state.Description.Name][state.attemptIndex] };
                result.SectorTimings[0] = result.TimeInSeconds / 3f;
                done(result);
            });
            // Every hand-off completes at once, so attempts follow each other without any screen
            // in between.
            logic.AfterAttemptForAllPlayers.AddListener(done => done());
            bool finished = false;
            logic.AllAttemptsCompleted.AddListener(done => { finished = true; done(); });
            Time.timeScale = 0f;
            logic.BeginInitialization(players);
            RunUntil(() => logic.IsInitialized, 200);
            Time.timeScale = 1f;
            logic.BeginGame();
            RunUntil(() => finished, 2000);

            // The computer's time of a round is set before anyone drives it, so it is the first
            // best run; a crash (0 s) never is, and the crasher's second run is not driven at all.
            Assert.Equal(new[] { "Crasher@90", "Driver@90", "Driver@50" }, seen);
            var com = (GameLogicModeIcedTrackDriving.IcedTrackPlayerState)logic.PlayerStates[2];
            // The computer gets 90 s in both rounds, FinalReferenceTimeBad, and its splits equal
            // the sectors' bad references.
            Assert.Equal(new[] { 90f, 90f }, com.AttemptTimes);
            Assert.Equal(new[] { 30f, 60f }, com.attempts[1].SectorTimes);
            // The crash recorded 0 s, and -1 marks the second run, which was never driven.
            Assert.Equal(new[] { 0f, -1f }, ((GameLogicModeIcedTrackDriving.IcedTrackPlayerState)logic.PlayerStates[0]).AttemptTimes);
            Assert.Equal(50f / 3f, ((GameLogicModeIcedTrackDriving.IcedTrackPlayerState)logic.PlayerStates[1]).attempts[0].SectorTimes[0], 3);

            // Two runs added up, the lowest total first; the crashed day scores nothing.
            var model = new IcedTrackDrivingBreakdownDataModel(logic);
            // Totals: Driver 50 + 45 = 95 s, COM 90 + 90 = 180 s. The crasher ranks last despite
            // the lowest recorded numbers.
            Assert.Equal(new[] { "Driver", "COM", "Crasher" }, Enumerable.Range(0, 3).Select(i => model.GetPlayerDescription(i).Name));
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(model.GetRank));
            var result = model.GetResult();
            Assert.Equal(new[] { 5, 3, 0 }, new[] { players[1], players[2], players[0] }.Select(p => result.GetResultFor(p).Points));
        }
    }
}
