/*
 * Runs the scene side of the hurdles race. Prepare builds one Runner per player, human or
 * computer, and binds it to an athlete, carriage and lane. It also tints that lane's hurdles and
 * starts the runner's simulation coroutine. The start events from the game logic then set the
 * runners' OnYourMarks, Ready, Go and Cancel flags, switch cameras and play sounds. The ready
 * hooks hold the game logic's callbacks until the runners report readiness and the screen fade
 * completes. Setup must run before Prepare, since Prepare reads the game logic stored there.
 */
namespace SportGamesCollection.UI.GameUI.HurdlesRun {
	using System.Collections;
	using System.Collections.Generic;
	using SportGamesCollection.Audio;
	using SportGamesCollection.Character;
	using SportGamesCollection.GameLogic;
	using SportGamesCollection.UI.GameUI.Running;
	using UnityEngine;
	using UnityEngine.Events;
	
	
	public class RunningHurdlesUIController : BaseRunningUIController {
		private GameLogicModeRunningHurdles hurdleGameLogic;
		/// <summary>
		/// Indexed by player index; filled by Prepare.
		/// </summary>
		private Runner[] runners;

		public string SpeedUpActionName;
		public string ReadyActionName;
		public string JumpActionName;

		public Runner.SharedParameters RunnerParameters;
		public GameObject[] HurdleLanes;

		protected override void Setup(BaseGameLogicModeRunning baseGameLogic) {
			base.Setup(baseGameLogic);
			this.hurdleGameLogic = baseGameLogic as GameLogicModeRunningHurdles;
			this.hurdleGameLogic.OnOnYourMarks.AddListener(this.OnOnYourMarks);
			this.hurdleGameLogic.OnReady.AddListener(this.OnReady);
			this.hurdleGameLogic.OnGo.AddListener(this.OnGo);
			this.hurdleGameLogic.OnFalseStart.AddListener(this.OnFalseStart);
			Log.I("Starting");
		}

		/// <summary>
		/// Throws if called before Prepare or with an index past the player count.
		/// </summary>
		public Runner GetRunnerFor(int playerIndex) {
			return this.runners[playerIndex];
		}

		protected override void OnWaitForPlayerReady(System.Action callback,int playerIndex) {
			Log.I("WAIT FOR {0}", playerIndex);
			this.StartCoroutine(this.WaitForRunnerReady(this.runners[playerIndex], callback));
		}

		/// <summary>
		/// A disqualified runner skips the wait, so the callback fires at once; otherwise
		/// IsReadyForStart is polled once per frame.
		/// </summary>
		private IEnumerator WaitForRunnerReady(Runner r, System.Action callback) {
			if (!r.PlayerState.IsDisqualified){
				while (!r.IsReadyForStart) {
					yield return null;
				}
			}
			Log.I("{0} is ready now", r.PlayerState.Index);
			callback.Invoke();
		}

		protected override void OnEveryoneReadyForLaunch(System.Action callback)
		 {
			 this.StartCoroutine(this.EveryoneReadyForLaunchCoroutine(callback));
		 }

		 /// <summary>
		 /// Runners are released only after the fade out ends, and the HUDs appear two frames after
		 /// release, before the fade in; the callback waits for the fade in to finish.
		 /// </summary>
		 protected IEnumerator EveryoneReadyForLaunchCoroutine(System.Action callback)
		 {
			 // Wait for the fade out to finish
			 yield return ScreenFader.WaitForFadeOut("Fade");
			 for (int i = 0; i < this.hurdleGameLogic.PlayerStates.Length; i++)
			 {
				 // Everyone is ready: Launch runners!
				 runners[i].ReadyForStart = true;
			 }	
			 yield return null;	
			 yield return null;
			 ShowAllHUDs();	
			 yield return ScreenFader.WaitForFadeIn("Fade");
			 callback.Invoke();
		 }
		
