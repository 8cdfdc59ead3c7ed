/*
 * Shows a finishing player's time, placing, player background and team icon. Enable writes the
 * time, starts the Animator and, in each of the three lists, shows only the entry whose index
 * matches place, playerIndex or teamIndex. An index outside a list hides all of its entries, and
 * Disable only turns the Animator's Enable flag off.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Running {

    public class RunningFinishedUIController : MonoBehaviour {
        public Animator Animator;
        public TextMeshProUGUI TimeSeconds;
        public TextMeshProUGUI TimeThousandthOfASecond;

        public List<GameObject> Rankings = new List<GameObject>();
        public List<GameObject> PlayerBackgrounds = new List<GameObject>();
        public List<GameObject> TeamIcons = new List<GameObject>();

        /// <summary>
        /// place indexes Rankings directly, so it must use the same numbering as the list order.
        /// </summary>
        public void Enable(float seconds, int playerIndex, int teamIndex, int place) {
            this.UpdateTime(seconds);
            this.Animator.SetBool("Enable", true);

            for (int i = 0; i < this.Rankings.Count; ++i) {
                if (i == place) {
                    this.Rankings[i].SetActive(true);
                } else {
                    this.Rankings[i].SetActive(false);
                }
            }

            for (int i = 0; i < this.PlayerBackgrounds.Count; ++i) {
                if (i == playerIndex) {
                    this.PlayerBackgrounds[i].SetActive(true);
                } else {
                    this.PlayerBackgrounds[i].SetActive(false);
                }
            }

            for (int i = 0; i < this.TeamIcons.Count; ++i) {
                if (i == teamIndex) {
                    this.TeamIcons[i].SetActive(true);
                } else {
                    this.TeamIcons[i].SetActive(false);
                }
            }

        }

        public void Disable() {
            this.Animator.SetBool("Enable", false);
        }

        private void UpdateTime(float seconds) {
            int minutes = Mathf.FloorToInt((float)(seconds / 60.0));
            // Example: 125.5 seconds gives minutes 2 and wholeSeconds 5, shown as "2:05".
            int wholeSeconds = Mathf.FloorToInt(seconds - (float)(minutes * 60));
            this.TimeSeconds.text = string.Format("<mspace=2.5em>{0:0}:{1:00}</mspace>", minutes, wholeSeconds);
            // The second label gets the first two decimals, truncated, so 125.5 seconds shows 50.
            this.TimeThousandthOfASecond.text = string.Format("{0:00}", Mathf.FloorToInt(seconds % 1.0f * 100.0f));
        }
    }
}
