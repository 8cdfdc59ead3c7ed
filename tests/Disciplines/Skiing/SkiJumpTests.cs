using Rewired;
using SportGamesCollection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using SportGamesCollection.UI.GameUI.SkiJump;
using UnityEngine;
using Xunit;
using static Tests.Disciplines.DisciplineStage;
using static Tests.Disciplines.Skiing.SkiScene;
using Act = SportGamesCollection.RewiredConsts.Action;
using Phases = SportGamesCollection.UI.GameUI.SkiJump.SkiJumpCharReset.Skier.Phases;

namespace Tests.Disciplines.Skiing
{
    // The DisciplineResult the ski jump screen hands to FinishDiscipline, built by the screen's own
    // breakdown data model.
    public abstract class SkiJumpResult : SkiJumpBaseUIController
    {
        public static DisciplineResult Of(BaseGameLogicModeSkiJump logic)
        {
            return new BreakdownDataModel(logic).GetResult();
        }
    }

    public class SkiJumpTests
    {
        class Hill
        {
            public GameLogicModeSkiJump Logic;
            public SkiJumpUIController UI;
            public Collider JumpZone, LandingZone, Floor;
            public BaseGameLogicMode.PlayerDescription[] Players;
            public SkiJumpPlayerControls Controls { get { return Logic.Athletes[0].GetComponent<SkiJumpPlayerControls>(); } }
        }

        // The hill scene: the take-off zone and landing triggers, the skier reset with calm wind,
        // the game logic, the screen controller with its panels, and the players.
        static Hill Build(bool withComputer)
        {
            SkiJumpCharReset.Skier.CurrentSkier = null;
            Common();
            var hill = new Hill();
            hill.JumpZone = Child("SkiJumpZone01", new GameObject("Ramp").transform).AddComponent<BoxCollider>();
            hill.LandingZone = Child("Trigger", new GameObject("SkiRamp01TriggerLand").transform).AddComponent<BoxCollider>();
            hill.Floor = Child("Floor", new GameObject("Landing").transform).AddComponent<BoxCollider>();
            Child("WindDirection", null).AddComponent<RectTransform>();
            var reset = Wire(Inactive("SkiJump").AddComponent<SkiJumpCharReset>());
            reset.PushBarFillSpeed = 0.05f; reset.EndOfRampZ = 0f; reset.JumpCommentDiff = 2f;
            reset.OutOfFlightPoseTimeDiff = 0.5f; reset.TimeTillFoul = 1f; reset.StartWindStrengthMax = 1;
            // The jump button's anchor, 10 in front of the main camera.
            reset.JumpButtonAnchor.position = new Vector3(0, 0, 10);
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            reset.gameObject.SetActive(true);

            var athlete = AthletePrefab("Jumper");
            athlete.AddComponent<Rigidbody>();
            var c = Wire(athlete.AddComponent<SkiJumpPlayerControls>());
            c.StartId = Act.Start; c.SteerId = Act.Steer; c.StartCountdown = 5f; c.PushFromBarCountdown = 5f;
            var discipline = (SportGamesCollection.Discipline.DisciplineDescription)ScriptableObject.CreateInstance(typeof(SkiJumpUIController).Assembly.GetType("SportGamesCollection.Discipline.SkiJumpDescription")); // internal to the game
            var character = Character(discipline, athlete);
            hill.Logic = new GameObject("GameLogic").AddComponent<GameLogicModeSkiJump>();

            var ui = Inactive("SkiJumpUI");
            hill.UI = Wire(ui.AddComponent<SkiJumpUIController>());
            hill.UI.GameStartUI = Wire(Child("GameStart", ui.transform).AddComponent<SportGamesCollection.UI.GameUI.Common.CommonGameStartUIController>());
            hill.UI.StartInformationUI = Wire(ui.AddComponent<SkiJumpStartInformationUIController>());
            hill.UI.StartInformationUI.GameLogic = hill.Logic;
            hill.UI.GeneralUI = Wire(ui.AddComponent<SkiJumpGeneralUIController>());
            hill.UI.IntermediateUI = Wire(ui.AddComponent<SkiJumpIntermediateResultUIController>());
            hill.UI.BreakdownUI = Wire(ui.AddComponent<SkiJumpBreakdownUIController>());
            ui.SetActive(true);

            hill.Players = withComputer
                ? new[] { Player("Anna", character, false, 0), Player("CPU", character, true, 1) }
                : new[] { Player("Anna", character, false, 0) };
            Initialize(hill.Logic, hill.Players);
            return hill;
        }

