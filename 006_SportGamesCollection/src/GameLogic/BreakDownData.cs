/*
 * Accumulates each player's points across disciplines and ranks players by their totals. Players
 * are registered with AddPlayer, and each DisciplineResult is then folded in with
 * AddDisciplineResult. Sort orders rows and assigns shared ranks, and GetRowsForPosition reads
 * that sorted order. Save and Load use the same key order, and Load re-sorts afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.GameLogic;
using VALTERO.Tools.Serialization;

namespace SportGamesCollection.GameLogic
{
    public class BreakDownData
    {
        public class BreakDownRow
        {
            /// <summary>
            /// Holds one entry per added result, in the order added, and GetSum totals them for
            /// ranking.
            /// </summary>
            public List<int> Points = new List<int>();
            public BaseGameLogicMode.PlayerDescription Player;
            public int Rank;

            public int GetSum()
            {
                var sum = 0;

                foreach (var point in Points)
                    sum += point;

                return sum;
            }

            public void AddPoints(int points)
            {
                Points.Add(points);
            }

            public void Reset()
            {
                Points.Clear();
            }
        }

        public List<BreakDownRow> Rows = new List<BreakDownRow>();

        public BreakDownData()
        {
        }

        public void Reset()
        {
            Rows = new List<BreakDownRow>();
        }

        public void AddPlayer(BaseGameLogicMode.PlayerDescription player)
        {
            var row = new BreakDownRow();
            row.Player = player;

            Rows.Add(row);
        }

        /// <summary>
        /// Appends only to the first row whose Player matches; a player with no row is ignored
        /// without error.
        /// </summary>
        public void AddPoints(BaseGameLogicMode.PlayerDescription player, int points)
        {
            for (var r = 0; r < Rows.Count; r++)
                if (Rows[r].Player == player)
                {
                    Rows[r].AddPoints(points);
                    break;
                }
        }

        /// <summary>
        /// A player missing from the result gets 0, so every row grows by exactly one entry; if the
        /// result lists a player twice, the last match wins.
        /// </summary>
        public void AddDisciplineResult(DisciplineResult result)
        {
            var list = result.GetResult();

            for (var r = 0; r < Rows.Count; r++)
            {
                var pnts = 0;

                for (var i = 0; i < list.Count; i++)
                    if (list[i].Player == Rows[r].Player)
                        pnts = list[i].Points;

                Rows[r].AddPoints(pnts);
            }
        }

        public void Sort()
        {
            // Ranking is competition style: totals 10, 10, 7 give ranks 1, 1, 3, because a tie
            // copies the previous rank and any other row takes its one-based position.
            Rows = Rows.OrderByDescending(o => o.GetSum()).ToList();

            for (var i = 0; i < Rows.Count; i++)
                if (i == 0)
                    Rows[i].Rank = 1;
                else if (Rows[i].GetSum() == Rows[i - 1].GetSum())
                    Rows[i].Rank = Rows[i - 1].Rank;
                else
                    Rows[i].Rank = i + 1;
        }

        public void Save(DataWriter dw)
        {
            dw.Open("BreakDownData");
            dw.Write("RowCount", Rows.Count);

            for (var i = 0; i < Rows.Count; i++)
            {
                dw.Write("RowPoints" + i, Rows[i].Points);

                // Player data follows its points in the stream, so Load must read them in this
                // same order.
                Rows[i].Player.Save(dw);
            }

            dw.Close();
        }

        public void Load(DataReader storedStateReader)
        {
            if (storedStateReader.TryOpen("BreakDownData"))
            {
                Rows = new List<BreakDownRow>();

                var rowCount = storedStateReader.ReadInt("RowCount");

                for (var r = 0; r < rowCount; r++)
                {
                    Rows.Add(new BreakDownRow());
                    storedStateReader.ReadList("RowPoints" + r, Rows[r].Points);

                    Rows[r].Player = new BaseGameLogicMode.PlayerDescription();
                    Rows[r].Player.Load(storedStateReader);
                }

                storedStateReader.Close();
            }

            // Runs even when no stored block was found, so ranks are recomputed on whatever rows
            // are present.
            Sort();
        }

        /// <summary>
        /// Expects Rows already sorted by Sort. pos is a zero-based index over distinct totals, not
        /// over Rank: totals 10, 10, 7, 3 with pos 1 return only the row with 7.
        /// </summary>
        public List<BreakDownRow> GetRowsForPosition(int pos)
        {
            var list = new List<BreakDownRow>();

            var currentPosition = 0;
            var score = 0;

            for (var i = 0; i < Rows.Count; i++)
            {
                if (score == 0)
                    score = Rows[i].GetSum();

                if (score == Rows[i].GetSum())
                {
                    if (currentPosition == pos)
                        list.Add(Rows[i]);
                }
                else
                {
                    currentPosition++;
                    score = Rows[i].GetSum();
                    // Re-examines this row under the new score, so it is matched against the
                    // advanced position on the next pass.
                    i--;
                }
            }

            return list;
        }
    }
}
