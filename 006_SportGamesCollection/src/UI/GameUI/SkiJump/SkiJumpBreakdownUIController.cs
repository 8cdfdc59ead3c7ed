/*
 * Fills a fixed set of scoreboard rows from an IDataModel and plays the breakdown panel's show
 * animation. It then waits until the Continue button handler runs before it plays the hide
 * animation. Show is a coroutine and must be started with StartCoroutine; ContinueButtonPressed is
 * the only thing that ends its waiting loop. Rows are filled by index, so the data model's
 * ordering decides the on-screen order.
 */
using SportGamesCollection.GameLogic;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpBreakdownUIController : MonoBehaviour
    {
        [Tooltip("BreakdownUICanvas")]
        public GameObject CanvasRoot;

        /// <summary>
        /// One entry per on-screen row; if the model has more players than there are rows, the
        /// extra players are not shown.
        /// </summary>
        public RowDefinition[] RowDefinitions;

        /// <summary>
        /// Set by ContinueButtonPressed and polled once per frame by Show.
        /// </summary>
        private bool continueButtonDown = false;

        /// <summary>
        /// Runs over several frames: it fills the rows, enables the canvas, waits for Continue,
        /// then waits two real seconds before deactivating the canvas.
        /// </summary>
        public IEnumerator Show(IDataModel data)
        {
            // Cleared first so a press left over from an earlier showing does not skip this one.
            continueButtonDown = false;
            for (int i = 0; i < RowDefinitions.Length; i++)
            {
                // Rows at or past PlayerCount are hidden; with 3 players and 5 rows, rows 3 and 4
                // are deactivated.
                bool visible = i < data.PlayerCount;

                RowDefinition rowDef = RowDefinitions[i];
                rowDef.RowRoot.SetActive(visible);
                if (visible)
                {
                    //eng: Shows player data for each data set 
                    //ger: Zeigt Spielerdaten für jeden Datensatz an
                    var playerDesc = data.GetPlayerDescription(i);
                    rowDef.PlayerName.text = playerDesc.Name;
                    // Exactly one colour object stays active: the one whose list index equals the
                    // player's Flag value. If Flag is outside the list, all of them are off.
                    for (int pc = 0; pc < rowDef.PlayerColors.Count; pc++)
                    {
                        if (pc == playerDesc.Flag)
                        {
                            rowDef.PlayerColors[pc].SetActive(true);
                        }
                        else
                        {
                            rowDef.PlayerColors[pc].SetActive(false);
                        }
                    }
                    // Team icons use the same rule, keyed by the player's Icon value.
                    for (int t = 0; t < rowDef.TeamIcons.Count; t++)
                    {
                        if (t == playerDesc.Icon)
                        {
                            rowDef.TeamIcons[t].SetActive(true);
                        }
                        else
                        {
                            rowDef.TeamIcons[t].SetActive(false);
                        }
                    }

                    float points;

                    // Zero shows as "X", a negative value as "--- Pt.", and anything else is
                    // rounded to at least two digits: 7.4 shows "07 Pt." and 123.6 shows "124
                    // Pt.".
                    points = data.GetPointsAttempt1(i);
                    if (points != 0)
                    {
                        if (points >= 0)
                        {
                            rowDef.PointsAttempt1.text = string.Format("{0} Pt.", (points).ToString("00"));
                        }
                        else
                        {
                            rowDef.PointsAttempt1.text = "--- Pt.";
                        }
                    }
                    else
                    {
                        rowDef.PointsAttempt1.text = "X";
                    }

                    points = data.GetPointsAttempt2(i);
                    if (points != 0)
                    {
                        if (points >= 0)
                        {
                            rowDef.PointsAttempt2.text = string.Format("{0} Pt.", (points).ToString("00"));
                        }
                        else
                        {
                            rowDef.PointsAttempt2.text = "--- Pt.";
                        }
                    }
                    else
                    {
                        rowDef.PointsAttempt2.text = "X";
                    }

                    points = data.GetTotalPoints(i);
                    if (points != 0)
                    {
                        if (points >= 0)
                        {
                            rowDef.PointsTotal.text = string.Format("{0} Pt.", (points).ToString("00"));
                        }
                        else
                        {
                            rowDef.PointsTotal.text = "--- Pt.";
                        }
                    }
                    else
                    {
                        rowDef.PointsTotal.text = "X";
                    }
                }
            }

            CanvasRoot.SetActive(true);
            // The panel's Animator is looked up on every call; the "Enable" bool drives its show
            // and hide transitions.
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            // Yields one frame at a time until ContinueButtonPressed sets the flag.
            while (!continueButtonDown)
            {
                yield return null;
            }

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            // Realtime wait, so the hide animation gets two seconds even when Time.timeScale is 0
            // or slowed.
            yield return new WaitForSecondsRealtime(2f);
            CanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Intended as the Continue button's click handler; it has no effect unless a Show
        /// coroutine is waiting.
        /// </summary>
        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }


        /// <summary>
        /// Every index passed in is a row number from 0 to PlayerCount - 1.
        /// </summary>
        public interface IDataModel
        {
            int PlayerCount { get; }
            BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
            float GetPointsAttempt1(int index);
            float GetPointsAttempt2(int index);
            float GetTotalPoints(int index);
        }

        [System.Serializable]
        public struct RowDefinition
        {
            public GameObject RowRoot;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI PointsAttempt1;
            public TextMeshProUGUI PointsAttempt2;
            public TextMeshProUGUI PointsTotal;
            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
        }
    }
}
