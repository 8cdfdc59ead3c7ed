/*
 * Exposes one tunable, the strength bar fill speed from 0 to 1, through a static
 * ActiveConfiguration that points at the instance enabled last and is set to null when an instance
 * is disabled.
 */
using System;
using Random = UnityEngine.Random;
using Rewired;
using SportGamesCollection.GameLogic;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingDifficultyConfiguration : MonoBehaviour
  {
    private GameObject currentAthlete;

    public static CurlingDifficultyConfiguration ActiveConfiguration { get; private set; }

    [Range(0.0f, 1.0f), 
     Tooltip("The speed the strenght bar fills while the player moves to the red line.")]
    public float StrengthBarFillSpeed;

    private void OnEnable()
    {
      ActiveConfiguration = this;
    }

    private void OnDisable()
    {
      ActiveConfiguration = null;
    }
  }
}
