/*
 * Controls the in-game HUD: a canvas root turned on and off directly, and sub-panels switched
 * through bools on the Animator beneath it. It also writes the set and stone counters, the
 * strength bar fill and one total-points label per player. The parent object of each label is
 * shown or hidden to match the players taking part.
 */
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingGeneralUIController : MonoBehaviour
  {
    [TooltipAttribute("GeneralUICanvas")]
    public GameObject GeneralRoot;
    public Image StrengthFill;
    public TextMeshProUGUI AttemptCounterStartInfo;
    public TextMeshProUGUI StoneCounterStartInfo;
    public TextMeshProUGUI AttemptCounterPanel;
    public TextMeshProUGUI StoneCounterPanel;
    public TextMeshProUGUI[] TotalPoints;
    private Animator animator;

    void Awake()
    {
      // Cached once; if GeneralRoot has no Animator in its children at Awake, the Activate methods
      // use a null reference.
      this.animator = this.GeneralRoot.GetComponentInChildren<Animator>();
    }

    public void ActivateGeneralUI(bool show)
    {
      this.GeneralRoot.SetActive(show);
    }

    public void ActivatePanelSets(bool show)
    {
      this.animator.SetBool("PanelSetsEnabled", show);
    }

    public void ActivateScore(bool show)
    {
      this.animator.SetBool("ScoreEnabled", show);
    }

    public void ActivateDirectionMeter(bool show)
    {
      this.animator.SetBool("DirectionMeterEnabled", show);
    }

    public void ActivateStrengthMeter(bool show)
    {
      this.animator.SetBool("StrengthMeterEnabled", show);
    }

    public void ActivateControls(bool show)
    {
      this.animator.SetBool("ControlsEnabled", show);
    }

    public void UpdateFixedData(int setIndex, int stoneIndex, int totalNumberOfSets, int totalNumberOfStones)
    {
      // Indices are zero-based, so one is added: setIndex 0 of 3 shows as 1 of 3. All four labels
      // use the same SetCount term.
      this.AttemptCounterStartInfo.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), setIndex + 1, totalNumberOfSets);
      this.StoneCounterStartInfo.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), stoneIndex + 1, totalNumberOfStones);
      this.AttemptCounterPanel.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), setIndex + 1, totalNumberOfSets);
      this.StoneCounterPanel.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), stoneIndex + 1, totalNumberOfStones);
    }

    public void UpdateStrength(float strength)
    {
      this.StrengthFill.fillAmount = strength;
    }

    public void SetNumberOfPlayers(params bool[] enabled)
    {
      // A label's parent is shown only if the matching entry exists and is true; with four labels,
      // SetNumberOfPlayers(true, false) shows only the first.
      for (var i = 0; i < TotalPoints.Length; i++)
        TotalPoints[i].transform.parent.gameObject.SetActive(i < enabled.Length && enabled[i]);
    }

    public void UpdateTotalPoints(int playerIndex, int newScore)
    {
      TotalPoints[playerIndex].text = newScore.ToString();
      // Fires AddScore on every update, looking the Animator up again instead of using the cached
      // one.
      this.GeneralRoot.GetComponentInChildren<Animator>().SetTrigger("AddScore");
    }

    public void DisableAllPlayers()
    {
      for (var i = 0; i < TotalPoints.Length; i++)
      {
        TotalPoints[i].transform.parent.gameObject.SetActive(false);
      }
    }

    public void EnablePlayer(int index)
    {
      TotalPoints[index].transform.parent.gameObject.SetActive(true);
    }
  }
}
