/*
 * Runs the scene side of a running event on top of the shared running game logic. Start takes the
 * current logic instance, Setup hooks its events, and the Introduction coroutine spawns athletes,
 * builds HUDs for the human players and shows the start screen before calling BeginGame. During
 * the race, simulation ticks push each human's time to their HUD, and Update polls human
 * controllers for pause and toggles start blocks by distance. In the four listed subclasses, once
 * every human has finished, a coroutine may fast-forward time until the computer runners finish.
 * When the discipline ends, Breakdown waits for that catch-up, removes split-screen and HUDs,
 * shows the results table and passes the result on.
 */
using Rewired;
using SportGamesCollection.Audio;
using SportGamesCollection.Camera;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.UI.ControlMethods;
using SportGamesCollection.UI.GameUI.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.Running {

    public abstract class BaseRunningUIController : MonoBehaviour {

        private static readonly ILogContext Log = new LogContext("BaseRunningUIController");

        /// <summary>
        /// A snapshot of the players in finishing order, built once when the discipline ends. The
        /// breakdown screen and the final DisciplineResult both read from this order.
        /// </summary>
        private class BreakdownDataModel : RunningBreakdownUIController.IDataModel {
            private readonly BaseGameLogicModeRunning gameLogic;
            private BaseGameLogicModeRunning.BaseRunningPlayerState[] sortedPlayers;

            public BreakdownDataModel(BaseGameLogicModeRunning gameLogic) {
                this.gameLogic = gameLogic;

                // Copies the state array so that sorting does not reorder the game logic's own
                // PlayerStates, which HUDs and start blocks still index by player.
                this.sortedPlayers = new BaseGameLogicModeRunning.BaseRunningPlayerState[this.gameLogic.PlayerStates.Length];
                Array.Copy(this.gameLogic.PlayerStates, this.sortedPlayers, this.sortedPlayers.Length);

                // Sort by finished time.
                float[] finishedTime = new float[this.sortedPlayers.Length];
                for (int i = 0; i < this.sortedPlayers.Length; ++i) {
                    // Disqualified players get positive infinity, so they sort after every
                    // finisher: times 12.3, disqualified, 11.9 give the order 11.9, 12.3,
                    // disqualified.
                    finishedTime[i] = this.sortedPlayers[i].IsDisqualified ? float.PositiveInfinity : this.sortedPlayers[i].FinalTimeSeconds;
                }

                // Array.Sort with a key array reorders sortedPlayers in step with the ascending
                // times.
                Array.Sort(finishedTime, this.sortedPlayers);
            }

            public int PlayerCount => this.sortedPlayers.Length;

            public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index) {
                return this.sortedPlayers[index].Description;
            }

            /// <summary>
            /// Null marks a disqualified player, and the breakdown screen shows a dash for it.
            /// </summary>
            public float? GetPlayerSeconds(int index) {
                var state = this.sortedPlayers[index];
                if (state.IsDisqualified == true) {
                    return null;
                } else {
                    return state.FinalTimeSeconds;
                }
            }

            /// <summary>
            /// Builds a fresh result on each call, adding players in sorted order with low times
            /// ranking best. Disqualified players pass their time together with the flag.
            /// </summary>
            public DisciplineResult GetResult() {
                DisciplineResult ret = new DisciplineResult(DisciplineResult.DisciplineResultSortType.LowIsBest);

                for (int i = 0; i < this.sortedPlayers.Length; ++i) {
                    ret.AddPlayerScore(this.sortedPlayers[i].Description, this.sortedPlayers[i].FinalTimeSeconds, this.sortedPlayers[i].IsDisqualified);
                }

                return ret;
            }

            /// <summary>
            /// Builds a full result on every call and adds one to the rank it reports before
            /// display.
            /// </summary>
            public int GetRank(int index) {
                // Unlike GetResult().GetResultFor(playerIndex), GetRank(index) returns a rank based on the
                // player's list index, not based on the player index.
                return this.GetResult().GetResultFor(this.sortedPlayers[index].Description).Rank + 1;
            }
        }

        /// <summary>
        /// Set in Start from the shared game logic instance. It is null until then, so nothing that
        /// reads it may run before Start.
        /// </summary>
        private BaseGameLogicModeRunning gameLogic;

        public GameObject PlayerHUDPrefab;
        public RunningLane[] PerAthleteRunningLanes;

        public CommonGameStartUIController GameStartUI;
        public RunningBreakdownUIController BreakdownUI;

        /// <summary>
        /// Objects assigned in the scene are destroyed in Introduction, and the array is replaced
        /// with one spawned athlete per player state, indexed like PlayerStates.
        /// </summary>
        public GameObject[] Athletes;

        /// <summary>
        /// Each athlete's skinned mesh gets one of these in its first material slot, chosen by team
        /// flag. Any flag other than the first three gets Team4.
        /// </summary>
        public Material Team1;
        public Material Team2;
        public Material Team3;
        public Material Team4;

        /// <summary>
        /// Indexed by player: athlete i is spawned under carriage i, so there must be at least one
        /// carriage per player state.
        /// </summary>
        public GameObject[] AthleteCarriages;
        public GameObject[] AthleteCameras;
        /// <summary>
        /// Optional. Entries are shown per player in Introduction and then toggled every frame in
        /// Update by distance run.
        /// </summary>
        public GameObject[] AthleteStartBlocks;

        /// <summary>
        /// When set, split-screen gets one view per human player instead of one per player state.
        /// </summary>
        public bool IndividualCamerasForHumansOnly = false;
        public MultiPlayerHUDFactory HUDFactory;

        public GameObject RunnerCameras;
        public GameObject StartLineCamera;
        /// <summary>
        /// Optional. Slot i of its targets is pointed at athlete i, so it needs a slot for each
        /// player.
        /// </summary>
        public Cinemachine.CinemachineTargetGroup AllAthletesTargetGroup;

        public AudioSource SFXStartingPistol;
        public AudioSource SFXHeartbeat;

        public UIControlIconSwitcherSetter Player1UIIcons;

        /// <summary>
        /// Set while the start screen, the breakdown screen or the computer catch-up is running, so
        /// that Update stops opening the pause menu.
        /// </summary>
        private bool isPauseBlocked = false;

        /// <summary>
        /// The Rewired players of the human athletes, polled in Update for the pause button. It
        /// stays null until Introduction fills it, which keeps Update from polling earlier.
        /// </summary>
        protected List<Player> activePlayers;
        protected SplitscreenCameraManager splitscreenCameraManager;

        /// <summary>
        /// Maps a player-state index to that human player's HUD. Computer players have no entry.
        /// </summary>
        protected Dictionary<int ,BaseRunningPlayerHUDUIController> PlayerHUDs;

        /// <summary>
        /// True when no computer catch-up is in progress. It starts true so that Breakdown does not
        /// wait if the catch-up never ran.
        /// </summary>
        private bool waitForCPUFinished = true;
        /// <summary>
        /// Reset at each launch so the crowd cheer fires once, for the first finisher.
        /// </summary>
        private bool anyPlayerFinishedYet;
        /// <summary>
        /// Set when the catch-up starts and cleared by OnAllPlayersFinished. It both keeps a second
        /// coroutine from starting and ends the coroutine's waits.
        /// </summary>
        private bool isWaitingForCPU;
        /// <summary>
        /// True only for the four listed running subclasses, and only they get the computer
        /// catch-up.
        /// </summary>
        private bool FeatureFlagSpeedUpWaitingForCPURunners
            => this is SportGamesCollection.UI.GameUI.LongDistanceRun.RunningLongDistanceUIController
            || this is SportGamesCollection.UI.GameUI.DashRun.RunningDashUIController
            || this is SportGamesCollection.UI.GameUI.HurdlesRun.RunningHurdlesUIController
            || this is SportGamesCollection.UI.GameUI.RelayRun.RunningRelayUIController;

        /// <summary>
        /// Implemented by each event. It receives the callback passed with the game logic's event
        /// and is reached through OnEveryoneReadyForLaunchHandler.
        /// </summary>
        protected abstract void OnEveryoneReadyForLaunch(Action callback);
        protected abstract void OnWaitForPlayerReady(Action callback, int playerIndex);

        protected bool IsPauseBlocked { get => this.isPauseBlocked; set => this.isPauseBlocked = value; }

        public BaseGameLogicModeRunning GameLogic => this.gameLogic;

        /// <summary>
        /// Looks up the scene's split-screen manager and hides the runner cameras when the scene
        /// loads.
        /// </summary>
        protected virtual void Awake() {
            this.splitscreenCameraManager = FindObjectOfType<SplitscreenCameraManager>();
            this.RunnerCameras.SetActive(false);
        }

        /// <summary>
        /// Throws if the active game logic is not a running mode, because every later step reads
        /// player states as the running type.
        /// </summary>
        protected void Start() {
            if (!(BaseGameLogicMode.Instance is BaseGameLogicModeRunning)) {
                throw new Exception($"BaseRunningUIController can not be responsible for a non-running game logic {BaseGameLogicMode.Instance.GetType()}!");
            }

            this.gameLogic = BaseGameLogicMode.Instance as BaseGameLogicModeRunning;

            this.Setup(this.gameLogic);

            this.StartCoroutine(this.Introduction());
        }

        /// <summary>
        /// Subscribes the controller to the game logic's events. Overrides need to call this base
        /// version, or none of the race flow below is wired up.
        /// </summary>
        protected virtual void Setup(BaseGameLogicModeRunning baseGameLogic) {
            this.gameLogic.OnPlayerReadyForLaunch.AddListener(this.OnWaitForPlayerReady);
            this.gameLogic.OnEveryoneReadyForLaunch.AddListener(this.OnEveryoneReadyForLaunchHandler);
            this.gameLogic.OnDisciplineFinished.AddListener(this.OnDisciplineFinished);
            this.gameLogic.OnAllFinished.AddListener(this.OnAllPlayersFinished);

            this.gameLogic.OnPlayerFinished.AddListener(this.OnPlayerFinished);

            this.gameLogic.OnSimulationTick.AddListener(this.OnSimulationTick);
        }

        /// <summary>
        /// Clears the first-finisher flag before the subclass handles the launch, so each launch
        /// cheers again for its first finisher.
        /// </summary>
        private void OnEveryoneReadyForLaunchHandler(Action callback) {
            this.anyPlayerFinishedYet = false;
            this.OnEveryoneReadyForLaunch(callback);
        }

        /// <summary>
        /// Runs on every simulation tick and writes each human's FinalTimeSeconds to their HUD
        /// clock. Computer players have no HUD and are skipped.
        /// </summary>
        private void OnSimulationTick() {
            foreach (var hud in this.PlayerHUDs) {
                hud.Value.GeneralUI.UpdateTime((this.gameLogic.PlayerStates[hud.Key] as BaseGameLogicModeRunning.BaseRunningPlayerState).FinalTimeSeconds);
            }
        }

        /// <summary>
        /// Cheers once for the first finisher. In the four listed subclasses, it then starts the
        /// computer catch-up when the last human has crossed the line but the game logic does not
        /// yet report all players finished.
        /// </summary>
        private void OnPlayerFinished(int playerIndex) {
            if (!this.anyPlayerFinishedYet) {
                this.anyPlayerFinishedYet = true;
                CrowdNoise.Instance.TriggerCheer();
            }

            // The !isWaitingForCPU check stops a second coroutine from starting when later players
            // finish.
            if (this.FeatureFlagSpeedUpWaitingForCPURunners && !this.isWaitingForCPU && !this.gameLogic.AllPlayersFinished) {
                bool anyHumanStillRunning = false;
                foreach (BaseGameLogicModeRunning.BaseRunningPlayerState player in this.gameLogic.PlayerStates)
                {
                    if (!player.Description.IsComputer && !player.Finished) {
                        anyHumanStillRunning = true;
                        break;
                    }
                }

                if (!anyHumanStillRunning) {
                    this.isWaitingForCPU = true;
                    this.StartCoroutine(this.WaitForCPUPlayersCoroutine());
                }
            }

            Log.I("FINISHED {0}", playerIndex);
        }

        /// <summary>
        /// Blocks pause and, after a grace period, mutes effects, fades out and runs time at sixty
        /// times speed until OnAllPlayersFinished clears isWaitingForCPU. It then restores speed,
        /// fades in and unmutes. Breakdown waits on waitForCPUFinished, so the results screen waits
        /// for this to finish.
        /// </summary>
        private IEnumerator WaitForCPUPlayersCoroutine() {
            Log.I("Beginning wait for CPU players...");

            this.waitForCPUFinished = false;
            this.isWaitingForCPU = true;
            this.IsPauseBlocked = true;

            // Give people three seconds to notice that everyone else finished ahead of them and then gasp and curse or whatever... :)
            for (float waitFor = 3.0f; (waitFor -= Time.deltaTime) > 0.0f && this.isWaitingForCPU;) {
                // Time.deltaTime is scaled time, so the three seconds count game time. The loop
                // also ends early if all runners finish in the meantime.
                yield return null;
            }

            // If it's still true, fade out audio, fade out screen, speed up time, and wait for all runners to finish.
            if (this.isWaitingForCPU) {
                Log.I("Still waiting for CPU players, fading out and lapsing time");

                AudioOptions.Instance.MuteSFX();
                yield return ScreenFader.WaitForFadeOut("WaitForCPU");

                // At sixty times speed, about a minute of race passes in each second of real time.
                Time.timeScale = 60.0f;

                while (this.isWaitingForCPU) {
                    yield return null;
                }

                Log.I("All CPU players finished!");

                // Speed is restored before fading in, so the fade and the one-second wait run at
                // normal pace.
                Time.timeScale = 1.0f;

                yield return ScreenFader.WaitForFadeIn("WaitForCPU");
                yield return new WaitForSeconds(1.0f);

                AudioOptions.Instance.UnMuteSFX();
            }

            this.IsPauseBlocked = false;
            this.waitForCPUFinished = true;

            Log.I("Wait for CPU players done.");
        }

        /// <summary>
        /// Ends the catch-up wait, whether it is still in its grace period or running fast.
        /// </summary>
        private void OnAllPlayersFinished() {
            Log.I("ALL FINISHED");
            this.isWaitingForCPU = false;
        }

        private void OnDisciplineFinished() {
            Log.I("DISCIPLINE FINISHED");

            this.StartCoroutine(this.Breakdown());
        }

        /// <summary>
        /// Waits two scaled seconds, then for any catch-up to finish, before taking down the race
        /// view.
        /// </summary>
        private IEnumerator Breakdown() {
            yield return new WaitForSeconds(2.0f);

            while (!this.waitForCPUFinished) {
                yield return null;
            }

            // Pairs with the PushSinglePlayer call made in Introduction.
            UIInputController.Instance.PopMainPlayer();

            yield return ScreenFader.WaitForFadeOut("Fade");

            // The split-screen layout, overlay and HUDs are removed while the screen is faded out,
            // so the switch is not seen.
            this.splitscreenCameraManager.ChangeLayout(SplitscreenCameraManager.SplitscreenLayout.None);

            UIController.Instance.SplitScreen.Close();
            foreach (var hudPair in this.PlayerHUDs) {
                hudPair.Value.gameObject.SetActive(false);
            }

            yield return ScreenFader.WaitForFadeIn("Fade");

            List<BaseGameLogicMode.PlayerDescription> sortedPlayers = new List<BaseGameLogicMode.PlayerDescription>();
            foreach (var state in this.gameLogic.PlayerStates) {
                sortedPlayers.Add(state.Description);
            }

            // Describe the players in terms of a data model for the breakdown UI.
            BreakdownDataModel breakdownData = new BreakdownDataModel(this.gameLogic);

            // Pause is blocked while the results table is up. The same model then supplies the
            // result that is passed on, so the table and the recorded result share one order.
            this.IsPauseBlocked = true;
            yield return this.BreakdownUI.Show(breakdownData);
            this.IsPauseBlocked = false;

            // Hands this scene and the result to the application manager to close the discipline.
            PersistentApplicationManager.Instance.FinishDiscipline(new Scene[] { this.gameObject.scene }, breakdownData.GetResult());
        }

        /// <summary>
        /// Waits for the game logic to initialize, because player states are read right after.
        /// </summary>
        private IEnumerator Introduction() {
            while (!this.gameLogic.IsInitialized) {
                yield return null;
            }

            this.activePlayers = new List<Player>();

            // Removes athletes placed in the scene so that only the spawned ones remain.
            for (int i = 0; i < this.Athletes.Length; i++) {
                if (this.Athletes[i] != null) {
                    Destroy(this.Athletes[i]);
                }
            }

            this.Athletes = new GameObject[this.gameLogic.PlayerStates.Length];

            // Start blocks are hidden first and shown again only for lanes that have a player, so
            // extra lanes stay empty.
            for (int j = 0; this.AthleteStartBlocks != null && j < this.AthleteStartBlocks.Length; ++j) {
                this.AthleteStartBlocks[j].SetActive(false);
            }

            for (int i = 0; i < this.gameLogic.PlayerStates.Length; i++) {
                CharacterTypeB.DisciplineAthletes disciplineAthletes = new CharacterTypeB.DisciplineAthletes();

                // Takes the first of the character's discipline athletes that belongs to one of
                // the four running disciplines. If none matches, the default-constructed value
                // from above is kept.
                for (int j = 0; j < this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++) {
                    if (this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is FourXHundredMetresRelayDescription ||
                        this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is EighthundredMetresDescription ||
                        this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is FourHundredMetresHurdlesDescription ||
                        this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is HundredMetresDashDescription) {
                        disciplineAthletes = this.gameLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                        break;
                    }
                }

                var athlete = Instantiate(disciplineAthletes.AthletePrefab, this.AthleteCarriages[i].transform);

                if (this.AthleteStartBlocks != null && i < this.AthleteStartBlocks.Length) {
                    this.AthleteStartBlocks[i].SetActive(true);
                }

                this.Athletes[i] = athlete;

                Material team = null;
                switch (this.gameLogic.PlayerStates[i].Description.Flag) {
                    case TeamFlag.Team1: team = this.Team1; break;
                    case TeamFlag.Team2: team = this.Team2; break;
                    case TeamFlag.Team3: team = this.Team3; break;
                    default: team = this.Team4; break;
                }

                var s = athlete.GetComponentInChildren<SkinnedMeshRenderer>();
                if (s != null) {
                    // Renderer.materials returns a copy of the array, so the changed array is
                    // assigned back for the new first material to take effect.
                    Material[] mats = s.materials;
                    mats[0] = team;
                    s.materials = mats;
                }

                if (this.AllAthletesTargetGroup != null) {
                    this.AllAthletesTargetGroup.m_Targets[i].target = athlete.transform;
                }

                // Only humans are added, so only they are polled for pause.
                if (!this.gameLogic.PlayerStates[i].Description.IsComputer) {
                    var player = ReInput.players.GetPlayer(this.gameLogic.PlayerStates[i].Description.ControllingReWiredPlayerId);
                    this.activePlayers.Add(player);
                }
            }

            // Control icons follow player 0's controller.
            if (this.Player1UIIcons != null) {
                this.Player1UIIcons.SetPlayer(this.gameLogic.PlayerStates[0].Description.ControllingReWiredPlayerId);
            }

            // A hook for subclasses that runs before the HUDs exist. PrepareStep2 runs after they
            // are set up.
            this.Prepare();

            int humanPlayers = 0;
            for (int i = 0; i < this.gameLogic.PlayerStates.Length; ++i) {
                humanPlayers += this.gameLogic.PlayerStates[i].Description.IsComputer ? 0 : 1;
            }

            // The factory is asked for one HUD per human player.
            GameObject[] perHumanPlayerHUDs = this.HUDFactory.Setup(humanPlayers);
            this.PlayerHUDs = new Dictionary<int, BaseRunningPlayerHUDUIController>();

            // Pairs the i-th HUD with the i-th human by skipping computer states. With players
            // CPU, human, CPU, human, HUD 0 maps to index 1 and HUD 1 to index 3. The pairing
            // holds while the factory returns no more HUDs than there are humans.
            for (int humanIndex = 0, overallIndex = 0; humanIndex < perHumanPlayerHUDs.Length; ++humanIndex) {
                while (this.gameLogic.PlayerStates[overallIndex].Description.IsComputer) ++overallIndex;

                this.PlayerHUDs.Add(overallIndex, perHumanPlayerHUDs[humanIndex].GetComponent<BaseRunningPlayerHUDUIController>());
                this.PlayerHUDs[overallIndex].Setup(this, overallIndex);
                // HUDs stay hidden until ShowAllHUDs is called.
                this.PlayerHUDs[overallIndex].gameObject.SetActive(false);

                overallIndex += 1;
            }

            this.PrepareStep2();

            // Player 0's controller gets UI input for the start screen, and Breakdown pops it
            // again.
            var activePlayer = ReInput.players.GetPlayer(this.gameLogic.PlayerStates[0].Description.ControllingReWiredPlayerId);
            UIInputController.Instance.PushSinglePlayer(activePlayer.id);

            this.isPauseBlocked = true;
            yield return this.GameStartUI.Show();
            this.isPauseBlocked = false;

            // The race itself begins only after the start screen has closed.
            this.gameLogic.BeginGame();
        }

        /// <summary>
        /// Sets the split-screen layout and overlay to the number of views and shows every HUD.
        /// Without IndividualCamerasForHumansOnly, four player states give OnePlayer + 3.
        /// </summary>
        protected void ShowAllHUDs() {
            int split = 0;
            for (int i = 0; i < this.gameLogic.PlayerStates.Length; ++i) {
                split += this.gameLogic.PlayerStates[i].Description.IsComputer ? 0 : 1;
            }

            if (this.IndividualCamerasForHumansOnly) {
                // Layouts are consecutive enum values, so with 2 humans this picks
                // OnePlayer + 1. Zero humans would give an offset of -1.
                this.splitscreenCameraManager.ChangeLayout(SplitscreenCameraManager.SplitscreenLayout.OnePlayer + (split - 1));
            } else {
                this.splitscreenCameraManager.ChangeLayout(SplitscreenCameraManager.SplitscreenLayout.OnePlayer + (this.gameLogic.PlayerStates.Length - 1));
            }

            // The overlay gets the same view count as the layout.
            UIController.Instance.SplitScreen.Open(this.IndividualCamerasForHumansOnly ? split : this.gameLogic.PlayerStates.Length);

            foreach (var hudPair in this.PlayerHUDs) {
                hudPair.Value.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Opens the pause menu when any human presses UIPause. It does nothing before Introduction
        /// has filled activePlayers, while pause is blocked, or while the time scale is zero.
        /// </summary>
        private void Update() {
            if (this.activePlayers != null && !this.isPauseBlocked && Time.timeScale != 0.0f) {
                foreach (var player in this.activePlayers) {
                    if (player.GetButtonSinglePressDown("UIPause")) {
                        PersistentApplicationManager.Instance.OpenPause();
                    }
                }
            }

            // Every frame, a lane's start block is hidden once its runner's Distance passes 100
            // and shown otherwise. Lanes beyond the player count are not touched here.
            for (int i = 0; this.AthleteStartBlocks != null && i < this.AthleteStartBlocks.Length && this.gameLogic.PlayerStates != null && i < this.gameLogic.PlayerStates.Length; ++i) {
                BaseGameLogicModeRunning.BaseRunningPlayerState state = (BaseGameLogicModeRunning.BaseRunningPlayerState)this.gameLogic.PlayerStates[i];
                if (state != null) {
                    if (state.Distance > 100.0f) {
                        this.AthleteStartBlocks[i].SetActive(false);
                    } else {
                        this.AthleteStartBlocks[i].SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hooks for subclasses; Introduction shows where each one runs.
        /// </summary>
        protected virtual void Prepare() {
        }

        protected virtual void PrepareStep2() {
        }

    }
}
