/*
 * Plays the archery discipline from load to standings, and separately samples the computer's
 * arrows. The full game builds the scene's logic and screens inside EngineHost.SetSceneContent,
 * using Rows and Aiming to fill the breakdown rows and the aiming screen. It loads them with one
 * human and three computers, then steers the human's input frame by frame until the standings gain
 * their first entry. The second test calls the CPU AI's sampler directly under a fixed seed and
 * checks which rings come out and how often.
 */
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Archery;
using TMPro;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;
using ArcheryPlayerState = SportGamesCollection.GameLogic.GameLogicModeArchery.ArcheryPlayerState;

namespace Tests.Disciplines.JumpsAndTargets
{
    public class ArcheryTests
    {
        /// <summary>
        /// Four breakdown rows, one per player: each row's four texts become name, total, rank and
        /// highlighted rank, and it gets three per-set texts for PointsPerRound.
        /// </summary>
        private static ArcheryBreakdownUIController.RowDefinition[] Rows()
        {
            var rows = new ArcheryBreakdownUIController.RowDefinition[4];
            for (int i = 0; i < rows.Length; i++)
            {
                var texts = Stage.Many<TextMeshProUGUI>(4, "Text");
                rows[i] = new ArcheryBreakdownUIController.RowDefinition
                {
                    RowRoot = DisciplineStage.Canvas("Row" + i), PlayerName = texts[0], PointsPerRound = Stage.Many<TextMeshProUGUI>(3, "Set"),
                    TotalPoints = texts[1], Rank = texts[2], RankHighlighted = texts[3], PlayerColors = new List<GameObject>(), TeamIcons = new List<GameObject>()
                };
            }
            return rows;
        }

        /// <summary>
        /// Fills the aiming screen. The action names match those Stage.Persistent registers. The
        /// moving-target config has empty noise layers, cursor limit 1.5 and tick 0.01. Three
        /// arrows are set 5 units apart, the world target sits 70 units down z, and the hit area
        /// spans 2 by 2 around its centre.
        /// </summary>
        private static void Aiming(ArcheryAimingUIController a)
        {
            a.FireActionName = "Shoot"; a.HorizontalAimAxisName = "AimHorizontal"; a.VerticalAimAxisName = "AimVertical";
            a.PuzzleBaseConfig = ScriptableObject.CreateInstance<HitMovingTargetConfig>();
            a.PuzzleBaseConfig.Config = new HitMovingTarget.Configuration
                { HorizontalNoise = new HitMovingTarget.Configuration.NoiseLayer[0], VerticalNoise = new HitMovingTarget.Configuration.NoiseLayer[0], CursorLimit = 1.5, TickLength = 0.01 };
            a.Arrows = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                a.Arrows[i] = DisciplineStage.Canvas("Arrow" + i);
                a.Arrows[i].transform.position = new Vector3(i * 5, 0, -5);
            }
            a.WorldTargetCenter.position = new Vector3(0, 1.3f, 70);
            a.WorldHitTargetOuterLimits = new Rect(-1, -1, 2, 2);
            a.GeneralUI.ShotPoints = Stage.Many<TextMeshProUGUI>(3, "Shot");
        }