        // The human's jumps until the discipline is finished, at 50 frames a second (one physics
        // step a frame). The start button is tapped to take the wind, let go at a full push bar,
        // tapped at take-off and for the landing; the physics engine's part is played: the
        // take-off zone and landing triggers are sent and the jumper is carried to the landing
        // point flightMetres down the hill (towards -z, as the take-off rating measures). Faults on
        // request: leaning out of the flight pose (fall), leaving the take-off zone without jumping
        // (late), no tap for the landing.
        static void Jump(Hill hill, float flightMetres, bool fall = false, bool late = false, bool landingTap = true)
        {
            Assert.False(LoadingScreen.IsLoading);
            int pulse = 0, frames = 0;
            Phases last = Phases.None;
            RunUntil(() => LoadingScreen.IsLoading, 20000, () => {
                var ui = hill.UI;
                if (ui.GameStartUI.CanvasRoot.activeSelf) ui.GameStartUI.ContinueButtonPressed();
                if (ui.IntermediateUI.CanvasRoot.activeSelf) ui.IntermediateUI.ContinueButtonPressed();
                if (ui.BreakdownUI.CanvasRoot.activeSelf) ui.BreakdownUI.ContinueButtonPressed();
                var s = SkiJumpCharReset.Skier.CurrentSkier;
                if (s.CurrentPhase != last) { last = s.CurrentPhase; frames = 0; }
                frames++;
                if (pulse > 0) { if (--pulse == 1) Hold(Act.Start, false); return; }
                bool tap = false;
                switch (s.CurrentPhase)
                {
                    case Phases.PreStart: tap = frames == 20; break;
                    case Phases.Start:
                        if (frames == 2) Hold(Act.Start, true);
                        if (frames > 2 && s.PushStrength >= 0.9f) { Hold(Act.Start, false); pulse = 1; }
                        break;
                    case Phases.InRun: if (frames == 30) Send(hill.Controls, "OnTriggerEnter", hill.JumpZone); break;
                    case Phases.Jump:
                        if (late && frames == 5) Send(hill.Controls, "OnTriggerExit", hill.JumpZone);
                        tap = frames == 5 && !late;
                        break;
                    case Phases.InFlight:
                        if (fall) { if (frames < 100) ReInputHost.SetAxis(Human, Act.Steer, 1f); else ReInputHost.SetAxis(Human, Act.Steer, 0f); }
                        if (frames == 40) Send(hill.Controls, "OnTriggerEnter", hill.LandingZone);
                        tap = frames == 50 && !fall && landingTap;
                        if (frames == 120)
                        {
                            hill.Controls.transform.position = hill.Controls.transform.position + new Vector3(0, 0, -flightMetres);
                            Send(hill.Controls, "OnTriggerEnter", hill.Floor);
                        }
                        break;
                }
                if (tap) { Hold(Act.Start, true); pulse = 2; }
            }, 0.02f);
            LoadingScreen.FinishLoading("UnloadDiscipline");
        }

        static BaseGameLogicModeSkiJump.SkiJumpPlayerState State(Hill hill, int i)
        {
            return (BaseGameLogicModeSkiJump.SkiJumpPlayerState)hill.Logic.PlayerStates[i];
        }

        [Fact]
        public void SkiJumpIsJumpedToAResult()
        {
            Fresh.Start();
            var hill = Build(true);
            Jump(hill, 95f);

            var anna = State(hill, 0);
            foreach (var attempt in anna.PointsPerAttempt)
            {
                Assert.Equal(95f, attempt.Distance, 2);
                Assert.Equal(1.5f, attempt.JumpMultiplicator);
                Assert.Equal(1.5f, attempt.FlightMultiplicator);
                Assert.Equal(95f * 1.5f * 1.5f, attempt.Result, 2);
            }
            Assert.Equal(2 * 95f * 1.5f * 1.5f, anna.TotalPoints, 2);
            Assert.Equal("95 m", hill.UI.GeneralUI.Distance.text);
            // During the in-run the jump button stood where the camera sees its anchor: the screen's
            // middle (the screen's size is whatever an earlier test's options left it at).
            Assert.Equal(new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 10), hill.UI.GeneralUI.JumpButton.transform.position);
            Assert.Equal(200f, State(hill, 1).TotalPoints);
            var result = SkiJumpResult.Of(hill.Logic);
            Assert.Equal(0, result.GetResultFor(hill.Players[0]).Rank);
            Assert.Equal(1, result.GetResultFor(hill.Players[1]).Rank);
            Assert.Equal("Anna", hill.UI.BreakdownUI.RowDefinitions[0].PlayerName.text);
        }
   
        // Style: leaving the take-off zone without jumping rates the take-off Poor (x0.5), landing
        // without the tap rates the flight Good (x1.2) instead of Perfect.
        [Fact]
        public void LateTakeOffAndPlainLandingLowerThePoints()
        {
            Fresh.Start();
            var hill = Build(false);
            Jump(hill, 80f, late: true, landingTap: false);

            var attempt = State(hill, 0).PointsPerAttempt[0];
            Assert.Equal(0.5f, attempt.JumpMultiplicator);
            Assert.Equal(1.2f, attempt.FlightMultiplicator);
            Assert.Equal(80f * 0.5f * 1.2f, attempt.Result, 2);
        }

        // Out of the flight pose for longer than TimeTillFoul is a fall: the jump scores 0, the
        // later jump is not made, and the jumper is placed behind the computer.
        [Fact]
        public void FallScoresNothingAndEndsTheJumps()
        {
            Fresh.Start();
            var hill = Build(true);
            Jump(hill, 95f, fall: true);

            var anna = State(hill, 0);
            Assert.True(anna.Foul);
            Assert.Equal(0f, anna.TotalPoints);
            Assert.All(anna.PointsPerAttempt, a => Assert.Equal(0f, a.Result));
            var result = SkiJumpResult.Of(hill.Logic);
            Assert.Equal(0, result.GetResultFor(hill.Players[1]).Rank);
            Assert.Equal(1, result.GetResultFor(hill.Players[0]).Rank);
        }
    }
}
