/*
 * Plays weightlifting from load to standings with one human and three computers. The scene's
 * breakdown rows, judges' lights and hold indicators are built inline, and the weight and
 * breakdown screens start hidden. Each frame the loop continues shown panels, picks a weight once
 * per attempt, and mashes or times the power-up press while holding both arms. It also logs every
 * change of the human's best lift. The asserts then compare that log, every player's best and the
 * standings points.
 */
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Weightlifting;
using TMPro;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;
using WeightliftingPlayerState = SportGamesCollection.GameLogic.GameLogicModeWeightlifting.WeightliftingPlayerState;

namespace Tests.Disciplines.JumpsAndTargets
{
    public class WeightliftingTests
    {
        [Fact]
        public void WeightliftingPlaysThreeRoundsToTheStandings()
        {
            Fresh.Start();
            Random.InitState(5);
            var discipline = Stage.Description<WeightliftingDescription>("Weightlifting");
            var players = Stage.Players(discipline, 0.1f, 0.5f, 1f);
            Stage.Persistent(discipline, players);
            GameLogicModeWeightlifting logic = null;
            WeightliftingUIController ui = null;
            EngineHost.SetSceneContent("Weightlifting", scene =>
            {
                logic = new GameObject("GameLogic").AddComponent<GameLogicModeWeightlifting>();
                ui = Stage.Add<WeightliftingUIController>("WeightliftingUI", u =>
                {
                    u.BreakdownUI.RowDefinitions = Enumerable.Range(0, 4).Select(i => new WeightliftingBreakdownUIController.RowDefinition
                    {
                        RowRoot = DisciplineStage.Canvas("Row" + i), PlayerName = Stage.Many<TextMeshProUGUI>(1, "Name")[0], BestResult = Stage.Many<TextMeshProUGUI>(1, "Best")[0],
                        Rank = Stage.Many<TextMeshProUGUI>(1, "Rank")[0], RankHighlighted = Stage.Many<TextMeshProUGUI>(1, "RankHi")[0],
                        PlayerColors = new List<GameObject>(), TeamIcons = new List<GameObject>()
                    }).ToArray();
                    // Both canvases start hidden, so the loop acts on them only once the game
                    // shows them.
                    u.ChooseWeightUI.CanvasRoot.SetActive(false);
                    u.BreakdownUI.CanvasRoot.SetActive(false);
                    // Stage.Many hands back the Animator each canvas already carries instead of
                    // adding one.
                    u.JudgesUI.Lights = Stage.Many<Animator>(3, "Light");
                    u.HoldOverTimeUI.Indicators = Stage.Many<RectTransform>(2, "Indicator");
                });
            });
            DisciplineStage.Load(discipline, players, 200);
            var human = (WeightliftingPlayerState)logic.PlayerStates[0];
            var timing = ui.TimedPressUI.Animator;
            // The attempt index the weight was last chosen for, so each attempt's choice is made
            // only once.
            int chosenFor = -1;
            // The human's best starts at 0; each change is appended in order.
            var bests = new List<int> { 0 };

            // The human asks for 30 kg more on each attempt, mashes to build and keep strength,
            // holds both arms, and presses in the timing window, except on the second attempt,
            // where the press comes far too early: a failed lift.
            DisciplineStage.RunUntil(() => DisciplineStage.Standings.Rows[0].Points.Count == 1, 20000, f =>
            {
                if (human.BestLiftedWeight != bests.Last()) bests.Add(human.BestLiftedWeight);
                if (ui.GameStartUI.CanvasRoot.activeSelf) ui.GameStartUI.ContinueButtonPressed();
                if (ui.BreakdownUI.CanvasRoot.activeSelf) ui.BreakdownUI.ContinueButtonPressed();
                if (ui.ChooseWeightUI.CanvasRoot.activeSelf && chosenFor != human.AttemptIndex)
                {
                    chosenFor = human.AttemptIndex;
                    // MoreWeight is pressed 30 × AttemptIndex times: none on attempt 0, 30 on
                    // attempt 1 and 60 on attempt 2.
                    for (int i = 0; i < 30 * human.AttemptIndex; i++) ui.ChooseWeightUI.MoreWeight();
                    ui.ChooseWeightUI.ContinueButtonPressed();
                }
                bool timed = timing.GetBool("Enabled");
                // On attempt 1 the press comes at throw point 0.3, far too early. Otherwise it
                // waits for 0.85.
                float pressAt = human.AttemptIndex == 1 ? 0.3f : 0.85f;
                // Presses on even frames: freely while the timing window is off, then only once
                // the throw point reaches pressAt.
                DisciplineStage.Hold(Action.WeightliftingPowerUp, f % 2 == 0 && (!timed || timing.GetFloat("ThrowPoint") >= pressAt));
                DisciplineStage.Hold(Action.WeightliftingHoldLeft, true);
                DisciplineStage.Hold(Action.WeightliftingHoldRight, true);
            });

            // Attempts 0 and 2 raise the best to 100 and 160; the failed second attempt adds no
            // step.
            Assert.Equal(new[] { 0, 100, 160 }, bests.Append(human.BestLiftedWeight).Distinct());
            Assert.Equal(new[] { 160, 170, 179, 173 }, logic.PlayerStates.Select(s => ((WeightliftingPlayerState)s).BestLiftedWeight));
            Assert.Equal(new[] { 1, 2, 5, 3 }, players.Select(p => DisciplineStage.Standings.Rows.First(r => r.Player == p).Points[0]));
        }
    }
}
