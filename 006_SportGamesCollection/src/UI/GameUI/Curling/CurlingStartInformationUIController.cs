/*
 * Shows three curling overlays: a match intro naming the match and showing both players' flags and
 * team icons, a short panel before each end with attempt and stone counters and the current
 * player's markers, and a result panel. Each selection loop turns on the list entry whose index
 * equals the player's Flag or Icon and turns off the rest, so a value outside the list leaves all
 * of them off. Each panel is a coroutine that shows a canvas, sets an Animator bool, waits in
 * realtime seconds so Time.timeScale has no effect, then hides the canvas. Start fills the per-end
 * lists, so it must run before ShowBeginOfEndIntroduction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Curling
{
    /// <summary>
    /// Class for showing the current attempt, available stones and currentplayer.
    /// </summary>
    public class CurlingStartInformationUIController : MonoBehaviour
    {
        /// <summary>
        /// Canvas used by ShowBeginOfEndIntroduction.
        /// </summary>
        [Tooltip("StartInformationDisplayCanvas")]
        public GameObject InfoCanvasRoot;
        public TextMeshProUGUI AttemptNumber;
        public TextMeshProUGUI StoneNumber;
        public GameObject PlayerColorsRoot;
        public GameObject TeamIconsRoot;
        
        /// <summary>
        /// Filled by Start from the children of PlayerColorsRoot and TeamIconsRoot. Child order
        /// sets which Flag or Icon value each entry shows.
        /// </summary>
        public List<GameObject> PlayerColorsInfo = new List<GameObject>();
        public List<GameObject> TeamIconsInfo = new List<GameObject>();
        
        
        /// <summary>
        /// Canvas shared by ShowMatchIntroduction and ShowMatchResult.
        /// </summary>
        [Tooltip("MultiplayerMatchesCanvas")]
        public GameObject MultiplayerCanvasRoot;
        public TextMeshProUGUI MatchName;
        
        /// <summary>
        /// Entry i stands for Flag or Icon value i for the first or second player.
        /// </summary>
        public List<GameObject> PlayerColors1Multiplayer = new List<GameObject>();
        public List<GameObject> TeamIcons1Multiplayer = new List<GameObject>();
        
        public List<GameObject> PlayerColors2Multiplayer = new List<GameObject>();
        public List<GameObject> TeamIcons2Multiplayer = new List<GameObject>();
        
        public List<GameObject> WinnerColorsMultiplayer = new List<GameObject>();
        public List<GameObject> WinnerTeamIconsMultiplayer = new List<GameObject>();

        private void Start()
        {
            
            // Appends in child order, so child i of each root answers to value i.
            for (int i = 0; i < PlayerColorsRoot.transform.childCount; i++)
            {
                PlayerColorsInfo.Add(PlayerColorsRoot.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < TeamIconsRoot.transform.childCount; i++)
            {
                TeamIconsInfo.Add(TeamIconsRoot.transform.GetChild(i).gameObject);
            }
            
        }

        public IEnumerator ShowMatchIntroduction(BaseGameLogicModeCurling.MatchType type, BaseGameLogicMode.PlayerDescription currentPlayer1, BaseGameLogicMode.PlayerDescription currentPlayer2)
        {
            // Looks up the localized title for the match type; unknown types throw before anything
            // is shown.
            MatchName.text = TermForMatchType(type).Translated();

            for (int i = 0; i < PlayerColors1Multiplayer.Count; i++)
            {
                // With Flag 2, only entry 2 is turned on and every other entry is turned off.
                if (i == currentPlayer1.Flag)
                {
                    PlayerColors1Multiplayer[i].SetActive(true);
                }
                else
                {
                    PlayerColors1Multiplayer[i].SetActive(false);
                }
            }
            
            for (int y = 0; y < PlayerColors2Multiplayer.Count; y++)
            {
                if (y == currentPlayer2.Flag)
                {
                    PlayerColors2Multiplayer[y].SetActive(true);
                }
                else
                {
                    PlayerColors2Multiplayer[y].SetActive(false);
                }
            }
            
            
            for (int i = 0; i < TeamIcons1Multiplayer.Count; i++)
            {
                if (i == currentPlayer1.Icon)
                {
                    TeamIcons1Multiplayer[i].SetActive(true);
                }
                else
                {
                    TeamIcons1Multiplayer[i].SetActive(false);
                }

            }
            for (int y = 0; y < TeamIcons2Multiplayer.Count; y++)
            {
                if (y == currentPlayer2.Icon)
                {
                    TeamIcons2Multiplayer[y].SetActive(true);
                }
                else
                {
                    TeamIcons2Multiplayer[y].SetActive(false);
                }
            }
            
            MultiplayerCanvasRoot.SetActive(true);
            // Uses the first Animator found under the canvas and drives its Enabled bool.
            MultiplayerCanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", true);
            
            // Stays visible for 4 seconds, then the Enabled bool is cleared and the canvas is
            // hidden after 1.5 more seconds, 5.5 seconds in all.
            yield return new WaitForSecondsRealtime(4);
            MultiplayerCanvasRoot.GetComponentInChildren<Animator>().SetBool("Enabled", false);
            yield return new WaitForSecondsRealtime(1.5f);
            MultiplayerCanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Maps each match type to its localization term and throws for any value not listed.
        /// </summary>
        private string TermForMatchType(BaseGameLogicModeCurling.MatchType type)
        {
            switch (type)
            {
                case BaseGameLogicModeCurling.MatchType.SemiFinals:
                    return Terms.UI.Game.Curling.Match.SemiFinals;
                case BaseGameLogicModeCurling.MatchType.Finals:
                    return Terms.UI.Game.Curling.Match.Finals;
                case BaseGameLogicModeCurling.MatchType.ThirdPlace:
                    return Terms.UI.Game.Curling.Match.ThirdPlace;
                case BaseGameLogicModeCurling.MatchType.FirstMatch:
                    return Terms.UI.Game.Curling.Match.FirstMatch;
                case BaseGameLogicModeCurling.MatchType.SecondMatch:
                    return Terms.UI.Game.Curling.Match.SecondMatch;
                case BaseGameLogicModeCurling.MatchType.ThirdMatch:
                    return Terms.UI.Game.Curling.Match.ThirdMatch;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown match type");
            }
        }
        
        
        public IEnumerator ShowBeginOfEndIntroduction(int attempt, int totalAttemptCount, int stoneIndex, int numberOfStones, BaseGameLogicMode.PlayerDescription currentPlayer)
        {
            // Attempt and stone indices are zero-based, so attempt 0 of 3 is shown as 1 of 3. Both
            // lines use the same AttemptCount format.
            AttemptNumber.text = String.Format(Terms.UI.Game.AttemptCount.Translated(), attempt + 1, totalAttemptCount);
            StoneNumber.text = String.Format(Terms.UI.Game.AttemptCount.Translated(), stoneIndex + 1, numberOfStones);
            InfoCanvasRoot.SetActive(true);
            InfoCanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);

            for (int i = 0; i < PlayerColorsInfo.Count; i++)
            {
                if (i == currentPlayer.Flag)
                {
                    PlayerColorsInfo[i].SetActive(true);
                }
                else
                {
                    PlayerColorsInfo[i].SetActive(false);
                }

            }
            for (int i = 0; i < TeamIconsInfo.Count; i++)
            {
                if (i == currentPlayer.Icon)
                {
                    TeamIconsInfo[i].SetActive(true);
                }
                else
                {
                    TeamIconsInfo[i].SetActive(false);
                }

            }
            
            // After 2 seconds the canvas is hidden directly, without resetting the Enable bool
            // first.
            yield return new WaitForSecondsRealtime(2);
            InfoCanvasRoot.SetActive(false);
        }
        
        
        /// <summary>
        /// Shows the outcome for 4 seconds plus a 1.5-second outro. Win requires a winner, while
        /// for Draw the winner markers are left as they were.
        /// </summary>
        public IEnumerator ShowMatchResult(MatchResult result, [CanBeNull]BaseGameLogicMode.PlayerDescription winner)
        {
            MultiplayerCanvasRoot.SetActive(true);
            // Set to the name of an Animator bool, which is raised and later cleared.
            string trigger = string.Empty;

            switch (result)
            {
                case MatchResult.Win:
                    trigger = "WinnerEnabled";
                    break;
                case MatchResult.Draw:
                    trigger = "DrawEnabled";
                    break;
                case MatchResult.DrawWithExtraEnd:
                    trigger = "DrawExtraEndEnabled";
                    break;
                default:
                    // The canvas has already been turned on when this throws.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }

            if (result == MatchResult.Win)
            {
                // The null check happens after the canvas is active and before any winner marker
                // changes.
                if (winner == null) throw new ArgumentNullException(nameof(winner), "Winner must be passed if result is Win");

                for (int i = 0; i < this.WinnerColorsMultiplayer.Count; i++)
                {
                    if (i == winner.Flag)
                    {
                        this.WinnerColorsMultiplayer[i].SetActive(true);
                    }
                    else
                    {
                        this.WinnerColorsMultiplayer[i].SetActive(false);
                    }
                }
            
                for (int i = 0; i < this.WinnerTeamIconsMultiplayer.Count; i++)
                {
                    if (i == winner.Icon)
                    {
                        this.WinnerTeamIconsMultiplayer[i].SetActive(true);
                    }
                    else
                    {
                        this.WinnerTeamIconsMultiplayer[i].SetActive(false);
                    }
                }
            }

            // Raised only after the winner markers are set, so the panel opens with the right flag
            // and icon.
            MultiplayerCanvasRoot.GetComponentInChildren<Animator>().SetBool(trigger, true);

            yield return new WaitForSecondsRealtime(4);
            MultiplayerCanvasRoot.GetComponentInChildren<Animator>().SetBool(trigger, false);
            yield return new WaitForSecondsRealtime(1.5f);
            MultiplayerCanvasRoot.SetActive(false);
        }

        /// <summary>
        /// Outcome shown by ShowMatchResult; each value selects its own Animator bool.
        /// </summary>
        public enum MatchResult
        {
            Win,
            Draw,
            DrawWithExtraEnd
        }
    }
}