		private void OnOnYourMarks() {
			SFXHeartbeat.Play();
			this.RunnerCameras.SetActive(true);
			StartLineCamera.SetActive(false);
			Log.I("ON YOUR MARKS");
			for (int i = 0; i < this.hurdleGameLogic.PlayerStates.Length; i++) {
				this.runners[i].OnYourMarks = true;
				var baseRunningPlayerState = this.hurdleGameLogic.PlayerStates[i] as GameLogicModeRunningHurdles.RunningHurdlesPlayerState;
				// The camera slot is picked by the state's Index, and only runners still in the
				// race get an active camera.
				this.AthleteCameras[baseRunningPlayerState.Index].SetActive(!baseRunningPlayerState.IsDisqualified);
			}
		}

		private void OnReady() {
			Log.I("READY");
			this.RunnerCameras.SetActive(true);
			StartLineCamera.SetActive(false);
			for (int i = 0; i < this.hurdleGameLogic.PlayerStates.Length; i++) {
				this.runners[i].Ready = true;
			}
		}

		private void OnGo() {
			Log.I("GO");
			SFXStartingPistol.Play();
			SFXHeartbeat.Stop();
			for (int i = 0; i < this.hurdleGameLogic.PlayerStates.Length; i++) {
				this.runners[i].Go = true;
			}
		}

		/// <summary>
		/// Every runner is cancelled and told who started early. Clearing IsReadyForStart makes the
		/// next WaitForRunnerReady wait again. The callback runs immediately.
		/// </summary>
		protected void OnFalseStart(System.Action callback, int falseStartPlayerIndex) {
			CrowdNoise.Instance.TriggerFrown();
			SFXHeartbeat.Stop();
			for (int i = 0; i < this.hurdleGameLogic.PlayerStates.Length; i++) {
				this.runners[i].Cancel = true;
				this.runners[i].CancelByPlayerIndex = falseStartPlayerIndex;
				this.runners[i].IsReadyForStart = false;
			}
			Log.I("False start by {0}", falseStartPlayerIndex);
			callback.Invoke();
		}

		protected override void Prepare() {
			this.runners = new Runner[this.hurdleGameLogic.PlayerStates.Length];
			// Set before the loop so each runner's Parameters carries the game logic.
			this.RunnerParameters.GameLogic = this.hurdleGameLogic;
			// Athletes past the player count are hidden; for active ones AthleteCarriages and
			// PerAthleteRunningLanes need an entry at the same index.
			for (int i = 0; i < this.Athletes.Length; i++) {
				if (i < this.hurdleGameLogic.PlayerStates.Length) {
					this.Athletes[i].SetActive(true);
					this.Athletes[i].transform.SetParent(this.AthleteCarriages[i].transform);
					var playerState = this.hurdleGameLogic.PlayerStates[i] as GameLogicModeRunningHurdles.RunningHurdlesPlayerState;
					if (playerState.Description.IsComputer) {
						this.runners[i] = new AIRunner(playerState);
					} else {
						this.runners[i] = new HumanRunner(playerState, this.SpeedUpActionName, this.ReadyActionName,
							this.JumpActionName);
					}

					this.runners[i].Parameters = this.RunnerParameters;
					this.runners[i].AthleteObject = this.Athletes[i];
					this.runners[i].AthleteAnimator = this.Athletes[i].GetComponent<Animator>();
					this.runners[i].Carriage = this.AthleteCarriages[i].transform;
					this.runners[i].Lane = this.PerAthleteRunningLanes[i];

					// Players without a matching hurdle lane object skip the tinting.
					if (i < this.HurdleLanes.Length) {
						var hurdles = this.HurdleLanes[i].GetComponentsInChildren<Hurdle>();
						foreach (var h in hurdles) {
							h.SetColor(playerState.Description.Flag);
						}
					}
					
					// Each runner's simulation runs as a coroutine on this component, so it stops
					// if this object is disabled or destroyed.
					this.StartCoroutine(this.runners[i].Simulation(this));
				} else {
					this.Athletes[i].SetActive(false);
				}
			}
		}

		private static VALTERO.Logging.ILogContext Log = new VALTERO.Logging.LogContext("RunningHurdlesDistanceUIController");
	}
}
