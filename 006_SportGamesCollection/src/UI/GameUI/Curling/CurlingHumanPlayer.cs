using System.Collections;
using SportGamesCollection.GameLogic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingHumanPlayer : CurlingPlayer
  {
    public Rewired.Player RewiredPlayer { get; set; }

    /// <summary>
    /// Direction and rotation start at 0 and grow with stick deflection times frame time, with no
    /// clamp. Deflection of 0.05 or less is treated as a deadzone. Releasing Select confirms.
    /// </summary>
    protected override IEnumerator Aiming(AimingResult result)
    {
      Log.I(">Aiming");
      result.Direction = 0.0f;
      result.Rotation = 0.0f;

      while (true)
      {
        if (this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimDirection) > 0.05 || this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimDirection) < -0.05)
        {
          result.Direction += Time.deltaTime * this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimDirection);
        }
        if (this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimRotation) > 0.05 || this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimRotation) < -0.05)
        {
          result.Rotation += Time.deltaTime * this.RewiredPlayer.GetAxis(RewiredConsts.Action.AimRotation);
        }
        if (this.RewiredPlayer.GetButtonUp(RewiredConsts.Action.Select))
        {
          break;
        }
        yield return null;
      }

      Log.I("<Aiming");
    }

    /// <summary>
    /// Ends early when Select is released. Otherwise it waits until the stone has been thrown,
    /// which counts as choosing too late.
    /// </summary>
    protected override IEnumerator WaitUntilStrengthIsChosen()
    {
      Log.I(">WaitUntilStrengthIsChosen");

      while (!stoneThrowed)
      {
        if (this.RewiredPlayer.GetButtonUp(RewiredConsts.Action.Select))
        {
          Log.I("!WaitUntilStrengthIsChosen ChoseStrength");
          yield break;
        }
        yield return null;
      }

      Log.I(">WaitUntilStrengthIsChosen Too late");
    }

    /// <summary>
    /// Read every call, so the sweep flags follow whether the buttons are held, not single presses.
    /// </summary>
    protected override void UpdateSweepingInput()
    {
      isSweepingLeft = this.RewiredPlayer.GetButton(RewiredConsts.Action.SweepLeft);
      isSweepingRight = this.RewiredPlayer.GetButton(RewiredConsts.Action.SweepRight);
    }


    protected override bool CanCloseTopView()
    {
      return true;
    }

  }
}
