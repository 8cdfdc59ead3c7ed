/*
 * Checks the ranking and points of DisciplineResult for both sort orders, and the static
 * CompareScores and GetScoreString helpers, using literal scores and no scene.
 */
using System;
using System.Linq;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using Xunit;
using static SportGamesCollection.Discipline.DisciplineDescription;
using static SportGamesCollection.GameLogic.DisciplineResult;

namespace Tests.Disciplines.Running
{
    public class ScoringTests
    {
        /// <summary>
        /// Only the name is set; each call makes a new description, so P("absent") matches no added
        /// player.
        /// </summary>
        private static BaseGameLogicMode.PlayerDescription P(string name)
        {
            return new BaseGameLogicMode.PlayerDescription { Name = name };
        }

        [Fact]
        public void LowIsBestSharesRanksOnTiesAndPutsTheDisqualifiedLast()
        {
            var result = new DisciplineResult(DisciplineResultSortType.LowIsBest);
            var dq = P("dq");
            // The disqualified player is added first with the lowest score, 0, to show that
            // disqualification, not score, puts it last.
            result.AddPlayerScore(dq, 0f, true);
            result.AddPlayerScore(P("c"), 12f, false);
            result.AddPlayerScore(P("a"), 10f, false);
            result.AddPlayerScore(P("b"), 12f, false);
            result.AddPlayerScore(P("e"), 15f, false);

            var rows = result.GetResult();
            // Lowest time first; the two 12 s players stay in the order they were added, c before
            // b.
            Assert.Equal(new[] { "a", "c", "b", "e", "dq" }, rows.Select(r => r.Player.Name));
            // The tied pair shares rank 1, and the next rank is 3, not 2.
            Assert.Equal(new[] { 0, 1, 1, 3, 4 }, rows.Select(r => r.Rank));
            // Points 5, 3, 2, 1 by rank; a tie shares the points, rank 4 and the disqualified get none.
            Assert.Equal(new[] { 5, 3, 3, 1, 0 }, rows.Select(r => r.Points));
            Assert.Equal(4, result.GetResultFor(dq).Rank);
            Assert.Null(result.GetResultFor(P("absent")));
            // Index 5 is past the five rows (0..4), so the lookup gives null instead of throwing.
            Assert.Null(result.GetResultFor(5));
        }

        [Fact]
        public void HighIsBestBreaksTiesByTryThenFoulsAndGivesNoPointsForNoScore()
        {
            var result = new DisciplineResult(DisciplineResultSortType.HighIsBest);
            result.AddPlayerScore(P("late"), 800f, 1, false, 3);
            result.AddPlayerScore(P("fouls"), 800f, 2, false, 1);
            // The three 800 scores differ only in the third and fifth arguments; the expected
            // order is early, fouls, late.
            result.AddPlayerScore(P("early"), 800f, 0, false, 1);
            result.AddPlayerScore(P("none"), 0f, 0, false, 0);

            var rows = result.GetResult();
            Assert.Equal(new[] { "early", "fouls", "late", "none" }, rows.Select(r => r.Player.Name));
            // Unlike the LowIsBest case, these ties get distinct ranks 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2, 3 }, rows.Select(r => r.Rank));
            // Rank 3 earned 1 point in the first test, but a score of 0 gets no points even at
            // rank 3.
            Assert.Equal(new[] { 5, 3, 2, 0 }, rows.Select(r => r.Points));
        }

        [Fact]
        public void CompareScoresFollowsTheScoreType()
        {
            // 1: the right score beats the left one (how a new personal best is found).
            Assert.Equal(1, CompareScores(10.5, 9.8, DisciplineScoreType.Time));
            // For minutes, as for seconds, lower is better: 130 after 95 is worse, so the result
            // is -1.
            Assert.Equal(-1, CompareScores(95, 130, DisciplineScoreType.TimeMinutes));
            // For distance and points, higher is better: 700 beats 650, while 20 after 30 gives
            // -1.
            Assert.Equal(1, CompareScores(650, 700, DisciplineScoreType.Distance));
            Assert.Equal(-1, CompareScores(30, 20, DisciplineScoreType.Points));
            Assert.Equal(0, CompareScores(120, 120, DisciplineScoreType.Weight));
            // A score type outside the enum throws instead of returning a comparison.
            Assert.Throws<ArgumentOutOfRangeException>(() => CompareScores(1, 2, (DisciplineScoreType)99));
        }

        [Fact]
        public void ScoreStringsShowPlacementAndUnits()
        {
            Assert.Equal("#1 (09.50s)", GetScoreString(9.5, 0, DisciplineScoreType.Time));
            // Once the time reaches a minute, Time switches to the minutes format: 75.5 s shows as
            // 01:15.50 min, and index 1 shows as #2.
            Assert.Equal("#2 (01:15.50 min)", GetScoreString(75.5, 1, DisciplineScoreType.Time));
            Assert.Equal("#3 (00:45.25 min)", GetScoreString(45.25, 2, DisciplineScoreType.TimeMinutes));
            // Hundredths that float arithmetic puts a hair below themselves still show as they are.
            Assert.Equal("#1 (12.04s)", GetScoreString(12.04, 0, DisciplineScoreType.Time));
            Assert.Equal("#1 (01:23.07 min)", GetScoreString(83.07, 0, DisciplineScoreType.TimeMinutes));
            // Distance is stored in hundredths of a metre: 1234 shows as 12.34m.
            Assert.Equal("#1 (12.34m)", GetScoreString(1234, 0, DisciplineScoreType.Distance));
            Assert.Equal("#4 (42 P)", GetScoreString(42, 3, DisciplineScoreType.Points));
            Assert.Equal("#1 (180 KG)", GetScoreString(180, 0, DisciplineScoreType.Weight));
            // No score yet: placeholders without a placement.
            Assert.Equal("--.--s", GetScoreString(-1, 0, DisciplineScoreType.Time));
            Assert.Equal("--:--.-- min", GetScoreString(-1, 0, DisciplineScoreType.TimeMinutes));
            Assert.Equal("-.--m", GetScoreString(-1, 0, DisciplineScoreType.Distance));
        }
    }
}
