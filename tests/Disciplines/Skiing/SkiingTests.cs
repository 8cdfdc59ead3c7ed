/*
 * Plays whole downhill and slalom races with SkiScene and checks the run times, totals, ranks,
 * points and breakdown rows that come out, including a missed gate and a crash.
 */
using SportGamesCollection;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Skiing;
using UnityEngine;
using Xunit;
using static Tests.Disciplines.Skiing.SkiScene;

namespace Tests.Disciplines.Skiing
{
    // The DisciplineResult the skiing screen hands to FinishDiscipline, built by the screen's own
    // breakdown data model.
    public abstract class SkiingResult : SkiingBaseUIController
    {
        /// <summary>
        /// The class is abstract and only this static method is used; it builds the breakdown data
        /// model from the logic and returns its result.
        /// </summary>
        public static DisciplineResult Of(BaseGameLogicModeSkiing logic)
        {
            return new BreakdownDataModel(logic).GetResult();
        }
    }

    public class SkiingTests
    {
        static BaseGameLogicModeSkiing.SkiingPlayerState State(Race race, int i)
        {
            // PlayerStates follows the order the players were passed in: 0 for Anna and 1 for the
            // computer.
            return (BaseGameLogicModeSkiing.SkiingPlayerState)race.Logic.PlayerStates[i];
        }

        [Fact]
        public void DownhillIsSkiedToAResult()
        {
            Fresh.Start();
            var race = SkiRace(false, true);
            // 120 frames per run at 1/60 s gives about 2 s, hence the 1.5 to 3 s range for Anna;
            // the downhill total must equal the sum of her two runs.
            Ski(race, 120, null, 6000);

            var anna = State(race, 0);
            var cpu = State(race, 1);
            Assert.All(anna.TimePerAttempt, t => Assert.InRange(t, 1.5f, 3f));
            Assert.All(cpu.TimePerAttempt, t => Assert.InRange(t, 70f, 120f));
            Assert.Equal(anna.TimePerAttempt[0] + anna.TimePerAttempt[1], anna.FinalTimeSeconds, 3);
            var result = SkiingResult.Of(race.Logic);
            // Rank is zero-based, so 0 is first place, worth 5 points; the breakdown lists its
            // rows in finishing order.
            Assert.Equal(0, result.GetResultFor(race.Players[0]).Rank);
            Assert.Equal(5, result.GetResultFor(race.Players[0]).Points);
            Assert.Equal(1, result.GetResultFor(race.Players[1]).Rank);
            Assert.Equal("Anna", race.Breakdown.RowDefinitions[0].PlayerName.text);
            Assert.Equal("CPU", race.Breakdown.RowDefinitions[1].PlayerName.text);
        }
    
        [Fact]
        public void SlalomIsSkiedToAResult()
        {
            Fresh.Start();
            var race = SkiRace(true, false);
            // The gate is passed on frame 60 of each run; PassedGates is read from the skier after
            // the last run and is expected to be 1.
            Ski(race, 120, (r, attempt) => Send(r.Controls, "OnTriggerEnter", r.GatePass), 6000);

            var anna = State(race, 0);
            Assert.All(anna.TimePerAttempt, t => Assert.InRange(t, 1.5f, 3f));
            Assert.Equal(1, SkiingCharReset.Skier.CurrentSkier.PassedGates);
            // In slalom the result's score is the final time itself.
            Assert.Equal(anna.FinalTimeSeconds, SkiingResult.Of(race.Logic).GetResultFor(race.Players[0]).Score, 3);
            Assert.Equal("Anna", race.Breakdown.RowDefinitions[0].PlayerName.text);
        }

        // A missed gate costs 3 s in slalom (the run with the miss against the clean run).
        [Fact]
        public void MissedSlalomGateAddsThreeSeconds()
        {
            Fresh.Start();
            var race = SkiRace(true, false);
            // 240 frames per run leave room for the penalty. The first run (attempt 1) misses the
            // gate and the second passes it, so run 0 must be 3 s longer, to one decimal.
            Ski(race, 240, (r, attempt) => Send(r.Controls, "OnTriggerEnter", attempt == 1 ? r.GateMiss : r.GatePass), 8000);

            var anna = State(race, 0);
            Assert.Equal(anna.TimePerAttempt[1] + 3f, anna.TimePerAttempt[0], 1);
        }

        // A crash disqualifies: the total is 0, the second run is not skied, and the skier is
        // placed behind every finisher with no points.
        [Fact]
        public void CrashDisqualifiesAndPlacesLast()
        {
            Fresh.Start();
            var race = SkiRace(true, true);
            // A root collider named after the track, for the crash to report; OnCollisionEnter is
            // sent halfway through the run.
            var terrain = Child("TerrainSlalomSkiingTrack01", null).AddComponent<BoxCollider>();
            Ski(race, 120, (r, attempt) => Send(r.Controls, "OnCollisionEnter", new Collision(terrain, Vector3.zero, Vector3.zero, new ContactPoint[0])), 6000);

            var anna = State(race, 0);
            Assert.True(anna.Disqualified);
            Assert.Equal(new[] { 0f, 0f }, anna.TimePerAttempt);
            var result = SkiingResult.Of(race.Logic);
            // The computer, the only finisher, takes first place and 5 points and heads the
            // breakdown.
            Assert.Equal(0, result.GetResultFor(race.Players[1]).Rank);
            Assert.Equal(5, result.GetResultFor(race.Players[1]).Points);
            Assert.Equal(1, result.GetResultFor(race.Players[0]).Rank);
            Assert.Equal("CPU", race.Breakdown.RowDefinitions[0].PlayerName.text);
        }
}
}
