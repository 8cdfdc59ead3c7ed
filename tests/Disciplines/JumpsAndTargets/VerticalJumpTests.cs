/*
 * Plays the high jump and the pole vault to the standings, and checks the computer's height choice
 * and the ranking of tied results. Both full games build their scene with Rows and RunUp. Each
 * frame they hand input to Human, which passes every panel, runs, takes off and reacts, and they
 * force one foul on a chosen attempt. The height-choice test pins the random span to its ends with
 * HighThenLow. The ranking test drives GameLogicModePoleVault without a scene: its event listeners
 * feed scripted heights, and it reads the order back through Standings.
 */
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.UI.GameUI.HighJump;
using SportGamesCollection.UI.GameUI.PoleVault;
using SportGamesCollection.UI.GameUI.VerticalJump;
using TMPro;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;
using VerticalJumpPlayerState = SportGamesCollection.GameLogic.GameLogicModeVerticalJump.VerticalJumpPlayerState;

namespace Tests.Disciplines.JumpsAndTargets
{
    public class VerticalJumpTests
    {
        /// <summary>
        /// One height text per attempt in each of the four rows, plus name, rank and highlighted
        /// rank.
        /// </summary>
        private static VerticalJumpBreakdownUIController.RowDefinition[] Rows(int attempts)
        {
            var rows = new VerticalJumpBreakdownUIController.RowDefinition[4];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = new VerticalJumpBreakdownUIController.RowDefinition
                {
                    RowRoot = DisciplineStage.Canvas("Row" + i), PlayerName = Stage.Many<TextMeshProUGUI>(1, "Name")[0],
                    Heights = Stage.Many<TextMeshProUGUI>(attempts, "Height"), PlayerColors = new List<GameObject>(), TeamIcons = new List<GameObject>(),
                    Rank = Stage.Many<TextMeshProUGUI>(1, "Rank")[0], RankHighlighted = Stage.Many<TextMeshProUGUI>(1, "RankHi")[0]
                };
            return rows;
        }

        /// <summary>A straight run-up: accelerating for the first part, take-off window 4 to 8 m after it.</summary>
        private static void RunUp(float accelerate, System.Action<RunningLane, float, float, float> set)
        {
            var lane = new GameObject("InrunLane").AddComponent<StraightRunningLane>();
            // The lane ends 10 m past the acceleration segment, beyond the take-off window's end
            // at 8 m. With accelerate 25 the window is 29–33 and the lane reaches z 35.
            lane.LocalTo = new Vector3(0, 0, accelerate + 10);
            set(lane, accelerate, accelerate + 4, accelerate + 8);
        }

        /// <summary>
        /// The human's part on the screens: continues every shown panel, mashes accelerate during
        /// the run-up, takes off in the window unless this attempt is to be a foul, and holds
        /// the react button while told to.
        /// </summary>
        private static void Human(int frame, GameObject[] panels, System.Action continueAll, VerticalJumpInrunUIController inrun,
            Transform carriage, float window, bool jumpThisAttempt, int reactAction, bool react)
        {
            // continueAll presses every panel's continue at once whenever any panel shows.
            if (panels.Any(p => p.activeSelf)) continueAll();
            // Accelerate is mashed on even frames and only while the inrun screen is up.
            DisciplineStage.Hold(Action.Accelerate, inrun.CanvasRoot.activeSelf && frame % 2 == 0);
            // JumpUp is held while the carriage is between window + 0.5 and window + 3. For high
            // jump (window 29) that is z 29.5–32, inside the 29–33 take-off span; leaving it false
            // skips the take-off.
            DisciplineStage.Hold(Action.JumpUp, jumpThisAttempt && carriage.position.z >= window + 0.5f && carriage.position.z < window + 3f);
            // Holds the given react action for as long as react is true; high jump passes 0 and
            // false.
            DisciplineStage.Hold(reactAction, react);
        }

