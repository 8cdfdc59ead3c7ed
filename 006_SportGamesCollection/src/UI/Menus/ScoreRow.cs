/*
 * Fills one row of a score table from a breakdown row. It sets the player name, the summed score,
 * the rank with a leading #, one active color object and one active team icon chosen by the
 * player's index fields, and one text per discipline score. DisableRow hides the whole row.
 * EnableRow reactivates it and rewrites every field and list, so a reused row keeps nothing from
 * its previous player.
 */
using SportGamesCollection.GameLogic;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public class ScoreRow : MonoBehaviour
    {
        public GameObject RowRoot;

        public Animator RootAnimation;

        public TextMeshProUGUI RankText;

        public TextMeshProUGUI ScoreSumText;

        public List<TextMeshProUGUI> ScoresText = new List<TextMeshProUGUI>();

        public TextMeshProUGUI PlayerNameText;

        public List<GameObject> PlayerColor = new List<GameObject>();

        public List<GameObject> PlayerTeam = new List<GameObject>();

        public void DisableRow()
        {
            this.RowRoot.SetActive(false);
        }

        public void EnableRow(bool isHighlighted, BreakDownData.BreakDownRow rowData)
        {
            this.RowRoot.SetActive(true);
            // Drives the Highlighted animator bool; the pause menus always pass false.
            this.RootAnimation.SetBool("Highlighted", isHighlighted);

            this.PlayerNameText.text = rowData.Player.Name;
            // GetSum supplies the total; the per-discipline points are listed separately below.
            this.ScoreSumText.text = rowData.GetSum().ToString();
            this.RankText.text = "#" + rowData.Rank.ToString();

            //Color
            for (int i = 0; i < this.PlayerColor.Count; i++)
            {
                // Player.Flag indexes the color objects, so only that one is active; a value
                // outside the list leaves them all hidden.
                if (i == rowData.Player.Flag)
                {
                    this.PlayerColor[i].SetActive(true);
                } else
                {
                    this.PlayerColor[i].SetActive(false);
                }
            }

            //Icon
            for (int i = 0; i < this.PlayerTeam.Count; i++)
            {
                // Player.Icon picks the one team object to show, in the same way as the color.
                if (i == rowData.Player.Icon)
                {
                    this.PlayerTeam[i].SetActive(true);
                }
                else
                {
                    this.PlayerTeam[i].SetActive(false);
                }
            }

            //Scores
            for (int i = 0; i < this.ScoresText.Count; i++)
            {
                // Score texts beyond the player's point count are hidden: with 5 texts and 3
                // points, texts 0 to 2 show.
                if (rowData.Points.Count > i)
                {
                    this.ScoresText[i].gameObject.SetActive(true);
                    this.ScoresText[i].text = rowData.Points[i].ToString();
                } else
                {
                    this.ScoresText[i].gameObject.SetActive(false);
                }
            }
        }
    }

}
