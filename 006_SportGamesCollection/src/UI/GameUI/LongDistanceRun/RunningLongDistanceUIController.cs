/*
 * Scene controller for the long-distance run: Prepare builds a Runner per player, AI or human,
 * attaches it to an athlete, carriage and lane, and starts its Simulation on this component. The
 * base controller's readiness hooks are answered by polling each runner's IsReadyForStart and by
 * raising ReadyForStart after a fade. The game logic's Ready and Go events set the matching flags
 * on every runner to release their simulations.
 */
using System.Collections;
using UnityEngine;
using SportGamesCollection.GameLogic;
using SportGamesCollection.RewiredConsts;
using VALTERO.Logging;
using SportGamesCollection.GameLogic.Running;
using GameLogicModeRunningLongDistance = SportGamesCollection.GameLogic.GameLogicModeRunningLongDistance;
using Rewired;
using SportGamesCollection.UI.GameUI.Running;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	public class RunningLongDistanceUIController : BaseRunningUIController {
		private static ILogContext Log = new LogContext(nameof(RunningLongDistanceUIController));
		[ActionIdProperty(typeof(Action))] public int SpeedUpActionId;
		[ActionIdProperty(typeof(Action))] public int ReadyActionId;

		private GameLogicModeRunningLongDistance longDistanceGameLogic;
		public Runner.SharedParameters RunnerParameters;

		/// <summary>
		/// Only assigned in Prepare; GetRunnerFor and the readiness hooks index it by player index.
		/// </summary>
		private Runner[] runners;
		
		protected override void Setup(BaseGameLogicModeRunning baseGameLogic) {
			base.Setup(baseGameLogic);
			longDistanceGameLogic = baseGameLogic as GameLogicModeRunningLongDistance;
			longDistanceGameLogic.OnReady.AddListener(OnReady);
			longDistanceGameLogic.OnGo.AddListener(OnGo);
			Log.I("Starting");
		}

		public Runner GetRunnerFor(int playerIndex) {
			return runners[playerIndex];
		}

		protected override void OnWaitForPlayerReady(System.Action callback, int playerIndex) {
			Log.I("WAIT FOR {0}", playerIndex);
			StartCoroutine(WaitForRunnerReady(runners[playerIndex], callback));
		}

		private IEnumerator WaitForRunnerReady(Runner r, System.Action callback) {
			while(!r.IsReadyForStart) {
				// Polled once per frame; a runner is unready during its finish run-out.
				yield return null;
			}
			Log.I("{0} is ready now", r.PlayerState.Index);
			callback();
		}

		protected override void OnEveryoneReadyForLaunch(System.Action callback) {
			StartCoroutine(EveryoneReadyForLaunchCoroutine(callback));
		}

		protected IEnumerator EveryoneReadyForLaunchCoroutine(System.Action callback) {
			yield return ScreenFader.WaitForFadeOut("Fade");
			for(int i = 0; i < longDistanceGameLogic.PlayerStates.Length; i++) {
				// Raised while the screen is faded out, so the athletes are activated and rebound
				// before they are seen.
				runners[i].ReadyForStart = true;
			}
			// Two frames pass before the HUDs are shown and the fade-in starts.
			yield return null;
			yield return null;
			ShowAllHUDs();
			yield return ScreenFader.WaitForFadeIn("Fade");
			
			callback();
		} 

		private void OnReady() {
			Log.I("READY");
			SFXHeartbeat.Play();
			RunnerCameras.SetActive(true);
			StartLineCamera.SetActive(false);
			for(int i = 0; i < longDistanceGameLogic.PlayerStates.Length; i++) {
				runners[i].Ready = true;
			}
		}

		private void OnGo() {
			Log.I("GO");
			SFXStartingPistol.Play();
			SFXHeartbeat.Stop();
			for(int i = 0; i < longDistanceGameLogic.PlayerStates.Length; i++) {
				// Go releases each runner's wait in Simulation; a runner that let go of ready
				// before this is counted as early.
				runners[i].Go = true;
			}
		}

		protected override void Prepare() {
			runners = new Runner[longDistanceGameLogic.PlayerStates.Length];
			// Set before the runners are made, since all of them share this one parameters
			// instance and read the game logic's distance through it.
			RunnerParameters.GameLogic = longDistanceGameLogic;
			for(int athleteIndex = 0; athleteIndex < Athletes.Length; athleteIndex++) {
				// Athletes beyond the player count are hidden; each used one is parented to its
				// carriage, which the velocity sync moves along the lane.
				if(athleteIndex < longDistanceGameLogic.PlayerStates.Length) {
					Athletes[athleteIndex].SetActive(true);
					Athletes[athleteIndex].transform.SetParent(AthleteCarriages[athleteIndex].transform);

					var playerState = longDistanceGameLogic.PlayerStates[athleteIndex] as GameLogicModeRunningLongDistance.LongDistancePlayerState;
					
					if(playerState.Description.IsComputer) {
						runners[athleteIndex] = new AIRunner(playerState);
					} else {
						runners[athleteIndex] = new HumanRunner(playerState, SpeedUpActionId, ReadyActionId);
					}
					runners[athleteIndex].Parameters = RunnerParameters;
					runners[athleteIndex].AthleteObject = Athletes[athleteIndex];
					runners[athleteIndex].AthleteAnimator = Athletes[athleteIndex].GetComponent<Animator>();
					runners[athleteIndex].Carriage = AthleteCarriages[athleteIndex].transform;
					runners[athleteIndex].Lane = PerAthleteRunningLanes[athleteIndex];
					StartCoroutine(runners[athleteIndex].Simulation(this));
				} else {
					Athletes[athleteIndex].SetActive(false);
				}
			}
		}
	}
}