        [Fact]
        public void ArcheryPlaysThreeSetsToTheStandings()
        {
            Fresh.Start();
            // A fixed seed makes the computers' arrows, and so the asserted points, repeat from
            // run to run.
            Random.InitState(11);
            var discipline = Stage.Description<ArcheryDescription>("Archery");
            var players = Stage.Players(discipline, 0.1f, 0.5f, 1f);
            // Registers "Shoot" and the two aim axes with the UI actions, so the names set on the
            // screens resolve to Rewired actions.
            Stage.Persistent(discipline, players, "Shoot", "AimHorizontal", "AimVertical");
            GameLogicModeArchery logic = null;
            ArcheryUIController ui = null;
            // The content is built when the scene loads; logic and ui are captured here for the
            // input loop and the asserts.
            EngineHost.SetSceneContent("Archery", scene =>
            {
                logic = new GameObject("GameLogic").AddComponent<GameLogicModeArchery>();
                logic.PlayerCharacterSlot = new GameObject("Slot").transform;
                ui = Stage.Add<ArcheryUIController>("ArcheryUI", u =>
                {
                    u.FireActionName = "Shoot";
                    u.BreakdownUI.RowDefinitions = Rows();
                    u.GeneralUI.ShotPoints = Stage.Many<TextMeshProUGUI>(3, "Shot");
                    Aiming(u.AimingUI);
                });
            });
            DisciplineStage.Load(discipline, players, 200);
            var aim = ui.AimingUI;

            // The human fires to start each arrow, then holds the aim on the wind-shifted target
            // marker and looses the arrow once the crosshair sits on it.
            DisciplineStage.RunUntil(() => DisciplineStage.Standings.Rows[0].Points.Count == 1, 20000, f =>
            {
                // Presses continue on whichever panel is showing so the flow never waits on a
                // screen.
                if (ui.GameStartUI.CanvasRoot.activeSelf) ui.GameStartUI.ContinueButtonPressed();
                if (ui.BreakdownUI.CanvasRoot.activeSelf) ui.BreakdownUI.ContinueButtonPressed();
                Vector3 target = aim.PerfectHitTarget.localPosition;
                bool aiming = aim.CanvasRoot.activeSelf;
                // While aiming, both axes are pushed to the target marker's local position;
                // otherwise they rest at 0.
                Rewired.ReInputHost.SetAxis(0, Action.AimHorizontal, aiming ? target.x : 0);
                Rewired.ReInputHost.SetAxis(0, Action.AimVertical, aiming ? target.y : 0);
                // The crosshair counts as on target within 0.02 units of the marker.
                bool onTarget = (aim.Crosshair.localPosition - target).magnitude < 0.02f;
                // Shoot is held only on even frames, so every press is followed by a release.
                // Outside aiming this starts each arrow; while aiming it fires only when on
                // target.
                DisciplineStage.Hold(Action.Shoot, f % 2 == 0 && (!aiming || onTarget));
            });

            var human = (ArcheryPlayerState)logic.PlayerStates[0];
            // Every arrow of every set of the human is a 10.
            Assert.All(human.sets, s => Assert.Equal(new[] { 10, 10, 10 }, s.shotPoints));
            Assert.All(logic.PlayerStates, s => Assert.All(((ArcheryPlayerState)s).sets, set => Assert.DoesNotContain(-1, set.shotPoints)));
            // Standings points in player order: the human gets 5, and the computers of strength
            // 0.1, 0.5 and 1 get 1, 2 and 3.
            Assert.Equal(new[] { 5, 1, 2, 3 }, players.Select(p => DisciplineStage.Standings.Rows.First(r => r.Player == p).Points[0]));
        }

        [Fact]
        public void ComputerArrowsComeFromTheRingsAroundItsStrengthsPeak()
        {
            Fresh.Start();
            Random.InitState(3);
            var ai = new GameLogicModeArchery.ArcheryCPUAI();
            var weakest = new int[3000];
            var strongest = new int[3000];
            // Fills all 3000 entries with ring values, at strength 0 and then at strength 1.
            ai.SampleSet(0f, weakest);
            ai.SampleSet(1f, strongest);

            // Weights: strength 0 peaks at 5 (4 and 6 at 0.56 of it), strength 1 at 10 (9 at 0.84,
            // 8 at 0.36); every other ring has none.
            Assert.Equal(new[] { 4, 5, 6 }, weakest.Distinct().OrderBy(x => x));
            Assert.Equal(new[] { 8, 9, 10 }, strongest.Distinct().OrderBy(x => x));
            // Ring 5 weighs 1 against 0.56 each for rings 4 and 6, so its share is 1 / 2.12 ≈
            // 0.47, inside 0.44–0.51.
            Assert.InRange(weakest.Count(x => x == 5) / 3000f, 0.44f, 0.51f);
            // Ring 8 weighs 0.36 against 1 for ring 10 and 0.84 for ring 9: 0.36 / 2.2 ≈ 0.16,
            // inside 0.14–0.19.
            Assert.InRange(strongest.Count(x => x == 8) / 3000f, 0.14f, 0.19f);
        }
    }
}
