/*
 * Runs the on-screen side of a curling game: cameras, athletes, UI panels, fades and stone
 * cleanup. Start subscribes handlers to the curling logic's events. Each handler receives a
 * continuation callback and usually starts a coroutine that plays the presentation before calling
 * it, so the logic waits for the visuals. Per-match state lives in
 * GloballySharedActiveCurlingMatchData.CurrentMatch, which is created when a match begins, reset
 * before each player's turn and cleared when this object is destroyed. During a throw, a per-frame
 * loop reacts to the match's current phase and moves stones past the back line onto per-player
 * garbage piles.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Rewired;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using UnityEngine;
using UnityEngine.Events;


namespace SportGamesCollection.UI.GameUI.Curling {
public class CurlingUIController : CurlingBaseUIController {
  public BaseGameLogicModeCurling CurlingLogic;
  public CurlingStartInformationUIController StartInformationUI;
  public CurlingBreakdownUIController BreakdownUI;
  public CurlingGeneralUIController GeneralUI;

  public GameObject AthleteAnchor;
  public PlayerAthletes[] Athletes;

  public CurlingIndicatorHelper CurlingIndicator;
  public CurlingPlayer.CurlingPlayerTweaks PlayerTweaks;
  /// <summary>
  /// Component added to this GameObject in the pre-start coroutine, AI or human, and destroyed
  /// after that player's throws; the throw coroutine drives it through Run and ForceThrow.
  /// </summary>
  private CurlingPlayer currentPlayer;

  /// <summary>
  /// The four spawn points map to athlete slots 0 to 3 in order: thrower, first sweeper, second
  /// sweeper and aimer.
  /// </summary>
  public Transform SpawnPointThrower;
  public Transform SpawnPointSweeper1;
  public Transform SpawnPointSweeper2;
  public Transform SpawnPointAimer;
  public CinemachineVirtualCamera CourseOverviewCam;
  public CinemachineVirtualCamera ThrowerFollowCam;
  public CinemachineVirtualCamera StoneFollowCam;
  public CinemachineVirtualCamera HouseTopDownCam;

  public Material[] CurlingStoneMaterial;
  /// <summary>
  /// Pooled effect objects; OnStoneCrashed reuses the inactive ones and a coroutine switches them
  /// off again.
  /// </summary>
  public GameObject[] CollisionObjects;

  [Header("Stones")]
  public float StoneRadius;

  [Header("House")]
  public Transform HouseCenter;
  public float HouseOuterRadius;

  [Header("Playfield")]
  public Transform HogLine;
  public Transform FreeGuardLine;
  public Transform BackLine;

  [Header("Stone garbage pile")]
  public Transform[] FirstPlayerStoneGarbageTarget;

  public Transform[] SecondPlayerStoneGarbageTarget;

  /// <summary>
  /// Set in BeginMatch; PutStoneOnGarbagePile compares stone owners against the first player's
  /// index.
  /// </summary>
  private BaseGameLogicMode.PlayerState firstPlayerState;
  private BaseGameLogicMode.PlayerState secondPlayerState;

  /// <summary>
  /// Removes a stone from play: stones owned by the first player go to the first pile, and stones
  /// of any other owner go to the second.
  /// </summary>
  public void PutStoneOnGarbagePile(CurlingStoneBehaviour stone) {
    bool isFirstPlayerStone = stone.PlayerId == firstPlayerState.Index;
    // Toggling the object off and on runs its OnDisable and OnEnable handlers before it is marked
    // out of game.
    stone.gameObject.SetActive(false);
    stone.gameObject.SetActive(true);
    stone.OutOfGame = true;

    // Kinematic so physics stops moving the stone once it is parked under a slot.
    stone.GetComponent<Rigidbody>().isKinematic = true;
    Transform[] garbageTarget = isFirstPlayerStone
        ? FirstPlayerStoneGarbageTarget
        : SecondPlayerStoneGarbageTarget;

    // Takes the first empty slot; if every slot already holds a stone, the stone is hidden
    // instead, though it is still marked out of game and failed.
    Transform freeParent = null;
    for (var i = 0; i < garbageTarget.Length; i++) {
      if (garbageTarget[i].childCount == 0) {
        freeParent = garbageTarget[i];
        break;
      }
    }

    if (freeParent != null) {
      stone.transform.SetParent(freeParent);
      stone.transform.localPosition = Vector3.zero;
    } else {
      stone.gameObject.SetActive(false);
    }

    // Runs in both branches, so a stone is failed whether it was parked or hidden.
    stone.FinishFail();
  }

  private void OnDestroy() {
    // Clears the shared match so later readers see no data from this scene.
    GloballySharedActiveCurlingMatchData.CurrentMatch = null;
  }

  protected override void Start() {
    base.Start();
    // Guarantees the cast below yields a curling logic; any other logic type aborts Start with an
    // exception.
    if (!(BaseGameLogicMode.Instance is BaseGameLogicModeCurling)) {
      throw new System.Exception(string.Format("CurlingUIController can not be responsible for a non-curling game logic {0}!",
          BaseGameLogicMode.Instance.GetType()));
    }

    CourseOverviewCam.gameObject.SetActive(true);

    CurlingLogic = BaseGameLogicMode.Instance as BaseGameLogicModeCurling;

    // Every handler gets a continuation from the logic, and the logic's flow resumes only when
    // that continuation is invoked.
    CurlingLogic.ExecutePreStartPhaseForPlayer.AddListener(OnBeginPreStartForPlayer);
    CurlingLogic.ExecuteThrowForPlayer.AddListener(OnBeginThrowForPlayer);
    CurlingLogic.AllMatchesCompleted.AddListener(OnAllMatchesFinished);
    CurlingLogic.AfterSetForAllPlayers.AddListener(OnAfterSetsForAllPlayers);
    CurlingLogic.AfterThrowForOnePlayer.AddListener(OnAfterThrowsForOnePlayer);
    CurlingLogic.EndFinished.AddListener(OnEndFinished);
    CurlingLogic.ComputeMatchResults.AddListener(OnMatchGetResult);
    CurlingLogic.MatchStarts.AddListener(OnBeginMatch);
    CurlingLogic.MatchFinished.AddListener(OnMatchFinished);

    // Starts the indicator at zero direction and zero rotation before any throw.
    CurlingIndicator.UpdateDisplay(0f, 0f);

    StartCoroutine(Introduction());
  }

  /// <summary>
  /// Builds four athletes per player under a per-player anchor, dresses them in team and stone
  /// materials, hides them all, and hands the array to the logic.
  /// </summary>
  protected override void InitPlayer() {
    Athletes = new PlayerAthletes[CurlingLogic.PlayerStates.Length];

    for (var i = 0; i < CurlingLogic.PlayerStates.Length; i++) {

      // Fallback when no curling entry is found; the loop below keeps the last matching entry if
      // several exist.
      CharacterTypeB.DisciplineAthletes characterData = new CharacterTypeB.DisciplineAthletes();

      for (int j = 0; j < CurlingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++) {
        if (CurlingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is Discipline.CurlingDescription) {
            characterData = CurlingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
        }
      }

      GameObject rootAthlete = new GameObject("AthleteAnchor" + i);
      rootAthlete.transform.parent = AthleteAnchor.transform;
      rootAthlete.transform.localPosition = Vector3.zero;

      Athletes[i] = new PlayerAthletes();
      Athletes[i].Root = rootAthlete;
      // Four slots, matching the thrower, two sweepers and aimer placed in the pre-start
      // coroutine.
      Athletes[i].Athletes = new GameObject[4];

      for (var j = 0; j < Athletes[i].Athletes.Length; j++) {

        GameObject athlete = Instantiate(characterData.AthletePrefab, rootAthlete.transform);
        athlete.transform.localPosition = new Vector3(0, 0, 0);

        Athletes[i].Athletes[j] = athlete;

        Material team;
        // Team1 to Team3 map to their materials; any other flag falls through to Team4.
        switch (CurlingLogic.PlayerStates[i].Description.Flag) {
        case TeamFlag.Team1:
          team = Team1;
          break;
        case TeamFlag.Team2:
          team = Team2;
          break;
        case TeamFlag.Team3:
          team = Team3;
          break;
        default:
          team = Team4;
          break;
        }

        SkinnedMeshRenderer renderer = athlete.GetComponentInChildren<SkinnedMeshRenderer>();
        if (renderer != null) {
          // Renderer.materials hands back an array copy, so slot 0 is replaced in the copy and the
          // array is assigned back.
          Material[] materials = renderer.materials;
          materials[0] = team;
          renderer.materials = materials;
        }

        // Each athlete prefab is expected to carry a CurlingAthlete with both stone renderers; the
        // stone material is picked by the player's flag.
        CurlingAthlete ca = Athletes[i].Athletes[j].GetComponent<CurlingAthlete>();

        {
          Material[] materials = ca.StoneRenderer.materials;
          materials[0] = CurlingStoneMaterial[CurlingLogic.PlayerStates[i].Description.Flag];
          ca.StoneRenderer.materials = materials;
        }

        {
          Material[] materials = ca.StoneRendererLOD.materials;
          materials[0] = CurlingStoneMaterial[CurlingLogic.PlayerStates[i].Description.Flag];
          ca.StoneRendererLOD.materials = materials;
        }

      }
    }

    // All players start hidden; the pre-start coroutine shows only the active player's anchor.
    for (var i = 0; i < Athletes.Length; i++) {
      Athletes[i].Root.SetActive(false);
    }

    CurlingLogic.Athletes = Athletes;
  }

  /// <summary>
  /// Computes both players' points from the house center, outer radius and stone radius, then calls
  /// the continuation right away with no waiting.
  /// </summary>
  private void OnMatchGetResult(System.Action<BaseGameLogicModeCurling.MatchCurrentResult> @continue,
      int firstPlayer,
      int secondPlayer) {
    int pointsFirstPlayer =
        GloballySharedActiveCurlingMatchData.CurrentMatch.GetPoints(HouseCenter.transform.position, HouseOuterRadius, StoneRadius, firstPlayer);

    int pointsSecondPlayer =
        GloballySharedActiveCurlingMatchData.CurrentMatch.GetPoints(HouseCenter.transform.position, HouseOuterRadius, StoneRadius, secondPlayer);

    BaseGameLogicModeCurling.MatchCurrentResult result = new BaseGameLogicModeCurling.MatchCurrentResult();
    result.PointsFirstPlayer = pointsFirstPlayer;
    result.PointsSecondPlayer = pointsSecondPlayer;
    @continue(result);
  }

  private void OnAllMatchesFinished(System.Action @continue, BaseGameLogicModeCurling.MatchesResult result) {
    StartCoroutine(BreakdownCoroutine(@continue, result));
  }

  /// <summary>
  /// Blocks pausing while the final breakdown is shown, then releases main-player input and ends
  /// the discipline with the breakdown's result.
  /// </summary>
  private IEnumerator BreakdownCoroutine(System.Action @continue, BaseGameLogicModeCurling.MatchesResult result) {
    IsPauseBlocked = true;

    var breakDown = MakeBreakDownDataModelFor(result);
    yield return BreakdownUI.Show(breakDown);

    IsPauseBlocked = false;
    UIInputController.Instance.PopMainPlayer();

    var sortedPlayerList = new List<BaseGameLogicMode.PlayerDescription>();
    for (var i = 0; i < breakDown.PlayerCount; i++) {
      sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
    }

    FinishDiscipline(breakDown.GetResult());
  }

  /// <summary>
  /// Picks the breakdown model by result subtype, duel, ladder or tournament; any other subtype
  /// yields null.
  /// </summary>
  private AnyGameBreakdownDataModel MakeBreakDownDataModelFor(BaseGameLogicModeCurling.MatchesResult result) {
    AnyGameBreakdownDataModel breakDown = null;

    if (result is BaseGameLogicModeCurling.DuelResult) {
      breakDown = new DuelGameBreakdownDataModel(CurlingLogic, result as BaseGameLogicModeCurling.DuelResult);
    } else if (result is BaseGameLogicModeCurling.LadderResult) {
      breakDown = new LadderGameBreakdownDataModel(CurlingLogic, result as BaseGameLogicModeCurling.LadderResult);
    } else if (result is BaseGameLogicModeCurling.TournamentResult) {
      breakDown = new TournamentGameBreakdownDataModel(CurlingLogic, result as BaseGameLogicModeCurling.TournamentResult);
    }

    return breakDown;
  }

  private void OnBeginMatch(System.Action @continue,
      BaseGameLogicModeCurling.MatchType typeOfMatch,
      int playerIndex1, int playerIndex2) {
    StartCoroutine(BeginMatch(@continue, typeOfMatch, playerIndex1, playerIndex2));
  }

  /// <summary>
  /// Stores both players, shows only their UI panels and refreshes totals. It creates fresh shared
  /// match data before the intro so every later handler in this match reads it.
  /// </summary>
  private IEnumerator BeginMatch(System.Action @continue,
      BaseGameLogicModeCurling.MatchType typeOfMatch,
      int playerIndex1, int playerIndex2) {
    firstPlayerState = CurlingLogic.PlayerStates[playerIndex1];
    secondPlayerState = CurlingLogic.PlayerStates[playerIndex2];

    GeneralUI.DisableAllPlayers();
    GeneralUI.EnablePlayer(firstPlayerState.Index);
    GeneralUI.EnablePlayer(secondPlayerState.Index);

    UpdatePlayerTotalScoresInUI();

    GloballySharedActiveCurlingMatchData.CurrentMatch = new GloballySharedActiveCurlingMatchData();

    yield return StartInformationUI.ShowMatchIntroduction(typeOfMatch,
        firstPlayerState.Description,
        secondPlayerState.Description);

    @continue();
  }

  private void OnBeginPreStartForPlayer(System.Action @continue, int playerIndex) {
    StartCoroutine(BeginPreStartForPlayerCoroutine(@continue, playerIndex));
  }

  /// <summary>
  /// Prepares one player's turn behind a fade-out and creates an AI or human controller. A human
  /// also gets the Rewired player and exclusive UI input pushed.
  /// </summary>
  private IEnumerator BeginPreStartForPlayerCoroutine(System.Action @continue, int playerIndex) {

    yield return ScreenFader.WaitForFadeOut("Fade");

    BaseGameLogicModeCurling.CurlingPlayerState curlingPlayerState = CurlingLogic.PlayerStates[playerIndex] as BaseGameLogicModeCurling.CurlingPlayerState;

    if (curlingPlayerState.Description.IsComputer) {
      currentPlayer = gameObject.AddComponent<CurlingAIPlayer>();
    } else {
      currentPlayer = gameObject.AddComponent<CurlingHumanPlayer>();
      activePlayer = ReInput.players.GetPlayer(CurlingLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
      (currentPlayer as CurlingHumanPlayer). RewiredPlayer = activePlayer;
      UIInputController.Instance.PushSinglePlayer(activePlayer.id);
    }

    Athletes[playerIndex].Root.SetActive(true);
    // Reset happens while the screen is black, before phase data is seeded.
    GloballySharedActiveCurlingMatchData.CurrentMatch.Reset();

    yield return new WaitForSeconds(1f);

    // Phase None with ChangedPhase set makes the throw loop start from its first state and run its
    // one-time setups.
    GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentPhase = GloballySharedActiveCurlingMatchData.Phases.None;
    GloballySharedActiveCurlingMatchData.CurrentMatch.ChangedPhase = true;

    yield return ScreenFader.WaitForFadeIn("Fade");

    // After fading in, only this player's athletes are visible, placed on the four spawn points.
    for (var i = 0; i < Athletes.Length; i++) {
      Athletes[i].Root.SetActive(false);
    }
    Athletes[playerIndex].Root.SetActive(true);

    Athletes[playerIndex].Athletes[0].transform.position = SpawnPointThrower.position;
    Athletes[playerIndex].Athletes[0].transform.rotation = SpawnPointThrower.rotation;

    Athletes[playerIndex].Athletes[1].transform.position = SpawnPointSweeper1.position;
    Athletes[playerIndex].Athletes[1].transform.rotation = SpawnPointSweeper1.rotation;

    Athletes[playerIndex].Athletes[2].transform.position = SpawnPointSweeper2.position;
    Athletes[playerIndex].Athletes[2].transform.rotation = SpawnPointSweeper2.rotation;

    Athletes[playerIndex].Athletes[3].transform.position = SpawnPointAimer.position;
    Athletes[playerIndex].Athletes[3].transform.rotation = SpawnPointAimer.rotation;

    currentPlayer.PlayerTweaks = PlayerTweaks;

    var matStone = CurlingStoneMaterial[CurlingLogic.PlayerStates[playerIndex].Description.Flag];

    // The stone camera is bound after Init and reads the match's CurrentStone at that point.
    currentPlayer.Init(this, curlingPlayerState, Athletes[playerIndex], matStone);

    StoneFollowCam.Follow = GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentStone.transform;
    StoneFollowCam.LookAt = GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentStone.transform;

    ThrowerFollowCam.Follow = Athletes[playerIndex].Athletes[0].transform;
    ThrowerFollowCam.LookAt = Athletes[playerIndex].Athletes[0].transform;

    yield return StartInformationUI.ShowBeginOfEndIntroduction(
        curlingPlayerState.EndIndex,
        CurlingLogic.NumberOfEnds,
        1, 1,
        curlingPlayerState.Description);

    yield return null;

    @continue();
  }

  private void ChangePhase(GloballySharedActiveCurlingMatchData.Phases phase) {
    GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentPhase = phase;
  }

  private void OnBeginThrowForPlayer(System.Action @continue, int playerIndex) {
    StartCoroutine(ThrowForPlayerCoroutine(@continue, playerIndex));
  }

  /// <summary>
  /// Per-frame phase loop for one throw. The loop itself only steps None to Start to Aiming, one
  /// frame each; later phases up to Finish are set outside this method. ChangedPhase gates the
  /// one-time setup of each phase, and each setup clears it.
  /// </summary>
  private IEnumerator ThrowForPlayerCoroutine(System.Action @continue, int playerIndex) {
    var currentMatch = GloballySharedActiveCurlingMatchData.CurrentMatch;
    var curlingPlayerState = CurlingLogic.PlayerStates[playerIndex] as BaseGameLogicModeCurling.CurlingPlayerState;

    currentMatch.Finished = false;
    currentMatch.CurrentPhase = GloballySharedActiveCurlingMatchData.Phases.None;

    currentPlayer.Run();

    // Entering the throw trigger forces the throw; the listener is removed after the loop so
    // listeners do not pile up across throws.
    UnityAction throwTriggerEntered = () => {
      currentPlayer.ForceThrow();
    };
    var throwingAthlete = Athletes[playerIndex].Athletes[0].GetComponent<CurlingAthlete>();
    throwingAthlete.OnThrowTriggerEntered.AddListener(throwTriggerEntered);
    bool stoneCrossedFreeGuardLine = false;

    while (currentMatch.CurrentPhase != GloballySharedActiveCurlingMatchData.Phases.Finish) {
      switch (currentMatch.CurrentPhase) {
      case GloballySharedActiveCurlingMatchData.Phases.None:
        ChangePhase(GloballySharedActiveCurlingMatchData.Phases.Start);
        break;
      case GloballySharedActiveCurlingMatchData.Phases.Start:
        ChangePhase(GloballySharedActiveCurlingMatchData.Phases.Aiming);
        break;
      case GloballySharedActiveCurlingMatchData.Phases.Aiming:
        if (currentMatch.ChangedPhase) {
          CourseOverviewCam.gameObject.SetActive(false);
          ThrowerFollowCam.gameObject.SetActive(true);
          CurlingIndicator.CurrentMatch = currentMatch;

          GeneralUI.UpdateFixedData(curlingPlayerState.EndIndex,
              curlingPlayerState.StoneIndex,
              curlingLogic.NumberOfEnds,
              CurlingLogic.NumberOfStones);
          GeneralUI.ActivateGeneralUI(true);
          GeneralUI.ActivatePanelSets(true);
          GeneralUI.ActivateScore(true);
          GeneralUI.ActivateDirectionMeter(currentPlayer is CurlingHumanPlayer);
          GeneralUI.UpdateStrength(0f);
          currentMatch.PushStrength = 0f;

          currentMatch.ChangedPhase = false;
        }

        CurlingIndicator.UpdateDisplay(currentMatch.CurrentDirection, currentMatch.CurrentRotation);
        // Turns the thrower about world up by CurrentDirection degrees every aiming frame.
        Athletes[playerIndex].Athletes[0].transform.rotation =
            Quaternion.AngleAxis(currentMatch.CurrentDirection, Vector3.up);
        break;

      case GloballySharedActiveCurlingMatchData.Phases.StrengthSelection:
        if (currentMatch.ChangedPhase) {
          GeneralUI.ActivateDirectionMeter(false);
          GeneralUI.ActivateStrengthMeter(currentPlayer is CurlingHumanPlayer);
          currentMatch.ChangedPhase = false;
        }

        // The bar grows linearly with no clamp here, for example a fill speed of 0.5 per second
        // gives 0.6 after 1.2 seconds.
        currentMatch.PushStrength += CurlingDifficultyConfiguration.ActiveConfiguration.StrengthBarFillSpeed * Time.deltaTime;
        GeneralUI.UpdateStrength(currentMatch.PushStrength);

        break;

      case GloballySharedActiveCurlingMatchData.Phases.Inrun:
        if (currentMatch.ChangedPhase) {
          currentMatch.ChangedPhase = false;
        }
        break;

      case GloballySharedActiveCurlingMatchData.Phases.Sweeping:
        if (currentMatch.ChangedPhase) {
          ThrowerFollowCam.gameObject.SetActive(false);
          StoneFollowCam.gameObject.SetActive(true);
          GeneralUI.ActivateStrengthMeter(false);
          GeneralUI.ActivateControls(currentPlayer is CurlingHumanPlayer);
          currentMatch.ChangedPhase = false;
        }

        // One-shot switch to the top-down house camera once the current stone's z passes the free
        // guard line; the same flag decides success or failure after the loop.
        if (!stoneCrossedFreeGuardLine) {
          if (GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentStone.transform.position.z > FreeGuardLine.transform.position.z) {
            StoneFollowCam.gameObject.SetActive(false);
            HouseTopDownCam.gameObject.SetActive(true);
            stoneCrossedFreeGuardLine = true;
          }
        }

        foreach (var curlingStoneBehaviour in GloballySharedActiveCurlingMatchData.CurrentMatch.ActiveStones) {
          if (curlingStoneBehaviour.OutOfGame) {
            continue;
          }

          float stoneZ = curlingStoneBehaviour.transform.position.z;
          // A stone is out only when it lies fully beyond the back line, for example back line z
          // 40 and radius 0.15 removes stones past z 40.15.
          float outOfPlayZ = BackLine.transform.position.z + StoneRadius;

          if (stoneZ > outOfPlayZ) {
            PutStoneOnGarbagePile(curlingStoneBehaviour);
          }
        }

        break;

      case GloballySharedActiveCurlingMatchData.Phases.TopView:
        // Controls are hidden on every TopView frame, not only on the phase change.
        GeneralUI.ActivateControls(false);
        if (currentMatch.ChangedPhase) {
          currentMatch.ChangedPhase = false;
        }

        break;
      }

      yield return null;
    }

    // A stone that never crossed the free guard line is put on the garbage pile and failed;
    // otherwise it is marked successful.
    if (!stoneCrossedFreeGuardLine) {
      PutStoneOnGarbagePile(GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentStone);
    } else {
      GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentStone.FinishSucces();
    }

    throwingAthlete.OnThrowTriggerEntered.RemoveListener(throwTriggerEntered);

    // Marks the throw finished, then holds the view for two seconds before handing control back.
    currentMatch.Finished = true;
    currentMatch.ChangedPhase = false;

    yield return new WaitForSeconds(2f);

    yield return null;
    @continue();
  }

  private void OnAfterSetsForAllPlayers(System.Action callback) {
    StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
  }

  /// <summary>
  /// After every player's set, all stones are destroyed and the total scores refreshed; the
  /// callback runs before the coroutine's single yield.
  /// </summary>
  private IEnumerator OnAfterAttemptForAllPlayersCoroutine(System.Action callback) {
    IsPauseBlocked = true;
    IsPauseBlocked = false;

    GloballySharedActiveCurlingMatchData.CurrentMatch.DestroyAllStones();
    UpdatePlayerTotalScoresInUI();

    callback();
    yield return null;
  }

  private void OnMatchFinished(System.Action callback, BaseGameLogicModeCurling.MatchResult matchResult,
      BaseGameLogicModeCurling.MatchesResult competitionResult) {
    StartCoroutine(OnMatchFinishedCoroutine(callback, matchResult, competitionResult));
  }

  /// <summary>
  /// Equal results show a draw; otherwise the player with the higher result is announced. Ladder
  /// competitions also show the standings after each match.
  /// </summary>
  private IEnumerator OnMatchFinishedCoroutine(System.Action callback, BaseGameLogicModeCurling.MatchResult matchResult,
      BaseGameLogicModeCurling.MatchesResult competitionResult) {
    UpdatePlayerTotalScoresInUI();
    IsPauseBlocked = true;

    if (matchResult.Player1Result == matchResult.Player2Result) {
      yield return StartInformationUI.ShowMatchResult(CurlingStartInformationUIController.MatchResult.Draw, null);
    } else {
      var winDescription = curlingLogic.PlayerStates[matchResult.Player1Result > matchResult.Player2Result ? matchResult.Player1Index : matchResult.Player2Index].Description;

      yield return StartInformationUI.ShowMatchResult(CurlingStartInformationUIController.MatchResult.Win, winDescription);
    }

    if (competitionResult is BaseGameLogicModeCurling.LadderResult) {
      var breakDown = MakeBreakDownDataModelFor(competitionResult);
      yield return BreakdownUI.Show(breakDown);
    }

    IsPauseBlocked = false;
    callback();
  }

  private void OnEndFinished(System.Action callback, BaseGameLogicModeCurling.MatchResult currentMatchResult,
      BaseGameLogicModeCurling.MatchesResult competitionResult) {
    StartCoroutine(OnEndFinishedCoroutine(callback, currentMatchResult, competitionResult));
  }

  /// <summary>
  /// Shows intermediate results after each end. In a tournament, a tie once EndIndex has reached
  /// NumberOfEnds shows the extra-end notice, for example ends 8 of 8 tied 3 to 3.
  /// </summary>
  private IEnumerator OnEndFinishedCoroutine(System.Action callback, BaseGameLogicModeCurling.MatchResult currentMatchResult,
      BaseGameLogicModeCurling.MatchesResult competitionResult) {

    UpdatePlayerTotalScoresInUI();
    IsPauseBlocked = true;

    var breakDown = new MatchIntermediateResultsBreakdown(curlingLogic, currentMatchResult);
    yield return BreakdownUI.Show(breakDown);

    // extra end warning for tournament
    if (competitionResult is BaseGameLogicModeCurling.TournamentResult) {
      if (currentMatchResult.Player1Result == currentMatchResult.Player2Result) {
        var playerState = curlingLogic.PlayerStates[currentMatchResult.Player1Index] as BaseGameLogicModeCurling.CurlingPlayerState;
        if (playerState.EndIndex >= curlingLogic.NumberOfEnds) {
          yield return StartInformationUI.ShowMatchResult(CurlingStartInformationUIController.MatchResult.DrawWithExtraEnd, null);
        }
      }
    }

    IsPauseBlocked = false;
    callback();

  }

  private void UpdatePlayerTotalScoresInUI() {
    // Pushes every player's points across all ends, not only the two in the current match.
    foreach (BaseGameLogicModeCurling.CurlingPlayerState playerState in curlingLogic.PlayerStates) {
      GeneralUI.UpdateTotalPoints(playerState.Index,
          playerState.PointsAcrossAllEnds);
    }
  }

  private void OnAfterThrowsForOnePlayer(System.Action callback, int playerIndex) {
    StartCoroutine(OnAfterAttemptForOnePlayerCoroutine(callback, playerIndex));
  }

  /// <summary>
  /// Behind a fade, waits one frame, removes the player component, restores the overview camera,
  /// hides this player's athletes, then fades back in.
  /// </summary>
  private IEnumerator OnAfterAttemptForOnePlayerCoroutine(System.Action callback, int playerIndex) {
    yield return ScreenFader.WaitForFadeOut("Fade");

    var curlingPlayerState = CurlingLogic.PlayerStates[playerIndex] as BaseGameLogicModeCurling.CurlingPlayerState;
    yield return null;
    if (currentPlayer != null) {
      Destroy(currentPlayer);
    }

    HouseTopDownCam.gameObject.SetActive(false);
    CourseOverviewCam.gameObject.SetActive(true);
    Athletes[playerIndex].Root.SetActive(false);

    yield return ScreenFader.WaitForFadeIn("Fade");

    callback();
  }

  private void OnDrawGizmos() {
    // Editor-only outline of the scoring house radius.
    if (HouseCenter != null) {
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(HouseCenter.position, HouseOuterRadius);
    }
  }

  /// <summary>
  /// Every inactive pooled effect is moved to the crash position and switched on, each with its own
  /// two-second timer.
  /// </summary>
  public void OnStoneCrashed(Vector3 position) {
    foreach (var go in CollisionObjects) {
      if (!go.activeSelf) {
        go.transform.position = position;
        go.SetActive(true);
        StartCoroutine(DeactivateGameObject(go));
      }
    }
  }

  private IEnumerator DeactivateGameObject(GameObject go) {
    yield return new WaitForSeconds(2);
    go.SetActive(false);
  }

  /// <summary>
  /// Root is the per-player anchor, and Athletes holds the four instances in spawn order.
  /// </summary>
  public class PlayerAthletes {
    public GameObject Root;
    public GameObject[] Athletes;
  }
}

}