        [Fact]
        public void HighJumpPlaysFiveRoundsToTheStandings()
        {
            Fresh.Start();
            Random.InitState(7);
            var discipline = Stage.Description<HighJumpDescription>("HighJump");
            // Strengths 0.1, 0.5 and 0.9 for the three computers.
            var players = Stage.Players(discipline, 0.1f, 0.5f, 0.9f);
            Stage.Persistent(discipline, players);
            GameLogicModeHighJump logic = null;
            HighJumpUIController ui = null;
            EngineHost.SetSceneContent("HighJump", scene =>
            {
                logic = new GameObject("GameLogic").AddComponent<GameLogicModeHighJump>();
                ui = Stage.Add<HighJumpUIController>("HighJumpUI", u =>
                {
                    u.BreakdownUI.RowDefinitions = Rows(5);
                    var j = u.JumpingUI;
                    // Acceleration ends at 25 m and take-off is open from 29 m to 33 m.
                    RunUp(25, (lane, a, b, e) => { j.InrunLane = lane; j.InrunAccelerationSegmentLength = a; j.JumpOffBegin = b; j.JumpOffEnd = e; });
                    j.ActionAccelerate = Action.Accelerate; j.ActionJumpUp = Action.JumpUp;
                    j.QTEActionDefinitions = new HighJumpJumpingUIController.QTEActions
                        { ActionQTEUp = Action.HighJumpReactUp, ActionQTEDown = Action.HighJumpReactDown, ActionQTELeft = Action.HighJumpReactLeft, ActionQTERight = Action.HighJumpReactRight };
                });
            });
            DisciplineStage.Load(discipline, players, 200);
            var human = (VerticalJumpPlayerState)logic.PlayerStates[0];
            var j = ui.JumpingUI;
            // The three panels the human must pass, and the action that continues all of them.
            var panels = new[] { ui.GameStartUI.CanvasRoot, j.ChooseHeightUI.CanvasRoot, ui.BreakdownUI.CanvasRoot };
            System.Action next = () => { ui.GameStartUI.ContinueButtonPressed(); j.ChooseHeightUI.ContinueButtonPressed(); ui.BreakdownUI.ContinueButtonPressed(); };

            // The human leaves out the take-off on the second attempt: a foul.
            DisciplineStage.RunUntil(() => DisciplineStage.Standings.Rows[0].Points.Count == 1, 20000,
                f => Human(f, panels, next, j.InrunUI, j.AthleteCarriage, 29, human.attemptIndex != 1, 0, false));

            // Every attempt clears 170 except the second (attemptIndex 1), which has no take-off
            // and is recorded as 0.
            Assert.Equal(new[] { 170, 0, 170, 170, 170 }, human.attempts);
            Assert.Equal(1, human.Fouls);
            // No attempt of any player is left at -1 once the standings are written.
            Assert.All(logic.PlayerStates, s => Assert.DoesNotContain(-1, ((VerticalJumpPlayerState)s).attempts));
            // Here the human gets 1 point, and the computers in order get 2, 3 and 5.
            Assert.Equal(new[] { 1, 2, 3, 5 }, players.Select(p => DisciplineStage.Standings.Rows.First(r => r.Player == p).Points[0]));
        }

        [Fact]
        public void PoleVaultPlaysFiveRoundsToTheStandings()
        {
            Fresh.Start();
            Random.InitState(7);
            var discipline = Stage.Description<PoleVaultDescription>("PoleVault");
            var players = Stage.Players(discipline, 0.1f, 0.5f, 0.9f);
            Stage.Persistent(discipline, players);
            GameLogicModePoleVault logic = null;
            PoleVaultUIController ui = null;
            EngineHost.SetSceneContent("PoleVault", scene =>
            {
                logic = new GameObject("GameLogic").AddComponent<GameLogicModePoleVault>();
                ui = Stage.Add<PoleVaultUIController>("PoleVaultUI", u =>
                {
                    u.BreakdownUI.RowDefinitions = Rows(5);
                    var j = u.JumpingUI;
                    // Acceleration ends at 110 m and take-off is open from 114 m to 118 m, so
                    // Human's jump span is z 114.5–117.
                    RunUp(110, (lane, a, b, e) => { j.InrunLane = lane; j.InrunAccelerationSegmentLength = a; j.JumpOffBegin = b; j.JumpOffEnd = e; });
                    j.ActionAccelerate = Action.Accelerate; j.ActionJumpUp = Action.JumpUp; j.ActionReleasePole = Action.QuickActionA;
                    // A linear curve from (0, 0) to (1, 1) maps release time to tension one to
                    // one.
                    j.MapReleaseTimeToTension = AnimationCurve.Linear(0, 0, 1, 1);
                });
            });
            DisciplineStage.Load(discipline, players, 200);
            var human = (VerticalJumpPlayerState)logic.PlayerStates[0];
            var j = ui.JumpingUI;
            var panels = new[] { ui.GameStartUI.CanvasRoot, j.ChooseHeightUI.CanvasRoot, ui.BreakdownUI.CanvasRoot };
            System.Action next = () => { ui.GameStartUI.ContinueButtonPressed(); j.ChooseHeightUI.ContinueButtonPressed(); ui.BreakdownUI.ContinueButtonPressed(); };

            // The pole is let go high in its tension window, except on the fourth attempt, where
            // it is never let go: a late release, a foul.
            DisciplineStage.RunUntil(() => DisciplineStage.Standings.Rows[0].Points.Count == 1, 20000,
                f => Human(f, panels, next, j.InrunUI, j.AthleteCarriage, 114, true, Action.QuickActionA,
                    human.attemptIndex != 3 && j.ReleasePoleQTE.Animator.GetFloat("ThrowPoint") >= 0.85f && f % 2 == 0));

            // Clears 400 on every attempt but the fourth (index 3), where the release never
            // happens and the result is 0.
            Assert.Equal(new[] { 400, 400, 400, 0, 400 }, human.attempts);
            Assert.Equal(1, human.Fouls);
            Assert.Equal(new[] { 1, 2, 3, 5 }, players.Select(p => DisciplineStage.Standings.Rows.First(r => r.Player == p).Points[0]));
        }

