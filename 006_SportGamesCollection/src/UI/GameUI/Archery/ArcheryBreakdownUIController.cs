/*
 * Fills a results table from an IDataModel and waits for the player to continue. Each shown player
 * gets a row with name, rank, one active color object and one active team icon, per-round points
 * for rounds already played, and their sum. Show keeps the canvas animator enabled until
 * ContinueButtonPressed sets the flag, then plays the disable animation, waits two real-time
 * seconds and hides the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Archery
{
    public class ArcheryBreakdownUIController : MonoBehaviour
    {
        public interface IDataModel
        {
            int PlayerCount { get; }
            int MaximumRoundCount { get; }
            int CurrentRoundCount { get; }

            int GetRank(int index);
            string GetPlayerName(int index);
            int GetPlayerPoints(int index, int round); // Set must be >= 0 && < MaximumRoundCount
            int GetPlayerTeam(int index);
            int GetPlayerColor(int index);
        }

        [System.Serializable]
        public struct RowDefinition
        {
            public GameObject RowRoot;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI[] PointsPerRound;
            public TextMeshProUGUI TotalPoints;
            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
            public TextMeshProUGUI Rank;
            public TextMeshProUGUI RankHighlighted;
        }

        public GameObject CanvasRoot;
        public ArcheryUIController ArcheryUIController;

        public RowDefinition[] RowDefinitions;

        /// <summary>
        /// Set by ContinueButtonPressed and polled each frame by Show.
        /// </summary>
        private bool continueButtonDown = false;

        public IEnumerator Show(IDataModel data)
        {
            // Cleared first so a press from an earlier showing does not close this one at once.
            this.continueButtonDown = false;

            for (int i = 0; i < RowDefinitions.Length; i++)
            {
                // Rows past PlayerCount are hidden; players beyond RowDefinitions.Length get no
                // row.
                bool rowEnabled = i < data.PlayerCount;
                RowDefinition rd = RowDefinitions[i];
                rd.RowRoot.SetActive(rowEnabled);

                if (rowEnabled)
                {
                    rd.PlayerName.text = data.GetPlayerName(i);
                    rd.Rank.text = "#" + data.GetRank(i);
                    rd.RankHighlighted.text = "#" + data.GetRank(i);

                    // Exactly the object at the player's color index is active; an index outside
                    // the list leaves all of them off. Team icons follow the same rule.
                    for (int j = 0; j < rd.PlayerColors.Count; j++)
                    {
                        if (j == data.GetPlayerColor(i))
                            rd.PlayerColors[j].SetActive(true);
                        else
                            rd.PlayerColors[j].SetActive(false);
                    }

                    for (int j = 0; j < rd.TeamIcons.Count; j++)
                    {
                        if (j == data.GetPlayerTeam(i))
                            rd.TeamIcons[j].SetActive(true);
                        else
                            rd.TeamIcons[j].SetActive(false);
                    }

                    int points = 0;
                    // Rounds not yet played show "-" and are not summed. For example, with
                    // CurrentRoundCount 2 and points 8 and 6, three columns read 8, 6, - and the
                    // total is 14.
                    for (int j = 0; j < rd.PointsPerRound.Length; j++)
                    {
                        if (j < data.CurrentRoundCount)
                        {
                            int p = data.GetPlayerPoints(i, j);
                            points += p;
                            rd.PointsPerRound[j].text = string.Format("{0}", p);
                        }
                        else
                        {
                            rd.PointsPerRound[j].text = "-";
                        }
                    }

                    rd.TotalPoints.text = string.Format("{0}", points);
                }
            }

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            while (!continueButtonDown)
                yield return null;

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            // Real-time waiting lets the closing animation play out even when the game is paused.
            yield return new WaitForSecondsRealtime(2);
            CanvasRoot.SetActive(false);
        }

        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
