/*
 * Collects one raw score per player for a single discipline and turns the scores into ranks and
 * match points. Rows are re-sorted after every AddPlayerScore and again in GetResult, in the
 * direction chosen at construction. GetResult derives zero-based ranks with ties and awards points
 * from a fixed table, and both GetResultFor overloads search its freshly built list.
 */
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.GameLogic;

namespace SportGamesCollection.GameLogic
{
    public class DisciplineResult
    {
        public enum DisciplineResultSortType
        {
            HighIsBest,
            LowIsBest
        }


        /// <summary>
        /// Points for ranks 0 to 3, filled by the static constructor; any lower rank earns nothing.
        /// </summary>
        private static readonly List<int> pointList;
        private DisciplineResultSortType sortType;
        private List<DisciplineResultRow> rows = new List<DisciplineResultRow>();

        public DisciplineResult(DisciplineResultSortType sortType)
        {
            this.sortType = sortType;
        }

        public void AddPlayerScore(BaseGameLogicMode.PlayerDescription player, float score, bool isDisqualified)
        {
            // Records no fouls and a ScoreInTry of 0, and these values then take part in sorting
            // and tie checks.
            AddPlayerScore(player, score, 0, isDisqualified, 0);
        }

        public void AddPlayerScore(BaseGameLogicMode.PlayerDescription player, float score, int fouls,
            bool isDisqualified, int scoreInTry)
        {
            var row = new DisciplineResultRow();
            row.Player = player;
            row.Score = score;
            row.IsDisqualified = isDisqualified;
            row.Fouls = fouls;
            row.ScoreInTry = scoreInTry;
            rows.Add(row);

            Sort();
        }

        public List<ResultRow> GetResult()
        {
            var resultList = new List<ResultRow>();

            Sort();

            for (var i = 0; i < rows.Count; i++)
            {
                var resultrow = new ResultRow
                {
                    Score = rows[i].Score,
                    Player = rows[i].Player,
                    Fouls = rows[i].Fouls,
                    ScoreInTry = rows[i].ScoreInTry
                };

                // Ranks are zero-based and skip after ties: scores 9, 9, 7 under HighIsBest give
                // ranks 0, 0, 2 and points 5, 5, 2.
                if (i == 0)
                {
                    resultrow.Rank = 0;
                }
                else if (rows[i - 1].Score == resultrow.Score && rows[i - 1].Fouls == resultrow.Fouls &&
                         rows[i - 1].ScoreInTry == resultrow.ScoreInTry)
                {
                    // A tie needs Score, Fouls and ScoreInTry all equal to the previous row;
                    // disqualification is not compared here, although sorting already places
                    // disqualified rows last.
                    resultrow.Rank = resultList[i - 1].Rank;
                }
                else
                {
                    resultrow.Rank = i;
                }

                // Disqualified players and scores of 0 or below get no points, even when their
                // rank is inside the table.
                if (resultrow.Rank < pointList.Count && !rows[i].IsDisqualified && rows[i].Score > 0)
                    resultrow.Points = pointList[resultrow.Rank];
                else
                    resultrow.Points = 0;

                resultList.Add(resultrow);
            }

            return resultList;
        }

        public ResultRow GetResultFor(BaseGameLogicMode.PlayerDescription player)
        {
            var list = GetResult();

            foreach (var row in list)
                if (row.Player == player)
                    return row;

            return null;
        }

        /// <summary>
        /// index is a position in the sorted list, not a rank; an index past the end returns null.
        /// </summary>
        public ResultRow GetResultFor(int index)
        {
            var list = GetResult();

            if (list.Count > index)
                return list[index];

            return null;
        }

        /// <summary>
        /// A sort type outside the two handled cases leaves the order unchanged.
        /// </summary>
        private void Sort()
        {
            switch (sortType)
            {
                case DisciplineResultSortType.HighIsBest:
                    SortHighIsBest();
                    break;
                case DisciplineResultSortType.LowIsBest:
                    SortLowIsBest();
                    break;
            }
        }

        /// <summary>
        /// Disqualified rows go last, and a higher Score comes first; remaining ties fall to lower
        /// ScoreInTry, then to fewer fouls. LINQ OrderBy is stable, so fully equal rows keep their
        /// insertion order.
        /// </summary>
        private void SortHighIsBest()
        {
            rows = rows.OrderBy(x => x.IsDisqualified)
                .ThenByDescending(x => x.Score)
                .ThenBy(x => x.ScoreInTry)
                .ThenBy(x => x.Fouls).ToList();
        }

        /// <summary>
        /// Same ordering as SortHighIsBest, except that the lower Score ranks first.
        /// </summary>
        private void SortLowIsBest()
        {
            rows = rows.OrderBy(x => x.IsDisqualified)
                .ThenBy(x => x.Score)
                .ThenBy(x => x.ScoreInTry)
                .ThenBy(x => x.Fouls).ToList();
        }


        static DisciplineResult()
        {
            pointList = new List<int> {5, 3, 2, 1};
        }

        private class DisciplineResultRow
        {
            public int Fouls;
            public bool IsDisqualified;
            public BaseGameLogicMode.PlayerDescription Player;
            public float Score;
            public int ScoreInTry;
        }

        public class ResultRow
        {
            public int Fouls;
            public BaseGameLogicMode.PlayerDescription Player;
            public int Points;
            public int Rank;
            public double Score;
            public int ScoreInTry;
        }
    }
}
