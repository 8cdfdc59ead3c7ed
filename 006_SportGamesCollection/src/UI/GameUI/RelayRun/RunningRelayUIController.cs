/*
 * Runs the relay race scene for all players. It builds one Runner per player, passes the relay
 * game logic's start sequence to them, and gives each human runner the QTE components on its HUD.
 * Setup subscribes to the start and false-start events. Prepare creates the runners and starts
 * their Simulation coroutines, and PrepareStep2, which needs those runners, connects the human
 * ones to their HUD. The start events work by setting flags on every runner in the runners array,
 * which shares its indexes with PlayerStates.
 */
using Rewired;
using SportGamesCollection.GameLogic;
using SportGamesCollection.RewiredConsts;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine;
using UnityEngine.Serialization;
using VALTERO.Logging;
using System.Collections;


namespace SportGamesCollection.UI.GameUI.RelayRun {
    public class RunningRelayUIController : BaseRunningUIController {

        private SportGamesCollection.GameLogic.GameLogicModeRunningRelay relayGameLogic;
        private static ILogContext Log = new LogContext("RunningRelayUIController");

        /// <summary>
        /// Indexed like PlayerStates; null until Prepare runs.
        /// </summary>
        private Runner[] runners;
        
        public string SpeedUpActionName;
        public string SwitchActionName;

        public Runner.SharedParameters RunnerParameters;

        public QTEActions QTEActionDefinitions;

        /// <summary>
        /// Both press-time values are passed unchanged to every HumanRunner constructor.
        /// </summary>
        public float perfectPressTime;
        public float goodPressTime;
        
        protected override void Setup(GameLogic.BaseGameLogicModeRunning baseGameLogic) {
            base.Setup(baseGameLogic);
            // Requires the relay mode; any other mode leaves this null and the subscriptions below
            // fail.
            this.relayGameLogic = baseGameLogic as SportGamesCollection.GameLogic.GameLogicModeRunningRelay;
            relayGameLogic.OnOnYourMarks.AddListener(this.OnOnYourMarks);
            relayGameLogic.OnReady.AddListener(this.OnReady);
            relayGameLogic.OnGo.AddListener(this.OnGo);
            relayGameLogic.OnFalseStart.AddListener(this.OnFalseStart);
            
            Log.I("Starting");
        }

        /// <summary>
        /// Throws if called before Prepare or with an index outside the player count.
        /// </summary>
        public Runner GetRunnerFor(int playerIndex) {
            return this.runners[playerIndex];
        }
        
        protected override void OnWaitForPlayerReady(System.Action callback, int playerIndex) {
            Log.I("WAIT FOR {0}", playerIndex);
            StartCoroutine(WaitForRunnerReady(runners[playerIndex], callback));
        }

        private IEnumerator WaitForRunnerReady(Runner r, System.Action callback) {
            // A disqualified runner is reported ready at once. Any other runner is polled once per
            // frame until IsReadyForStart turns true, and then the callback runs.
            if (!r.PlayerState.IsDisqualified) {
                while (!r.IsReadyForStart) {
                    yield return null;
                }
            }
            Log.I("{0} is ready now", r.PlayerState.Index);
            callback();
        }

        protected override void OnEveryoneReadyForLaunch(System.Action callback) {
            StartCoroutine(EveryoneReadyForLaunchCoroutine(callback));
        }
        
        protected IEnumerator EveryoneReadyForLaunchCoroutine(System.Action callback) {
            // Order matters: fade out, flag every runner ready, let two frames pass, show the
            // HUDs, fade in, and only then call back.
            yield return ScreenFader.WaitForFadeOut("Fade");

            for (int i = 0; i < this.relayGameLogic.PlayerStates.Length; i++) {
                this.runners[i].ReadyForStart = true;
            }

            yield return null;
            yield return null;
            ShowAllHUDs();
            yield return ScreenFader.WaitForFadeIn("Fade");
            callback();
        }
        
        private void OnOnYourMarks() {
            SFXHeartbeat.Play();

            RunnerCameras.SetActive(true);
            StartLineCamera.SetActive(false);
            Log.I("ON YOUR MARKS");
            for (int i = 0; i < this.relayGameLogic.PlayerStates.Length; i++) {
                this.runners[i].OnYourMarks = true;
                var st = (BaseGameLogicModeRunning.BaseRunningPlayerState) this.relayGameLogic.PlayerStates[i];
                // Only players who are not disqualified keep their athlete camera active, and the
                // camera is found by the state's Index.
                AthleteCameras[st.Index].SetActive(!st.IsDisqualified);
            }
        }
        
        private void OnReady() {
            Log.I("READY");
            
            RunnerCameras.SetActive(true);
            StartLineCamera.SetActive(false);
            for (int i = 0; i < this.relayGameLogic.PlayerStates.Length; i++) {
                this.runners[i].Ready = true;
            }
        }

        private void OnGo() {
            Log.I("GO");
            SFXStartingPistol.Play();
            SFXHeartbeat.Stop();
            
            for (int i = 0; i < this.relayGameLogic.PlayerStates.Length; i++) {
                this.runners[i].Go = true;
            }
        }

