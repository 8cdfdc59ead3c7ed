/*
 * Drives the on-screen side of a ski jump discipline by reacting to events raised by the ski jump
 * game logic rather than polling it. Start checks that the active game logic is the ski jump kind,
 * subscribes handlers to its phase events and runs the introduction. Each handler starts a
 * coroutine that updates panels, waits at least one frame or until a UI finishes, then hands
 * control back through the callback the logic supplied. InitPlayer builds one hidden athlete per
 * player state and shares that array with the logic. Per-jump UI is driven from the static current
 * skier's phase and its ChangedPhase flag.
 */
using System;
using System.Collections.Generic;
using static SportGamesCollection.Character.CharacterTypeB;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Achievements;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpUIController : SkiJumpBaseUIController
    {
        /// <summary>
        /// Assigned in Start from the global game logic instance; every handler below reads player
        /// states and attempt counts through it.
        /// </summary>
        public BaseGameLogicModeSkiJump SkiJumpLogic;

        // Branches
        public SkiJumpStartInformationUIController StartInformationUI;
        public SkiJumpBreakdownUIController BreakdownUI;
        public SkiJumpIntermediateResultUIController IntermediateUI;
        public SkiJumpGeneralUIController GeneralUI;

        // Athlete
        public GameObject AthleteAnchor;
        /// <summary>
        /// Rebuilt by InitPlayer with one entry per player state, in the same order, so an index
        /// here matches an index into PlayerStates.
        /// </summary>
        public GameObject[] Athletes;

        /// <summary>
        /// Replaced in RaceForPlayerCoroutine with a skier built from the active player's state; it
        /// is not serialized.
        /// </summary>
        [HideInInspector]
        public SkiJumpCharReset.Skier Skier;


        protected override void Start()
        {
            base.Start();

            // The check runs before the cast so the cast below cannot yield null and the
            // AddListener calls cannot fail on a missing logic.
            if (!(BaseGameLogicMode.Instance is BaseGameLogicModeSkiJump))
            {
                throw new Exception(string.Format("SkiJumpUIController can not be responsible for a non-skijump game logic {0}!", BaseGameLogicMode.Instance.GetType()));
            }

            this.SkiJumpLogic = BaseGameLogicMode.Instance as BaseGameLogicModeSkiJump;

            // Handlers are registered before the introduction starts, so no event the logic raises
            // after the introduction is missed.
            this.SkiJumpLogic.ExecutePreStartPhaseForPlayer.AddListener(OnBeginAttemptForPlayer);
            this.SkiJumpLogic.ExecuteRaceForPlayer.AddListener(OnBeginRaceForPlayer);

            this.SkiJumpLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            this.SkiJumpLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);
            this.SkiJumpLogic.AfterAttemptForOnePlayer.AddListener(OnAfterAttemptForOnePlayer);

            StartCoroutine(this.Introduction());
        }

        /// <summary>
        /// Creates athletes from the first ski jump discipline entry found in each character,
        /// positions them at the current skier's start and tints them by team.
        /// </summary>
        protected override void InitPlayer()
        {
            this.Athletes = new GameObject[this.SkiJumpLogic.PlayerStates.Length];

            for (int i = 0; i < this.SkiJumpLogic.PlayerStates.Length; i++)
            {
                DisciplineAthletes raceSuit = new DisciplineAthletes();

                // The loop does not break, so when several entries have a SkiJumpDescription
                // discipline the last one wins; with none, raceSuit stays the default-constructed
                // instance.
                for (int s = 0; s < this.SkiJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; s++)
                {
                    if (this.SkiJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[s].Discipline is SkiJumpDescription)
                    {
                        raceSuit = this.SkiJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[s];
                    }
                }

                // The anchor is moved for every player and each athlete is parented to it at local
                // zero, so all athletes share the current skier's start pose.
                this.AthleteAnchor.transform.position = SkiJumpCharReset.Skier.CurrentSkier.PlayerStartPos;
                this.AthleteAnchor.transform.eulerAngles = SkiJumpCharReset.Skier.CurrentSkier.PlayerRotation;
                GameObject athlete = Instantiate(raceSuit.AthletePrefab, AthleteAnchor.transform);
                athlete.transform.localPosition = new Vector3(0, 0, 0);

                this.Athletes[i] = athlete;

                Material mat;
                // Team1 to Team3 map to their own materials; any other flag, including values not
                // listed, falls back to Team4.
                switch (this.SkiJumpLogic.PlayerStates[i].Description.Flag) {
                    case TeamFlag.Team1:
                        mat = this.Team1;
                        break;
                    case TeamFlag.Team2:
                        mat = this.Team2;
                        break;
                    case TeamFlag.Team3:
                        mat = this.Team3;
                        break;
                    default:
                        mat = this.Team4;
                        break;
                }

                SkinnedMeshRenderer render = athlete.GetComponentInChildren<SkinnedMeshRenderer>();

                if (render != null)
                {
                    // Renderer.materials hands back a copy, so the changed array must be assigned
                    // back for the new first-slot material to show; other slots keep their
                    // materials.
                    Material[] mats = render.materials;
                    mats[0] = mat;
                    render.materials = mats;
                }
            }

            // All athletes start hidden, leaving it to the logic, which receives the array below,
            // to show the one that jumps.
            for (int i = 0; i < this.Athletes.Length; i++)
            {
                this.Athletes[i].SetActive(false);
            }

            this.SkiJumpLogic.Athletes = this.Athletes;
        }

        private void OnAllAttemptsFinished(Action @continue)
        {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        /// <summary>
        /// Pause stays blocked while the breakdown screen is up, so the game cannot be paused
        /// mid-summary.
        /// </summary>
        private System.Collections.IEnumerator BreakdownCoroutine(Action @continue)
        {
            IsPauseBlocked = true;

            BreakdownDataModel breakDown = new BreakdownDataModel(this.SkiJumpLogic);
            yield return this.BreakdownUI.Show(breakDown);

            IsPauseBlocked = false;
            // The main player's input entry is popped once the breakdown closes, before the
            // discipline is finished with the breakdown's result.
            UIInputController.Instance.PopMainPlayer();

            var sortedPlayerList = new List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; i++)
            {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }

            this.FinishDiscipline(breakDown.GetResult());
        }

        private void OnBeginAttemptForPlayer(Action<BaseGameLogicModeSkiJump.RaceResult> @continue, int playerIndex)
        {
            StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
        }

        /// <summary>
        /// Runs at the pre-start phase: binds input to the player whose turn it is and fills in the
        /// start information and fixed attempt data.
        /// </summary>
        private System.Collections.IEnumerator AttemptForPlayerCoroutine(Action<BaseGameLogicModeSkiJump.RaceResult> @continue, int playerIndex)
        {
            // The Rewired player comes from the state's controlling id, and PushSinglePlayer
            // limits UI input to that player for the attempt.
            this.activePlayer = Rewired.ReInput.players.GetPlayer(this.SkiJumpLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
            UIInputController.Instance.PushSinglePlayer(this.activePlayer.id);

            BaseGameLogicModeSkiJump.SkiJumpPlayerState jtps = this.SkiJumpLogic.PlayerStates[playerIndex] as BaseGameLogicModeSkiJump.SkiJumpPlayerState;

            // The start information panel runs as its own coroutine and is not awaited, so the
            // callback below fires while it may still be showing.
            StartCoroutine(this.StartInformationUI.Show(jtps.AttemptIndex, this.SkiJumpLogic.NumberOfAttempts, jtps.Description));
            this.GeneralUI.UpdateFixedData(jtps.AttemptIndex, this.SkiJumpLogic.NumberOfAttempts, jtps.PointsPerAttempt);

            BaseGameLogicModeSkiJump.RaceResult result = new BaseGameLogicModeSkiJump.RaceResult();

            // The result handed back at this phase always carries zero points; after one frame the
            // logic receives it through @continue.
            result.Points = 0f;

            yield return null;

            @continue(result);
        }

        private void OnBeginRaceForPlayer(Action<BaseGameLogicModeSkiJump.RaceResult> @continue, int playerIndex)
        {
            StartCoroutine(RaceForPlayerCoroutine(@continue, playerIndex));
        }

        /// <summary>
        /// Updates the UI for the current phase of the static current skier, then returns that
        /// skier's total points one frame later.
        /// </summary>
        private System.Collections.IEnumerator RaceForPlayerCoroutine(Action<BaseGameLogicModeSkiJump.RaceResult> @continue, int playerIndex)
        {
            this.activePlayer = Rewired.ReInput.players.GetPlayer(this.SkiJumpLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
            for (int i = 0; i < this.SkiJumpLogic.PlayerStates.Length; i++)
            {
                // The state whose Index equals the active Rewired player's id becomes the new
                // Skier; if none matches, Skier keeps its previous value.
                if (this.activePlayer.id == this.SkiJumpLogic.PlayerStates[i].Index)
                {
                    this.Skier = new SkiJumpCharReset.Skier(this.SkiJumpLogic.PlayerStates[i] as BaseGameLogicModeSkiJump.SkiJumpPlayerState);
                }
            }

            UIInputController.Instance.PushSinglePlayer(this.activePlayer.id);

            // Handle phases
            switch (SkiJumpCharReset.Skier.CurrentSkier.CurrentPhase)
            {
                case SkiJumpCharReset.Skier.Phases.PreStart:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHideGeneralUI(true);
                        GeneralUI.ShowHidePanelSets(true);
                        GeneralUI.ShowHideTimer(true);
                        GeneralUI.ShowHideWindIndicator(true);
                        GeneralUI.ShowHideWindIndicatorButton(true);
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    // The countdown and wind readout refresh on every call while the skier waits
                    // to start.
                    GeneralUI.UpdateTimer(SkiJumpCharReset.Skier.CurrentSkier.StartCountdown);
                    GeneralUI.UpdateWind();
                    break;

                case SkiJumpCharReset.Skier.Phases.Start:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHideTimer(false);
                        GeneralUI.ShowHideWindIndicatorButton(false);
                        GeneralUI.ShowHidePushBar(true);
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    // The push strength bar keeps updating for as long as the skier is in the
                    // start phase.
                    GeneralUI.UpdatePushStrenght();
                    break;

                case SkiJumpCharReset.Skier.Phases.InRun:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHideCommentUI(true);
                        GeneralUI.TriggerComment();
                        GeneralUI.ShowHidePushBar(false);
                        GeneralUI.ShowHideControlsUI(true);
                        GeneralUI.ShowHideJump(true);
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    GeneralUI.UpdateJumpButtonPosition();
                    break;

                case SkiJumpCharReset.Skier.Phases.Jump:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHideJump(false);
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    break;

                case SkiJumpCharReset.Skier.Phases.InFlight:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHideGeneralUI(true);
                        GeneralUI.ShowHideHeightBar(true);
                        GeneralUI.ShowHideSteer(true);
                        GeneralUI.TriggerComment();
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    // Both push direction arrows are refreshed each call, the bool flag selecting
                    // the left or the right arrow.
                    GeneralUI.ShowHidePushDirection(SkiJumpCharReset.Skier.CurrentSkier.PushLeftInFlight, true);
                    GeneralUI.ShowHidePushDirection(SkiJumpCharReset.Skier.CurrentSkier.PushRightInFlight, false);
                    GeneralUI.UpdateHeightBar(SkiJumpCharReset.Skier.CurrentSkier.CurrentHeight);
                    GeneralUI.UpdateFailing();
                    // The landing button on the height bar appears only once the skier reports
                    // landing is enabled, and it is shown again on each later call.
                    if (SkiJumpCharReset.Skier.CurrentSkier.EnableLanding) { GeneralUI.ShowHeightBarButton(); }
                    break;

                case SkiJumpCharReset.Skier.Phases.Landing:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        GeneralUI.ShowHidePushDirection(SkiJumpCharReset.Skier.CurrentSkier.PushLeftInFlight, true);
                        GeneralUI.ShowHidePushDirection(SkiJumpCharReset.Skier.CurrentSkier.PushRightInFlight, false);

                        GeneralUI.ShowHidePanelSets(false);
                        GeneralUI.ShowHideWindIndicator(false);
                        GeneralUI.ShowHideHeightBar(false);
                        GeneralUI.ShowHideSteer(false);
                        GeneralUI.ShowHideControlsUI(false);
                        // A foul shows the fail panel only; scoring, the comment and the
                        // achievement check are skipped.
                        if (SkiJumpCharReset.Skier.CurrentSkier.Foul)
                        {
                            GeneralUI.ShowHideFailUI(true);
                        }
                        else
                        {
                            GeneralUI.ShowHideScoringUI();
                            GeneralUI.TriggerComment();
                            WGAchievementUnlocker unlocker = CommonAchievementUnlocker.Instance as WGAchievementUnlocker;
                            // Distance times 100 is compared with a centimetre threshold, so a
                            // Distance of 1.25 yields 125, which must exceed
                            // WG_LongJumpCentimeters; the unlock happens only in single player.
                            if (PersistentApplicationManager.Instance.IsSingleplayer && SkiJumpCharReset.Skier.CurrentSkier.currentResult.Distance * 100f > unlocker.WG_LongJumpCentimeters)
                            {
                                Achievements.Instance.Unlock(unlocker.WG_LongJump);
                            }
                        }
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }
                    break;

                case SkiJumpCharReset.Skier.Phases.Finish:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                        // Finished is set only on the first call in the Finish phase.
                        SkiJumpCharReset.Skier.CurrentSkier.Finished = true;
                    }
                    break;

                case SkiJumpCharReset.Skier.Phases.None:
                    if (SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase)
                    {
                        SkiJumpCharReset.Skier.CurrentSkier.ChangedPhase = false;
                    }

                    break;
            }

            BaseGameLogicModeSkiJump.RaceResult result = new BaseGameLogicModeSkiJump.RaceResult();

            // Points come from the current skier's running result, whatever phase it is in when
            // this call runs.
            result.Points = SkiJumpCharReset.Skier.CurrentSkier.currentResult.TotalPoints;

            yield return null;

            @continue(result);
        }

        private void OnAfterAttemptForAllPlayers(Action callback)
        {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        /// <summary>
        /// Blocks pause while the intermediate results screen is shown, and the callback runs only
        /// after that screen completes.
        /// </summary>
        private System.Collections.IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
        {
            IsPauseBlocked = true;

            yield return IntermediateUI.Show(this.skiJumpLogic);
            
            IsPauseBlocked = false;

            callback();

            yield return null;
        }

        private void OnAfterAttemptForOnePlayer(Action callback)
        {
            StartCoroutine(OnAfterAttemptForOnePlayerCoroutine(callback));
        }

        /// <summary>
        /// Blocks pause for a two second delay after a single player's attempt, then lets the logic
        /// continue.
        /// </summary>
        private System.Collections.IEnumerator OnAfterAttemptForOnePlayerCoroutine(Action callback)
        {
            IsPauseBlocked = true;

            // WaitForSecondsRealtime ignores Time.timeScale, so the delay lasts two real seconds
            // even if the game's time scale is changed or set to zero.
            yield return new WaitForSecondsRealtime(2.0f);

            IsPauseBlocked = false;

            callback();
        }
    }
}
