/*
 * Fills a results table from an IDataModel, shows it through the canvas animator and keeps it open
 * until ContinueButtonPressed is called. Show is a coroutine: it writes every row, sets the
 * animator's Enable flag and checks the continue flag once per frame. After continue it clears
 * Enable and hides the canvas two realtime seconds later. The model supplies names, ranks and
 * points, and this class only maps them to text and active objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingBreakdownUIController : MonoBehaviour
  {
    public enum ColumnDisplay
    {
      Ends,
      Games
    }

    /// <summary>
    /// Row-indexed source for the table, with indices from 0 to PlayerCount minus 1;
    /// GetColumnPoints returns null for empty cells.
    /// </summary>
    public interface IDataModel
    {
      int PlayerCount { get; }
      bool ShowPointsColumns { get; }
      CurlingBreakdownUIController.ColumnDisplay ColumnTitle { get; }

      BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
      int GetRank(int index);
      int GetTotalPoints(int index);
      int? GetColumnPoints(int column, int index);
    }

    /// <summary>
    /// Copying a row struct still reaches the same scene objects, because every field is a
    /// reference.
    /// </summary>
    [System.Serializable]
    public struct RowDefinition
    {
      public GameObject RowRoot;

      public TextMeshProUGUI PlayerName;
      public TextMeshProUGUI PointsSet1;
      public TextMeshProUGUI PointsSet2;
      public TextMeshProUGUI PointsSet3;
      public TextMeshProUGUI PointsTotal;
      public List<GameObject> PlayerColors;
      public List<GameObject> TeamIcons;

      public TextMeshProUGUI Rank;
      public TextMeshProUGUI RankHighlighted;
    }

    [TooltipAttribute("BreakdownUICanvas")]
    public GameObject CanvasRoot;
    public RowDefinition[] RowDefinitions;

    private bool continueButtonDown;


    public IEnumerator Show(IDataModel data)
    {
      // Reset first, so a press made during an earlier display does not close this one at once.
      this.continueButtonDown = false;
      for (var i = 0; i < this.RowDefinitions.Length; i++)
      {
        // Rows past the model's player count are hidden, and players beyond the number of defined
        // rows are not shown.
        var isDataFilled = i < data.PlayerCount;
        var row = this.RowDefinitions[i];
        row.RowRoot.SetActive(isDataFilled);
        if(isDataFilled)
        {
          var descr = data.GetPlayerDescription(i);
          row.PlayerName.text = descr.Name;
          row.Rank.text = "#" + data.GetRank(i);
          row.RankHighlighted.text = "#" + data.GetRank(i);
          for (var j = 0; j < row.PlayerColors.Count; j++)
          {
            // Flag picks the one colour object to activate; a Flag outside the list leaves every
            // colour object off, and Icon works the same way below.
            if (j == descr.Flag)
            {
              row.PlayerColors[j].SetActive(true);
            }
            else
            {
              row.PlayerColors[j].SetActive(false);
            }
          }
          for (var j = 0; j < row.TeamIcons.Count; j++)
          {
            if (j == descr.Icon)
            {
              row.TeamIcons[j].SetActive(true);
            }
            else
            {
              row.TeamIcons[j].SetActive(false);
            }
          }
            
          // The table has three point columns, so only column indices 0 to 2 are requested.
          if(data.ShowPointsColumns)
          {
            SetPointsDisplay(data.GetColumnPoints(0, i), row.PointsSet1);
            SetPointsDisplay(data.GetColumnPoints(1, i), row.PointsSet2);
            SetPointsDisplay(data.GetColumnPoints(2, i), row.PointsSet3);
            SetPointsDisplay(data.GetTotalPoints(i), row.PointsTotal);
          }
        }
      }
      this.CanvasRoot.SetActive(true);
      this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("DisplayEnds", data.ColumnTitle == ColumnDisplay.Ends);
      this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("TournamentEnabled", !data.ShowPointsColumns);
      this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
      while (!this.continueButtonDown)
      {
        yield return null;
      }
      this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
      // A realtime wait, so the canvas is still hidden when the time scale is zero.
      yield return new WaitForSecondsRealtime(2f);
      CanvasRoot.SetActive(false);
    }

    static void SetPointsDisplay(int? v, TextMeshProUGUI pointsSet)
    {
      if (v.HasValue)
      {
        pointsSet.text = v.Value.ToString();
      }
      else
      {
        // A null value from the model is shown as a slash.
        pointsSet.text = "/";
      }
    }

    public void ContinueButtonPressed()
    {
      this.continueButtonDown = true;
    }
  }
}
