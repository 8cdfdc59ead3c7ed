/*
 * Shows the javelin results table and holds until the player continues. Show fills one row per
 * player from an IDataModel and hides unused rows. It then shows the canvas and polls each frame
 * until ContinueButtonPressed sets the shared flag. Finally it clears the animator's "Enable",
 * waits two realtime seconds and deactivates the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

using static SportGamesCollection.Localization.Terms;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
    public class JavelinBreakdownUIController : MonoBehaviour
    {
        /// <summary>
        /// Data source for the table, indexed by row 0..PlayerCount-1. Show treats a negative best
        /// distance as no valid distance.
        /// </summary>
        public interface IDataModel
        {
            int PlayerCount { get; }
            GameLogic.BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
            int GetPlayerBestDistanceInCentimeter(int index);
            int GetRank(int index);
        }

        /// <summary>
        /// Widgets for one table row. Show copies the struct per row, but its members are
        /// references to scene objects, so edits through the copy reach the scene.
        /// </summary>
        [System.Serializable]
        public struct RowDefinition
        {
            public GameObject RowRoot;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI BestDistance;
            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
            public TextMeshProUGUI Rank;
            public TextMeshProUGUI RankHighlighted;
        }

        public GameObject CanvasRoot;

        /// <summary>
        /// Only rows up to the smaller of RowDefinitions.Length and PlayerCount are filled. Extra
        /// rows are hidden, and players beyond the row count are not shown.
        /// </summary>
        public RowDefinition[] RowDefinitions;

        private bool continueButtonDown = false;

        public IEnumerator Show(IDataModel data)
        {
            // Cleared at the start so a press left over from an earlier Show does not skip the
            // wait.
            continueButtonDown = false;

            for (int rowIndex = 0; rowIndex < RowDefinitions.Length; rowIndex++)
            {
                bool rowIsUsed = rowIndex < data.PlayerCount;
                RowDefinition row = RowDefinitions[rowIndex];
                row.RowRoot.SetActive(rowIsUsed);

                if (rowIsUsed)
                {
                    GameLogic.BaseGameLogicMode.PlayerDescription player = data.GetPlayerDescription(rowIndex);

                    row.PlayerName.text = player.Name;
                    // GetRank is called once per label, and both texts get the same value, e.g.
                    // rank 2 becomes "#2" in each.
                    row.Rank.text = "#" + data.GetRank(rowIndex);
                    row.RankHighlighted.text = "#" + data.GetRank(rowIndex);

                     //Setting player colors
                    for (int i = 0; i < row.PlayerColors.Count; i++)
                    {
                        // Only the entry whose index matches the player's Flag (or Icon, below) is
                        // active; an out-of-range value leaves all entries hidden.
                        if (i == player.Flag)
                        {
                            row.PlayerColors[i].SetActive(true);
                        }
                        else
                        {
                            row.PlayerColors[i].SetActive(false);
                        }
                    }

                    //Setting player icons
                    for (int i = 0; i < row.TeamIcons.Count; i++)
                    {
                        if (i == player.Icon)
                        {
                            row.TeamIcons[i].SetActive(true);
                        }
                        else
                        {
                            row.TeamIcons[i].SetActive(false);
                        }
                    }

                    int bestDistanceInCentimeter = data.GetPlayerBestDistanceInCentimeter(rowIndex);
                    // Zero still counts as a distance and shows "0.00m". Example: 6543 cm divided
                    // by 100.0 gives 65.43, formatted as "65.43m" with the current culture's
                    // decimal separator.
                    if (bestDistanceInCentimeter >= 0)
                    {
                        row.BestDistance.text = string.Format("{0:F2}m", bestDistanceInCentimeter / 100.0);
                    }
                    else
                    {
                        row.BestDistance.text = "-";
                    }
                }
            }

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Polls once per frame; only ContinueButtonPressed ends this loop.
            while (!continueButtonDown)
            {
                yield return null;
            }

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            // The realtime wait lets the disable animation play out, even with time paused, before
            // the canvas is switched off.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Sets the flag Show polls. A press made before Show starts is discarded by Show's reset.
        /// </summary>
        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