        /// <summary>
        /// Every runner is cancelled, told who caused the false start, and has its ready flag
        /// cleared, so a later WaitForRunnerReady waits again. The callback runs synchronously at
        /// the end.
        /// </summary>
        protected void OnFalseStart(System.Action callback, int falseStartPlayerIndex) {
            SFXHeartbeat.Stop();
            
            SportGamesCollection.Audio.CrowdNoise.Instance.TriggerFrown();
            for (int i = 0; i < this.relayGameLogic.PlayerStates.Length; i++) {
                this.runners[i].Cancel = true;
                this.runners[i].CancelByPlayerIndex = falseStartPlayerIndex;
                this.runners[i].IsReadyForStart = false;
            }

            Log.I("False start by {0}", falseStartPlayerIndex );
            callback();
        }
        
        protected override void Prepare() {
            this.runners = new Runner[this.relayGameLogic.PlayerStates.Length];
            this.RunnerParameters.GameLogic = relayGameLogic;
            // Athlete slots beyond the player count are hidden. For example, with 6 slots and 4
            // players, slots 4 and 5 are deactivated.
            for (int i = 0; i < Athletes.Length; i++) {
                if (i < this.relayGameLogic.PlayerStates.Length) {
                    Athletes[i].SetActive(true);
                    Athletes[i].transform.SetParent(AthleteCarriages[i].transform);
                    var state = (GameLogicModeRunningRelay.RunningRelayPlayerState) this.relayGameLogic.PlayerStates[i];
                    // Computer players get an AIRunner. Human players get a HumanRunner bound to
                    // the configured actions and press windows.
                    if (state.Description.IsComputer) { 
                        runners[i] = new AIRunner(state);
                    } else {
                        runners[i] = new HumanRunner(state, SpeedUpActionName, SwitchActionName, QTEActionDefinitions, perfectPressTime, goodPressTime);
                    }

                    // RunnerParameters already has its GameLogic set above before it is handed to
                    // each runner.
                    runners[i].Parameters = RunnerParameters;
                    runners[i].AthleteObjects = new GameObject[4];
                    runners[i].AthleteAnimators = new Animator[4];
                    // Each runner gets four athlete objects. Slot 0 is the scene athlete, and
                    // slots 1 to 3 are clones placed under the same carriage parent set above.
                    for (int j = 0; j < 4; j++) {
                        if (j == 0) {
                            runners[i].AthleteObjects[j] = Athletes[i];
                        } else {
                            runners[i].AthleteObjects[j] = Instantiate(Athletes[i], Athletes[i].transform.parent);
                        }

                        runners[i].AthleteAnimators[j] = runners[i].AthleteObjects[j].GetComponent<Animator>();
                    }

                    runners[i].Carriage = AthleteCarriages[i].transform;
                    runners[i].Lane = PerAthleteRunningLanes[i];
                    // The simulation coroutine runs on this controller, so it stops if this object
                    // is deactivated or destroyed.
                    StartCoroutine(runners[i].Simulation(this));

                } else {
                    
                    Athletes[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Computer players are skipped because only HumanRunner takes QTE controllers. Both
        /// components are read from the HUD with the same index as the runner.
        /// </summary>
        protected override void PrepareStep2() {
            for (int i = 0; i < Athletes.Length; i++) {
                if (i < this.relayGameLogic.PlayerStates.Length) {
                    var state = (GameLogicModeRunningRelay.RunningRelayPlayerState) this.relayGameLogic.PlayerStates[i];
                    if (state.Description.IsComputer) {
                        continue;
                    }
                    RunningRelayQualityQTEUIController qteUIController = PlayerHUDs[i].GetComponent<RunningRelayQualityQTEUIController>();
                    RunningRelayQTEResultController qteResult = PlayerHUDs[i].GetComponent<RunningRelayQTEResultController>();
                    ((HumanRunner) runners[i]).SetQteController(qteUIController, qteResult);
                }
            }
        }
        
        [System.Serializable]
        public struct QTEActions {
            [ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
            public int ActionQTEUp;
            [ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
            public int ActionQTERight;
            [ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
            public int ActionQTEDown;
            [ActionIdProperty(typeof(SportGamesCollection.RewiredConsts.Action))]
            public int ActionQTELeft;

            /// <summary>
            /// Maps a QTE direction to its input action id. Any value outside the four enum members
            /// throws IndexOutOfRangeException, for example (Variant)7.
            /// </summary>
            public int GetActionForQTEVariant(RunningRelayQualityQTEUIController.Variant variant) {
                switch (variant) {
                    case RunningRelayQualityQTEUIController.Variant.Up:
                        return ActionQTEUp;
                    case RunningRelayQualityQTEUIController.Variant.Down:
                        return ActionQTEDown;
                    case RunningRelayQualityQTEUIController.Variant.Left:
                        return ActionQTELeft;
                    case RunningRelayQualityQTEUIController.Variant.Right:
                        return ActionQTERight;
                    default:
                        throw new System.IndexOutOfRangeException($"Does not support variant {variant}");
                }
            }
        }
    }
}
