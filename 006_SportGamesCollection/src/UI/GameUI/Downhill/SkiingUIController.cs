/*
 * Drives the skiing UI from the game logic's phase events. Start checks that the active game logic
 * is a skiing mode, subscribes one handler per phase event and starts the introduction. Each
 * handler starts a coroutine that shows the matching panels and then calls the continuation the
 * logic passed in, so the logic waits until the UI has finished that phase. InitPlayer spawns one
 * hidden athlete per player and hands the array back to the logic. While a panel waits for input,
 * IsPauseBlocked is set so pausing is held off until the panel closes.
 */
using System;
using System.Collections;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Skiing;
using UnityEngine;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.Downhill {
    
public class SkiingUIController : Skiing.SkiingBaseUIController
{
	/// <summary>
	/// Set in Start from BaseGameLogicMode.Instance; every handler reads player states and the mode
	/// type from it.
	/// </summary>
	public BaseGameLogicModeSkiing SkiingLogic;

	public Skiing.SkiingStartInformationUIController StartInformationUI;
	public Skiing.SkiingCountdownUIController CountdownUI;
	public Skiing.SkiingBreakdownUIController BreakdownUI;
	public Skiing.SkiingIntermediateResultUIController IntermediateUI;
	public Skiing.SkiingGeneralUIController GeneralUI;
	public Skiing.SkiingFinishedUIController FinishedUI;

	public GameObject AthleteAnchor;
	/// <summary>
	/// One spawned athlete per player state, in the same order as SkiingLogic.PlayerStates, so
	/// index i belongs to player i.
	/// </summary>
	public GameObject[] Athletes;

    /// <summary>
    /// Rebuilt in RaceForPlayerCoroutine from the player state whose Index matches the active
    /// Rewired player id.
    /// </summary>
    public SkiingCharReset.Skier Skier = null;

    /// <summary>
    /// Chooses which discipline athlete InitPlayer spawns: slalom when true, downhill otherwise.
    /// </summary>
    public bool IsInSlalom;

    /// <summary>
    /// Last total returned by the race timer, turned into hundredths for the race result.
    /// </summary>
    float raceTime;
    protected override void Start()
	{
		base.Start();
		// Throws before any listener is added, so a non-skiing mode fails at startup instead of at
		// the first event.
		if(!(BaseGameLogicMode.Instance is BaseGameLogicModeSkiing))
		{
			throw new Exception(string.Format("SkiingUIController can not be responsible for a non-skiing game logic {0}!", BaseGameLogicMode.Instance.GetType()));
		}
		SkiingLogic = BaseGameLogicMode.Instance as BaseGameLogicModeSkiing;

		// Each listener receives a continuation from the logic, and each handler calls it at the
		// end of its coroutine; until then the logic stays in that phase.
		SkiingLogic.ExecutePreStartPhaseForPlayer.AddListener(OnBeginAttemptForPlayer);
		SkiingLogic.ExecuteRaceForPlayer.AddListener(OnBeginRaceForPlayer);
		SkiingLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
		SkiingLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);
		SkiingLogic.AfterAttemptForOnePlayer.AddListener(OnAfterAttemptForOnePlayer);

		StartCoroutine(Introduction());
	}

	protected override void InitPlayer()
	{
		Athletes = new GameObject[SkiingLogic.PlayerStates.Length];
		for(int i = 0; i < SkiingLogic.PlayerStates.Length; i++)
		{
			CharacterTypeB.DisciplineAthletes discipline = new CharacterTypeB.DisciplineAthletes();
			// Scans every discipline athlete of the character; if several match, the last one
			// wins, and if none match, the default-constructed entry is used.
			for (int k = 0; k < SkiingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; k++)
			{
				if (IsInSlalom)
				{
					if (SkiingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[k].Discipline is Discipline.SlalomDescription)
					{
						discipline = SkiingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[k];
					}
				}
				else if (SkiingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[k].Discipline is Discipline.DownhillSkiingDescription)
				{
					discipline = SkiingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[k];
				}
			}
			GameObject athlete = UnityEngine.Object.Instantiate(discipline.AthletePrefab, AthleteAnchor.transform);
			// A zero local position places every athlete exactly on the anchor.
			athlete.transform.localPosition = new Vector3(0, 0, 0);
			Athletes[i] = athlete;

			Material teamMaterial;
			// Any flag other than Team1 to Team3 falls back to Team4.
			switch (SkiingLogic.PlayerStates[i].Description.Flag)
			{
				case TeamFlag.Team1:
					teamMaterial = Team1;
					break;
				case TeamFlag.Team2:
					teamMaterial = Team2;
					break;
				case TeamFlag.Team3:
					teamMaterial = Team3;
					break;
				default:
					teamMaterial = Team4;
					break;
			}
			SkinnedMeshRenderer athleteRenderer = athlete.GetComponentInChildren<SkinnedMeshRenderer>();
			if (athleteRenderer != null)
			{
				// Unity's materials getter returns a copy, so the edited array has to be assigned
				// back for the first slot to change.
				Material[] mats = athleteRenderer.materials;
				mats[0] = teamMaterial;
				athleteRenderer.materials = mats;
			}
		}
		// Athletes start hidden; the logic, which receives the array next, decides when to show
		// each one.
		for (int i = 0; i < Athletes.Length; i++)
		{
			Athletes[i].SetActive(false);
		}
		SkiingLogic.Athletes = Athletes;
	}

	void OnAllAttemptsFinished(Action @continue){

		StartCoroutine(BreakdownCoroutine(@continue));
	}

	IEnumerator BreakdownCoroutine(Action @continue){
		// Pause stays blocked while the breakdown waits, and is released before the discipline
		// finishes.
		IsPauseBlocked = true;
		Skiing.SkiingBaseUIController.BreakdownDataModel breakDown = new Skiing.SkiingBaseUIController.BreakdownDataModel(SkiingLogic);

		System.Collections.Generic.List < BaseGameLogicMode.PlayerDescription > sortedPlayerList = new System.Collections.Generic.List<BaseGameLogicMode.PlayerDescription>();

		for (int i=0; i<breakDown.PlayerCount; i++){
			sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
		}

		DisciplineResult disciplineResult = breakDown.GetResult();

		WGAchievementUnlocker wgAchievementUnlocker = CommonAchievementUnlocker.Instance as WGAchievementUnlocker;

		// Picks the master achievement by concrete mode type; any other skiing mode unlocks none
		// here.
		if (SkiingLogic is GameLogicModeDownhillSkiing){
			PersistentApplicationManager.CheckMasterAchievementUnlock(disciplineResult, wgAchievementUnlocker.WG_DownhillMaster, skiingLogic);
		} else if (SkiingLogic is GameLogicModeSlalomSkiing){
			PersistentApplicationManager.CheckMasterAchievementUnlock(disciplineResult, wgAchievementUnlocker.WG_GiantSlalomMaster, skiingLogic);
		}
		yield return BreakdownUI.Show(breakDown);
		IsPauseBlocked = false;
		// Pops the input that the attempt handlers pushed, then FinishDiscipline ends the
		// discipline with the computed result.
		UIInputController.Instance.PopMainPlayer();
		FinishDiscipline(disciplineResult);
		yield break;
	}

	void OnBeginAttemptForPlayer(Action<BaseGameLogicModeSkiing.RaceResult> @continue, int playerIndex){
		StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
	}

	IEnumerator AttemptForPlayerCoroutine(Action<BaseGameLogicModeSkiing.RaceResult> @continue, int playerIndex){

		// Routes input to the controller of this player for the attempt.
		activePlayer = Rewired.ReInput.players.GetPlayer(SkiingLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
		UIInputController.Instance.PushSinglePlayer(activePlayer.id);

		BaseGameLogicModeSkiing.SkiingPlayerState skiingPlayerState = SkiingLogic.PlayerStates[playerIndex] as BaseGameLogicModeSkiing.SkiingPlayerState;

		// The start information and the countdown run as separate coroutines, so this one does not
		// wait for either before continuing.
		StartCoroutine(StartInformationUI.Show(skiingPlayerState.AttemptIndex, SkiingLogic.NumberOfAttempts, skiingPlayerState.Description));
		StartCoroutine(CountdownUI.Show());
		GeneralUI.UpdateData(skiingPlayerState.AttemptIndex, SkiingLogic.NumberOfAttempts, skiingPlayerState.TimePerAttempt);

		// The pre-start phase reports a zero time; the real time comes from the race handler.
		BaseGameLogicModeSkiing.RaceResult result = new BaseGameLogicModeSkiing.RaceResult()
		{
			TimeInHundredthSeconds = 0,
		};

		// Waiting one frame lets the started coroutines begin before the logic moves on.
		yield return null;
		@continue(result);
	}

	void OnBeginRaceForPlayer(Action<BaseGameLogicModeSkiing.RaceResult> @continue, int playerIndex){
		StartCoroutine(RaceForPlayerCoroutine(@continue, playerIndex));
	}

	IEnumerator RaceForPlayerCoroutine(Action<BaseGameLogicModeSkiing.RaceResult> @continue, int playerIndex){
		
		activePlayer =  Rewired.ReInput.players.GetPlayer(SkiingLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
        // Checks every player state, so if several have an Index equal to the active id, the last
        // one becomes Skier.
        for (int i = 0; i < SkiingLogic.PlayerStates.Length; i++)
        {
            if (activePlayer.id == SkiingLogic.PlayerStates[i].Index)
            {
                Skier = new SkiingCharReset.Skier(SkiingLogic.PlayerStates[i] as BaseGameLogicModeSkiing.SkiingPlayerState);
            }
        }

        UIInputController.Instance.PushSinglePlayer(activePlayer.id);
        // Each call advances the shown timer by one frame's Time.deltaTime and keeps the running
        // total in raceTime.
        GetComponent<SkiingRaceUIController>().UpdateSpeed(SkiingCharReset.Skier.CurrentSkier.CurrentSpeed);
        raceTime = GetComponent<SkiingRaceUIController>().UpdateTimer(Time.deltaTime);


        // A pending start comment is shown once, because StartComment resets it to None.
        if (SkiingCharReset.Skier.CurrentSkier.CurrentStartComment != SkiingCharReset.Skier.StartComment.None)
        {
            GetComponent<SkiingRaceUIController>().StartComment();
        }

        if (SkiingLogic is GameLogicModeSlalomSkiing)
        {
            GetComponent<Skiing.SkiingGeneralUIController>().ShowHideSlalomAccControls(SkiingCharReset.Skier.CurrentSkier.ShowAccButton);
        }
        // A missed gate plays the penalty animation, waits one real-time second, then adds the
        // penalty to the timer; UpdateGates clears the gate flags in both branches.
        if (SkiingCharReset.Skier.CurrentSkier.GateMissed)
        {
            GetComponent<SkiingRaceUIController>().GateMissed();
            GetComponent<SkiingRaceUIController>().UpdateGates();

            yield return new WaitForSecondsRealtime(1.0f);
            GetComponent<SkiingRaceUIController>().AddTwoSeconds();
        }
        else
        {
            GetComponent<SkiingRaceUIController>().UpdateGates();
        }
        if (SkiingCharReset.Skier.CurrentSkier.Foul)
        {
            GetComponent<SkiingRaceUIController>().GotFoul();
            // After a foul the fail panel shows and StopTimer is set on the skier.
            SkiingCharReset.Skier.CurrentSkier.StopTimer = true;
        }

        // Truncates to hundredths: a raceTime of 42.378 gives 4237.
        BaseGameLogicModeSkiing.RaceResult result = new BaseGameLogicModeSkiing.RaceResult()
		{
			TimeInHundredthSeconds = (int) (raceTime * 100),
		};

		yield return null;
		@continue(result);
	}

	void OnAfterAttemptForAllPlayers(Action callback){
		StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
	}

	/// <summary>
	/// Blocks pause until the intermediate results are dismissed, then hands control back.
	/// </summary>
	IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback){
		IsPauseBlocked = true;
		yield return IntermediateUI.Show(skiingLogic);
		IsPauseBlocked = false;
		callback();
	}

	void OnAfterAttemptForOnePlayer(Action callback){
		StartCoroutine(OnAfterAttemptForOnePlayerCoroutine(callback));
	}

	IEnumerator OnAfterAttemptForOnePlayerCoroutine(Action callback){
		IsPauseBlocked = true;
		CountdownUI.Hide();

        // The finished panel is skipped after a foul, so the fail panel stays the only result
        // shown.
        if (!SkiingCharReset.Skier.CurrentSkier.Foul)
            StartCoroutine(FinishedUI.Show());

        // A real-time wait, so it is not affected by changes to timeScale.
        yield return new WaitForSecondsRealtime(2.0f);

        StartCoroutine(GeneralUI.Hide());
        if (SkiingLogic is GameLogicModeSlalomSkiing)
            GeneralUI.HideSlalomControls();

        IsPauseBlocked = false;
		callback();
	}

}
}
