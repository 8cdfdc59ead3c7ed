/*
 * Fills a results table with one row per player from an IDataModel, shows it, and waits until the
 * continue handler is called. Show is a coroutine that writes every row and starts the canvas
 * animator. It then checks each frame for the flag that ContinueButtonPressed sets. After that it
 * plays the hide animation and waits two real-time seconds before it turns the canvas off. Rows
 * past the player count are turned off, and players past the row count get no row.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.ShotPut
{
    public class ShotPutBreakdownUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        /// <summary>
        /// One entry per table slot: slot i shows player index i from the data model.
        /// </summary>
        public RowDefinition[] RowDefinitions;

        public interface IDataModel
        {
            int PlayerCount { get; }

            BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
            /// <summary>
            /// A negative value is shown as a dash instead of a distance.
            /// </summary>
            int GetPlayerBestDistanceInCentimeter(int index);
            int GetRank(int index);
        }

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

        private bool continueButtonDown;

        public IEnumerator Show(IDataModel data)
        {
            // Cleared at the start so a press left over from an earlier showing does not end this
            // one at once.
            continueButtonDown = false;

            for (int i = 0; i < RowDefinitions.Length; ++i)
            {
                bool playerExists = i < data.PlayerCount;
                RowDefinition row = RowDefinitions[i];
                row.RowRoot.SetActive(playerExists);
                if (playerExists)
                {
                    var playerDescription = data.GetPlayerDescription(i);
                    row.PlayerName.text = playerDescription.Name;
                    // Both labels get the same text, e.g. rank 1 gives "#1".
                    row.Rank.text = "#" + data.GetRank(i); 
                    row.RankHighlighted.text = "#" + data.GetRank(i); 

                    // Only the colour object whose list index equals the player's Flag stays
                    // active, and a Flag outside the list leaves all of them off. The icon loop
                    // below works the same way with Icon.
                    for (int j = 0; j < row.PlayerColors.Count; j++)
                    {
                        if (j == playerDescription.Flag)
                        {
                            row.PlayerColors[j].SetActive(true);
                        }
                        else
                        {
                            row.PlayerColors[j].SetActive(false);
                        }
                    }

                    for (int j = 0; j < row.TeamIcons.Count; j++)
                    {
                        if (j == playerDescription.Icon)
                        {
                            row.TeamIcons[j].SetActive(true);
                        }
                        else
                        {
                            row.TeamIcons[j].SetActive(false);
                        }
                    }
                    int distanceInCentimeters = data.GetPlayerBestDistanceInCentimeter(i);
                    if (distanceInCentimeters >= 0)
                    {
                        // Converts centimetres to metres with two decimals, e.g. 1234 gives
                        // "12.34m".
                        row.BestDistance.text = string.Format("{0:F2}m", distanceInCentimeters / 100.0);
                    }
                    else
                    {
                        row.BestDistance.text = "-";
                    }
                }
            }

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Checked once per frame, and only ContinueButtonPressed ends the wait.
            while (!continueButtonDown)
            {
                yield return null;
            }

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            // A real-time wait, so the hide animation gets its two seconds even when the time
            // scale is slowed or zero.
            yield return new WaitForSecondsRealtime(2.0f);

            CanvasRoot.SetActive(false);
        }

        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
