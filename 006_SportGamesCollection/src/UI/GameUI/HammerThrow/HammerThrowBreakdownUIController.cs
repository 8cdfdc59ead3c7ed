/*
 * Fills a hammer throw results table from a data model and shows it. It then waits until the
 * continue button is pressed, plays the hide animation and deactivates the canvas. Show is a
 * coroutine that polls a flag once per frame, and ContinueButtonPressed is the only code that sets
 * that flag.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VALTERO.Localization;
using static SportGamesCollection.GameLogic.BaseGameLogicMode;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowBreakdownUIController : MonoBehaviour
    {
        /// <summary>
        /// Source of the table rows. Indexes run from 0 to PlayerCount - 1, and the best distance
        /// is in centimeters, where a negative value means there is no distance to show.
        /// </summary>
        public interface IDataModel
        {
            int PlayerCount
            {
                get;
            }

            PlayerDescription GetPlayerDescription(
                int index);

            int GetPlayerBestDistanceInCentimeter(
                int index);

            int GetRank(
                int index);
        }

        [Serializable]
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
        public RowDefinition[] RowDefinitions;

        bool continueButtonDown = false;


        public IEnumerator Show(
            IDataModel data)
        {
            // Clearing the flag first stops a press left over from an earlier showing from
            // skipping the wait.
            continueButtonDown = false;
            
            for (int i = 0; i < RowDefinitions.Length; ++i)
            {
                // Rows past PlayerCount are hidden, and players past the number of rows are not
                // shown at all.
                var visible = i < data.PlayerCount;
                // RowDefinition is a struct, so this is a copy. Its fields still refer to the same
                // scene objects, so setting text through the copy changes the table.
                var row = RowDefinitions[i];

                row.RowRoot.SetActive(visible);

                if (visible)
                {
                    var descr = data.GetPlayerDescription(i);
                    row.PlayerName.text = descr.Name;
                    row.Rank.text = "#" + data.GetRank(i);
                    row.RankHighlighted.text = "#" + data.GetRank(i);

                    for (int j = 0; j < row.PlayerColors.Count; j++)
                    {
                        if (j == descr.Flag)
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
                        if (j == descr.Icon)
                        {
                            row.TeamIcons[j].SetActive(true);
                        }
                        else
                        {
                            row.TeamIcons[j].SetActive(false);
                        }
                    }

                    var distance = data.GetPlayerBestDistanceInCentimeter(i);
                    // Centimeters become meters with two decimals, so 4567 gives 45.67m. The
                    // decimal separator follows the current culture.
                    if (distance >= 0)
                        row.BestDistance.text = string.Format("{0:F2}m", distance / 100.0);
                    else
                        row.BestDistance.text = "-";
                }
            }

            CanvasRoot.SetActive(true);

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Stays here, one frame at a time, until ContinueButtonPressed runs.
            while (!continueButtonDown)
            {
                yield return null;
            }

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);

            // The realtime wait gives the hide animation two seconds, even with a zero time scale,
            // before the canvas is switched off.
            yield return new WaitForSecondsRealtime(2);

            CanvasRoot.SetActive(false);
        }

        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
