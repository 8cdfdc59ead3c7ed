/*
 * Shows the end-of-race results table. Show fills one row per player from an IDataModel in the
 * model's order, plays the enable animation, and waits until ContinueButtonPressed is called
 * before animating out. Rows past the player count are hidden, and the data model decides order,
 * rank and whether a time exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Running {

    public class RunningBreakdownUIController : MonoBehaviour {
        /// <summary>
        /// Rows are filled by list index, so the model must return players in the order they should
        /// appear.
        /// </summary>
        public interface IDataModel {
            int PlayerCount { get; }
            GameLogic.BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index);
            float? GetPlayerSeconds(int index);

            int GetRank(int index);
        }

        /// <summary>
        /// Cleared at the start of each Show and set by ContinueButtonPressed. The Show coroutine
        /// only moves on once it is true.
        /// </summary>
        private bool continueButtonDown;

        [Serializable]
        public struct RowDefinition {
            public GameObject RowRoot;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI BestTimeSeconds;
            public TextMeshProUGUI BestTimeThousandthOfASecond;

            public List<GameObject> PlayerColors;
            public List<GameObject> TeamIcons;
            public TextMeshProUGUI Rank;
            public TextMeshProUGUI RankHighlighted;
        }

        public GameObject CanvasRoot;
        public RowDefinition[] RowDefinitions;

        public IEnumerator Show(IDataModel data) {
            this.continueButtonDown = false;

            for (int i = 0; i < this.RowDefinitions.Length; ++i) {
                bool playerHasData = i < data.PlayerCount;

                // RowDefinition is a struct, so p is a copy, but its fields refer to scene
                // objects, so changes made through it still reach the UI.
                var p = this.RowDefinitions[i];
                p.RowRoot.SetActive(playerHasData);

                if (playerHasData) {
                    var desc = data.GetPlayerDescription(i);
                    p.PlayerName.text = desc.Name;

                    p.Rank.text = "#" + data.GetRank(i);
                    p.RankHighlighted.text = "#" + data.GetRank(i);

                    // Only the colour and icon whose index equals the player's flag and icon are
                    // shown. A value outside a list hides all of its entries.
                    for (int j = 0; j < p.PlayerColors.Count; ++j) {
                        if (j == desc.Flag) {
                            p.PlayerColors[j].SetActive(true);
                        } else {
                            p.PlayerColors[j].SetActive(false);
                        }
                    }

                    for (int j = 0; j < p.TeamIcons.Count; ++j) {
                        if (j == desc.Icon) {
                            p.TeamIcons[j].SetActive(true);
                        } else {
                            p.TeamIcons[j].SetActive(false);
                        }
                    }

                    var time = data.GetPlayerSeconds(i);
                    if (time != null) {
                        float seconds = time.Value;
                        // For example, 75.456 seconds gives minutes 1 and n 15, shown as 1:15 with
                        // 45 in the second label.
                        int minutes = Mathf.FloorToInt(seconds / 60.0f);
                        int n = Mathf.FloorToInt(seconds - minutes * 60.0f);

                        p.BestTimeSeconds.text = string.Format("<mspace=2.5em>{0:0}:{1:00}</mspace>", minutes, n);
                        p.BestTimeThousandthOfASecond.text = string.Format("{0:00}", Mathf.FloorToInt(time.Value % 1.0f * 100.0f));
                    } else {
                        // A null time shows a dash and an empty fraction.
                        p.BestTimeSeconds.text = "-";
                        p.BestTimeThousandthOfASecond.text = string.Empty;
                    }
                }
            }

            this.CanvasRoot.SetActive(true);
            this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            while (!this.continueButtonDown) {
                yield return null;
            }

            this.CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", false);
            // This is a real-time wait, so the exit animation gets two seconds whatever the game
            // time scale is.
            yield return new WaitForSecondsRealtime(2.0f);

            this.CanvasRoot.SetActive(false);
        }

        public void ContinueButtonPressed() {
            this.continueButtonDown = true;
        }
    }

}
