/*
 * Holds the curling logic that derived UI controllers use, along with the data models that feed
 * CurlingBreakdownUIController: one match split into ends, a three-player ladder, a two-player
 * duel and a four-player tournament. The breakdown view asks a model for the row count, names,
 * ranks and points by row index, so each model decides which player a row shows. The game-level
 * models share AnyGameBreakdownDataModel, whose GetResult and GetRank rely only on GetTotalPoints
 * and GetPlayerDescription. Start binds curlingLogic from the global game logic and throws when
 * that logic is not curling.
 */
using System;
using SportGamesCollection.GameLogic;
using UnityEngine;
using System.Linq;
using SportGamesCollection.Localization;
using VALTERO.Localization;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public abstract class CurlingBaseUIController : DisciplineUIController
  {
    protected BaseGameLogicModeCurling curlingLogic;

    /// <summary>
    /// Base for results over whole games; its column header always reads as games.
    /// </summary>
    protected abstract class AnyGameBreakdownDataModel : CurlingBreakdownUIController.IDataModel
    {
      public abstract int PlayerCount { get; }
      public abstract bool ShowPointsColumns { get; }

      public CurlingBreakdownUIController.ColumnDisplay ColumnTitle
      {
        get { return CurlingBreakdownUIController.ColumnDisplay.Games; }
      }

      public DisciplineResult GetResult()
      {
        // Adds one score per row, in row order, to a result that ranks high totals best.
        var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);
        for (var i = 0; i < this.PlayerCount; i++)
        {
          result.AddPlayerScore(this.GetPlayerDescription(i), this.GetTotalPoints(i), false);
        }

        return result;
      }

      public abstract BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);

      /// <summary>
      /// Competition ranking that compares each row only with the row above it, so rows must be
      /// ordered by descending total. For example, totals 5, 5, 3 give ranks 1, 1, 3: for index 2,
      /// row 1 ties and sets tie to 1, then row 2 differs and rank becomes 1 + 1 + 1 = 3.
      /// </summary>
      public int GetRank(int index)
      {
        var rank = 1;
        var tie = 0;
        for (var i = 1; i <= index; i++)
        {
          if (this.GetTotalPoints(i) == this.GetTotalPoints(i - 1))
          {
            tie++;
          }
          else
          {
            rank = rank + 1 + tie;
            tie = 0;
          }
        }
        return rank;
      }

      public abstract int GetTotalPoints(int index);
      public abstract int? GetColumnPoints(int column, int index);
    }

    /// <summary>
    /// Breakdown for one match between its two players, with one column per end. Row 0 is always
    /// Player1 and row 1 is Player2, unsorted, so GetRank compares each row against every total.
    /// </summary>
    public class MatchIntermediateResultsBreakdown : CurlingBreakdownUIController.IDataModel
    {
      BaseGameLogicModeCurling.MatchResult result;
      BaseGameLogicModeCurling curlingLogic;


      public MatchIntermediateResultsBreakdown(BaseGameLogicModeCurling logic, BaseGameLogicModeCurling.MatchResult result)
      {
        this.curlingLogic = logic;
        this.result = result;
      }

      public int PlayerCount
      {
        get { return 2; }
      }

      public bool ShowPointsColumns
      {
        get { return true; }
      }

      public CurlingBreakdownUIController.ColumnDisplay ColumnTitle
      {
        get { return CurlingBreakdownUIController.ColumnDisplay.Ends; }
      }

      public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
      {
        return curlingLogic.PlayerStates[index == 0 ? result.Player1Index : result.Player2Index].Description;
      }

      public int GetTotalPoints(int index)
      {
        // Cast to CurlingPlayerState, which carries the points across all ends.
        return (curlingLogic.PlayerStates[index == 0 ? result.Player1Index : result.Player2Index] as BaseGameLogicModeCurling.CurlingPlayerState).PointsAcrossAllEnds;
      }

      public int? GetColumnPoints(int column, int index)
      {
        var scoresPerEnd = (curlingLogic.PlayerStates[index == 0 ? result.Player1Index : result.Player2Index] as BaseGameLogicModeCurling.CurlingPlayerState).PointsPerEnd;
        // Columns past the ends played so far yield null, and the breakdown shows null as a slash;
        // after two ends, column 2 is null.
        return column < scoresPerEnd.Count ? (int?)scoresPerEnd.ElementAt(column) : null;
      }

      /// <summary>
      /// A tie gives both players rank 1, because only strictly higher totals push the rank down.
      /// </summary>
      public int GetRank(int index)
      {
        int rank = 1;
        for (int i = 0; i < PlayerCount; ++i)
        {
          if (GetTotalPoints(i) > GetTotalPoints(index))
          {
            rank++;
          }
        }
        return rank;
      }
    }

    /// <summary>
    /// Rows follow the order of Placements, so row 0 is the first placement and the shared GetRank
    /// sees them in that order.
    /// </summary>
    protected class LadderGameBreakdownDataModel : AnyGameBreakdownDataModel
    {
      public LadderGameBreakdownDataModel(BaseGameLogicModeCurling logic, BaseGameLogicModeCurling.LadderResult result)
      {
        this.logic = logic;
        this.result = result;
      }

      public override int PlayerCount
      {
        get { return 3; }
      }

      public override bool ShowPointsColumns
      {
        get { return true; }
      }

      public override int GetTotalPoints(int index)
      {
        return this.result.Placements[index].PointsSum;
      }

      public override int? GetColumnPoints(int column, int index)
      {
        // Each column is one played match, in order; a row gets a value only for matches its
        // player took part in, and null otherwise.
        if (column < this.result.PlayedMatches.Count)
        {
          BaseGameLogicModeCurling.MatchResult match = this.result.PlayedMatches[column];
          var indexAtPlace = PlayerIndexAtPlace(index);
          if (indexAtPlace == match.Player1Index)
          {
            return match.Player1Result;
          }
          if (indexAtPlace == match.Player2Index)
          {
            return match.Player2Result;
          }
        }
        return null;
      }

      public override BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
      {
        return this.logic.PlayerStates[this.result.Placements[index].PlayerIndex].Description;
      }

      int PlayerIndexAtPlace(int index)
      {
        return this.result.Placements[index].PlayerIndex;
      }


      readonly BaseGameLogicModeCurling logic;
      readonly BaseGameLogicModeCurling.LadderResult result;
    }

    /// <summary>
    /// Two-row model that puts the winner of the single match in row 0 and shows no per-match
    /// columns.
    /// </summary>
    protected class DuelGameBreakdownDataModel : AnyGameBreakdownDataModel
    {
      public DuelGameBreakdownDataModel(BaseGameLogicModeCurling logic, BaseGameLogicModeCurling.DuelResult result)
      {
        this.logic = logic;
        this.result = result;
      }

      public override int PlayerCount
      {
        get { return 2; }
      }

      public override bool ShowPointsColumns
      {
        get { return false; }
      }

      public override int GetTotalPoints(int index)
      {
        if(this.IsFirstPlayer(index))
        {
          return this.result.Result.Player1Result;
        }
        return this.result.Result.Player2Result;
      }

      public override int? GetColumnPoints(int column, int index)
      {
        return null;
      }

      public override BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
      {
        if(this.IsFirstPlayer(index))
        {
          return this.logic.PlayerStates[this.result.Result.Player1Index].Description;
        }
        return this.logic.PlayerStates[this.result.Result.Player2Index].Description;
      }

      /// <summary>
      /// Row 0 is Player1 only if Player1 scored more; row 1 is Player1 in every other case. On a
      /// tie, Player2 therefore takes row 0: a 4 to 4 result makes IsFirstPlayer(0) false and
      /// IsFirstPlayer(1) true.
      /// </summary>
      bool IsFirstPlayer(int index)
      {
        return index == 0 && this.result.Result.Player1Result > this.result.Result.Player2Result ||
          index == 1 && !(this.result.Result.Player1Result > this.result.Result.Player2Result);
      }


      readonly BaseGameLogicModeCurling logic;
      readonly BaseGameLogicModeCurling.DuelResult result;
    }

    /// <summary>
    /// Four fixed places: the final's winner and loser, then the third-place match's winner and
    /// loser.
    /// </summary>
    protected class TournamentGameBreakdownDataModel : AnyGameBreakdownDataModel
    {
      public TournamentGameBreakdownDataModel(BaseGameLogicModeCurling logic, BaseGameLogicModeCurling.TournamentResult result)
      {
        this.logic = logic;
        this.result = result;
      }

      public override int PlayerCount
      {
        get { return 4; }
      }

      public override bool ShowPointsColumns
      {
        get { return false; }
      }

      public override int GetTotalPoints(int index)
      {
        // Synthetic totals of 4, 3, 2 and 1 for rows 0 to 3, so the shared GetRank gives ranks 1
        // to 4 and GetResult orders players by place.
        return this.PlayerCount - index;
      }

      public override int? GetColumnPoints(int column, int index)
      {
        return null;
      }

      public override BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
      {
        switch (index)
        {
          case 0:
            return this.logic.PlayerStates[this.result.Finals.Player1Result > this.result.Finals.Player2Result
              ? this.result.Finals.Player1Index
              : this.result.Finals.Player2Index].Description;
          case 1:
            // Uses <= where row 0 uses >, so a tied final still puts different players in rows 0
            // and 1.
            return this.logic.PlayerStates[this.result.Finals.Player1Result <= this.result.Finals.Player2Result
              ? this.result.Finals.Player1Index
              : this.result.Finals.Player2Index].Description;
          case 2:
            return this.logic.PlayerStates[this.result.ThirdPlace.Player1Result > this.result.ThirdPlace.Player2Result ?
              this.result.ThirdPlace.Player1Index
              : this.result.ThirdPlace.Player2Index].Description;
          case 3:
            return this.logic.PlayerStates[this.result.ThirdPlace.Player1Result <= this.result.ThirdPlace.Player2Result ?
              this.result.ThirdPlace.Player1Index
              : this.result.ThirdPlace.Player2Index].Description;
          default:
            // Only rows 0 to 3 exist; any other index throws.
            throw new ArgumentOutOfRangeException("index");
        }
        
      }


      readonly BaseGameLogicModeCurling logic;
      readonly BaseGameLogicModeCurling.TournamentResult result;
    }

    /// <summary>
    /// curlingLogic is assigned only here, so an override that skips the base call leaves it null.
    /// </summary>
    protected virtual void Start()
    {
      if (!(BaseGameLogicMode.Instance is BaseGameLogicModeCurling))
      {
        // Stops with the actual logic type in the message instead of continuing with a null
        // curlingLogic.
        throw new Exception(string.Format("CurlingBaseUIController can not be responsible for a non-curling game logic {0}!", BaseGameLogicMode.Instance.GetType()));
      }
      this.curlingLogic = BaseGameLogicMode.Instance as BaseGameLogicModeCurling;
    }
  }
}