        /// <summary>Gives the upper bound of the first range asked for, the lower bound after that.</summary>
        private class HighThenLow : VALTERO.Tools.IRandomNumberGenerator
        {
            /// <summary>
            /// Flips to false after the first float range, so only that one call returns max.
            /// </summary>
            private bool first = true;
            /// <summary>
            /// Integer ranges always return their lower bound.
            /// </summary>
            public int Range(int min, int max) { return min; }
            public float Range(float min, float max) { float v = first ? max : min; first = false; return v; }
        }

        [Fact]
        public void ComputerHeightChoiceKeepsASafeHeightOverAnEarlierRiskyOne()
        {
            // Strength 1 on the last high-jump attempt with 200 cm cleared: the top of the sampled
            // span is 264 cm (cleared with p < 0.5, the safety target), the bottom 248 cm (safe).
            int height = GameLogicModeVerticalJump.AIHeightChooser.ChooseHeight(new HighThenLow(), 200, 0f, 1f, 4, 5, 170, 266);
            // Clearing chance of the chosen height for strength 1 over the 170–266 span.
            float p = GameLogicModeVerticalJump.AIHeightChooser.ProbabilityOfClearingHeight(170, 266, 1f, height);

            // The bottom of the span, 248, is kept because its chance is above 0.5, while the
            // earlier top pick of 264 falls below it.
            Assert.Equal(248, height);
            Assert.True(p > 0.5f);
            Assert.True(GameLogicModeVerticalJump.AIHeightChooser.ProbabilityOfClearingHeight(170, 266, 1f, 264) < 0.5f);
        }

        /// <summary>The vertical-jump screens' standings model, as their breakdown and finish build it.</summary>
        private class Standings : VerticalJumpBaseUIController
        {
            /// <summary>
            /// Builds the breakdown's data model from the logic and returns the result the screens
            /// rank by.
            /// </summary>
            public static DisciplineResult Of(GameLogicModeVerticalJump logic) { return new BreakdownDataModel(logic).GetResult(); }
        }

        [Fact]
        public void FailedAttemptsAreFoulsAndTiesGoToTheEarlierClearThenFewerFouls()
        {
            Fresh.Start();
            // Runs the logic with no scene and no screens; the listeners below stand in for the
            // UI's part of each attempt.
            var logic = new GameObject("GameLogic").AddComponent<GameLogicModePoleVault>();
            // One row per player and one column per attempt; 0 is a failed attempt.
            int[][] heights = { new[] { 0, 420, 410, 0, 0 }, new[] { 420, 0, 0, 0, 0 }, new[] { 0, 420, 0, 400, 400 }, new[] { 0, 0, 0, 0, 0 } };
            // Answers each attempt with the scripted height for that player's current
            // attemptIndex.
            logic.ExecuteAttemptForPlayer.AddListener((done, i) =>
                done(new GameLogicModeVerticalJump.JumpResult { HeightInCentimeters = heights[i][((VerticalJumpPlayerState)logic.PlayerStates[i]).attemptIndex] }));
            // Passes on after every round without waiting.
            logic.AfterAttemptForAllPlayers.AddListener(done => done());
            bool completed = false;
            logic.AllAttemptsCompleted.AddListener(done => completed = true);
            var players = heights.Select((h, i) => new BaseGameLogicMode.PlayerDescription { Name = "P" + i }).ToArray();
            // Time is frozen during initialization and restored before the game begins.
            Time.timeScale = 0;
            logic.BeginInitialization(players);
            DisciplineStage.RunUntil(() => logic.IsInitialized, 50);
            Time.timeScale = 1;
            logic.BeginGame();
            DisciplineStage.RunUntil(() => completed, 200);

            // Fouls are the zeros per row: P0 has 3, P1 4, P2 2 and P3 5.
            Assert.Equal(new[] { 3, 4, 2, 5 }, logic.PlayerStates.Select(s => ((VerticalJumpPlayerState)s).Fouls));
            DisciplineResult result = Standings.Of(logic);
            // P1 cleared 420 on attempt 0 and leads. P2 and P0 both first cleared 420 on attempt
            // 1, so P2 goes ahead with 2 fouls against 3. P3 cleared nothing.
            Assert.Equal(new[] { "P1", "P2", "P0", "P3" }, result.GetResult().Select(r => r.Player.Name));
            Assert.Equal(new[] { 5, 3, 2, 0 }, result.GetResult().Select(r => r.Points));
        }
    }
}
