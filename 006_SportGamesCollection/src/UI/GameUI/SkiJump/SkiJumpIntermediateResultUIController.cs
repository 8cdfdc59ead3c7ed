/*
 * Shows the standings between ski-jump attempts. Show copies the player states, orders them by
 * total points and fills one row per player with that player's latest attempt. It then animates
 * the canvas in and stays suspended until ContinueButtonPressed sets the shared continueButtonDown
 * flag. That method therefore has to be hooked to a button, or the screen never closes. Afterwards
 * the canvas animates out and is hidden two real-time seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpIntermediateResultUIController : MonoBehaviour
    {
        [Tooltip("IntermediateUICanvas")]
        public GameObject CanvasRoot;
        /// <summary>
        /// Multiplier text uses this colour when the value is 1 or more; a nonzero value below 1
        /// uses ColorForBadMultiplier instead.
        /// </summary>
        public Color ColorForGoodMultiplier;
        public Color ColorForBadMultiplier;
        /// <summary>
        /// One pre-built scoreboard row. Rows are filled in rank order, so RowDefinitions must have
        /// at least as many entries as there are players.
        /// </summary>
        [Serializable]
        public struct RowDefinition
        {
            public GameObject RowRoot;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI Distance;
            public TextMeshProUGUI FlightMultiplicator;
            public TextMeshProUGUI LandingMultiplicator;
            public TextMeshProUGUI TotalPoints;
            /// <summary>
            /// In both lists only the object whose index equals the player's Flag (or Icon) is
            /// shown, and an index outside the list shows none.
            /// </summary>
            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
        }

        public RowDefinition[] RowDefinitions;

        /// <summary>
        /// Reset at the start of every Show, polled each frame while the screen waits, and set by
        /// ContinueButtonPressed.
        /// </summary>
        private bool continueButtonDown;

        public IEnumerator Show(BaseGameLogicModeSkiJump skiJumpLogic)
        {
            continueButtonDown = false;
            int visibleRows = 0;

            // Sorting a copy leaves the order of skiJumpLogic.PlayerStates itself as it was.
            BaseGameLogicModeSkiJump.SkiJumpPlayerState[] sortedPlayers = new BaseGameLogicModeSkiJump.SkiJumpPlayerState[skiJumpLogic.PlayerStates.Length];
            Array.Copy(skiJumpLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

            // Keys are the negated whole points, so the ascending Array.Sort puts the highest
            // score first. A total of -1 (no score yet) gets key 0 and sorts after every positive
            // score. For totals 120.7, 95 and -1 the keys are -120, -95 and 0. The cast truncates,
            // so 120.7 and 120.2 share a key and their relative order is not fixed.
            int[] totalPointsAsSortKeys = new int[sortedPlayers.Length];
            for (int i = 0; i < sortedPlayers.Length; ++i)
            {
                if (sortedPlayers[i].TotalPoints == -1.0f)
                {
                    totalPointsAsSortKeys[i] = 0;
                }
                else
                {
                    totalPointsAsSortKeys[i] = (int)-sortedPlayers[i].TotalPoints;
                }
            }
            Array.Sort(totalPointsAsSortKeys, sortedPlayers);

            // Every row is hidden first so that only the rows for the current players end up
            // visible.
            for (int i = 0; i < RowDefinitions.Length; ++i)
            {
                RowDefinition row = RowDefinitions[i];

                row.RowRoot.SetActive(false);
            }

            visibleRows = skiJumpLogic.PlayerStates.Length;

            for (int i = 0; i < visibleRows; ++i)
            {
                RowDefinition row = RowDefinitions[i];

                row.RowRoot.SetActive(true);

                if (row.RowRoot.activeSelf)
                {
                    BaseGameLogicMode.PlayerDescription playerDescription = sortedPlayers[i].Description;

                    row.PlayerName.text = playerDescription.Name;

                    for (int f = 0; f < row.PlayerColors.Count; f++)
                    {
                        if (f == playerDescription.Flag)
                        {
                            row.PlayerColors[f].SetActive(true);
                        }
                        else
                        {
                            row.PlayerColors[f].SetActive(false);
                        }
                    }

                    for (int c = 0; c < row.TeamIcons.Count; c++)
                    {
                        if (c == playerDescription.Icon)
                        {
                            row.TeamIcons[c].SetActive(true);
                        }
                        else
                        {
                            row.TeamIcons[c].SetActive(false);
                        }
                    }

                    // Shows the second attempt once its Result is set and the first attempt
                    // otherwise; a Result of -1 marks an attempt not yet made.
                    int lastResult = -1;
                    if (sortedPlayers[i].PointsPerAttempt[1].Result == -1)
                    {
                        lastResult = 0;
                    }
                    else
                    {
                        lastResult = 1;
                    }

                    float actualValue = sortedPlayers[i].PointsPerAttempt[lastResult].Distance;

                    // Zero is shown as X. Other values are padded to three digits, so 95.4 is
                    // shown as "095 m".
                    if (actualValue != 0)
                    {
                        row.Distance.text = string.Format("{0} m", actualValue.ToString("000"));
                    }
                    else
                    {
                        row.Distance.text = "X";
                    }

                    actualValue = sortedPlayers[i].PointsPerAttempt[lastResult].JumpMultiplicator;

                    // At zero, the text and colour stay as they were. Otherwise 1 or more gets the
                    // good colour and anything lower the bad one, so 0.8 shows "x0.8" in
                    // ColorForBadMultiplier.
                    if (actualValue != 0)
                    {
                        if (actualValue >= 1)
                        {
                            row.FlightMultiplicator.text = string.Format("x{0}", actualValue.ToString());
                            row.FlightMultiplicator.textInfo.textComponent.color = ColorForGoodMultiplier;
                        }
                        else
                        {
                            row.FlightMultiplicator.text = string.Format("x{0}", actualValue.ToString());
                            row.FlightMultiplicator.textInfo.textComponent.color = ColorForBadMultiplier;
                        }
                    }

                    actualValue = sortedPlayers[i].PointsPerAttempt[lastResult].FlightMultiplicator;

                    if (actualValue != 0)
                    {
                        if (actualValue >= 1)
                        {
                            row.LandingMultiplicator.text = string.Format("x{0}", actualValue.ToString());
                            row.LandingMultiplicator.textInfo.textComponent.color = ColorForGoodMultiplier;
                        }
                        else
                        {
                            row.LandingMultiplicator.text = string.Format("x{0}", actualValue.ToString());
                            row.LandingMultiplicator.textInfo.textComponent.color = ColorForBadMultiplier;
                        }
                    }

                    // Uses the same X-for-zero rule and three-digit padding as the distance
                    // column, here with a "Pt." suffix.
                    actualValue = sortedPlayers[i].PointsPerAttempt[lastResult].Result;

                    if (actualValue != 0)
                    {
                        row.TotalPoints.text = string.Format("{0} Pt.", actualValue.ToString("000"));
                    }
                    else
                    {
                        row.TotalPoints.text = "X";
                    }
                }
            }

            CanvasRoot.SetActive(true);
            // The animator's Enable bool drives the in and out transition; it is set back to false
            // once continue is pressed.
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            while (!continueButtonDown)
            {
                yield return null;
            }

            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);

            // A real-time wait lets the out animation finish even when the game's time scale is
            // zero.
            yield return new WaitForSecondsRealtime(2f);

            CanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Ends the wait loop in a running Show; calling it while no Show is running has no effect,
        /// because Show clears the flag when it starts.
        /// </summary>
        public void ContinueButtonPressed()
        {
            continueButtonDown = true;
        }
    }
}
