/*
 * Runs the dash race scene. Prepare creates one Runner per player, AI or human according to the
 * player description. It hands each runner the shared parameters and its athlete, animator,
 * carriage and lane, then starts its Simulation. The logic's on-your-marks, ready and go events
 * become flags on every runner, and a false start cancels all of them. The logic is resumed
 * through callbacks: per player once the runner is back at the start, and for the launch after a
 * fade out and in.
 */
using System;
using System.Collections;
using System.Linq;
using SportGamesCollection.Audio;
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.BaseGameLogicModeRunning;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Running;
using UnityEngine;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.DashRun
{
	public class RunningDashUIController : BaseRunningUIController
	{
		private static ILogContext Log = new LogContext("RunningDashUIController");

		public string SprintActionName;
		public ButtonSmashing.Configuration SprintMashingConfig;
        /// <summary>
        /// Passed to every runner as the factor from mashing intensity to velocity.
        /// </summary>
        public float PlayerVelocityFactor = 3.0f;
		private GameLogicModeRunningDash gameLogic;
		private Runner[] runners;

		protected override void Setup(BaseGameLogicModeRunning baseGameLogic)
		{
			base.Setup(baseGameLogic);
			// Prepare and every event handler read this field.
			gameLogic = baseGameLogic as GameLogicModeRunningDash;
			gameLogic.OnOnYourMarks.AddListener(OnOnYourMarks);
			gameLogic.OnReady.AddListener(OnReady);
			gameLogic.OnGo.AddListener(OnGo);
			gameLogic.OnFalseStart.AddListener(OnFalseStart);
			Log.I("Starting");
		}

		protected void OnFalseStart(System.Action callback, int playerIndex)
		{
			SFXHeartbeat.Stop();
			StartCoroutine(FalseStartCoroutine(callback, playerIndex));
		}
		
		/// <summary>
		/// Everything before the first yield runs inside StartCoroutine, so the callback fires
		/// synchronously. IsReadyForStart is cleared first, so any later WaitForRunnerReady waits
		/// until each runner has finished its cancel sequence.
		/// </summary>
		protected IEnumerator FalseStartCoroutine(System.Action callback, int playerIndex)
		{
			CrowdNoise.Instance.TriggerFrown();
			for (var i = 0; i < gameLogic.PlayerStates.Length; ++i)
			{
				// Every runner is cancelled, not only the one who false-started;
				// CancelByPlayerIndex tells each whether to foul or just stop.
				runners[i].Cancel = true;
				runners[i].CancelByPlayerIndex = playerIndex;
				runners[i].IsReadyForStart = false;
			}
			Log.I("False start by {0}", playerIndex);
			callback();
			yield break;
		}

		protected override void OnWaitForPlayerReady(System.Action callback, int playerIndex)
		{
			Log.I("WAIT FOR {0}", playerIndex);
			StartCoroutine(WaitForRunnerReady(runners[playerIndex], callback));
		}

		private IEnumerator WaitForRunnerReady(Runner r, System.Action callback)
		{
			// Disqualified players are passed at once.
			if (!r.PlayerState.IsDisqualified) {
				while (!r.IsReadyForStart) {
					yield return null;
				}
			}
			Log.I("{0} is ready now", r.PlayerState.Index);
			callback();
		}

		protected override void OnEveryoneReadyForLaunch(System.Action callback)
		{
			StartCoroutine(EveryoneReadyForLaunchCoroutine(callback));
		}

		public Runner GetRunnerFor(int playerIndex)
		{
			return runners[playerIndex];
		}

		protected IEnumerator EveryoneReadyForLaunchCoroutine(System.Action callback)
		{
			// Runners get ReadyForStart while the screen is dark. Two frames then pass so they can
			// reset before the HUDs show and the screen fades in.
			yield return ScreenFader.WaitForFadeOut("Fade");
			for (var i = 0; i < gameLogic.PlayerStates.Length; ++i)
			{
				runners[i].ReadyForStart = true;
			}

			yield return null;
			yield return null;
			
			ShowAllHUDs();
			
			yield return ScreenFader.WaitForFadeIn("Fade");
			callback();
		}

		private void OnOnYourMarks()
		{
			SFXHeartbeat.Play();
			RunnerCameras.SetActive(true);
			StartLineCamera.SetActive(false);
			Log.I("ON YOUR MARKS");
			for (var i = 0; i < gameLogic.PlayerStates.Length; ++i)
			{
				runners[i].OnYourMarks = true;
				
				var anyPlayerState = gameLogic.PlayerStates[i];
				var playerState = (BaseRunningPlayerState) anyPlayerState;
				
				// Indexed by the player's Index, not the loop counter; disqualified players get no
				// athlete camera.
				AthleteCameras[playerState.Index].SetActive(!playerState.IsDisqualified);
			}
		}

		private void OnReady()
        {
        	Log.I("READY");
        	for (var i = 0; i < gameLogic.PlayerStates.Length; ++i)
        	{
        		runners[i].Ready = true;
        	}
        }

        private void OnGo()
        {
        	SFXStartingPistol.Play();
        	SFXHeartbeat.Stop();
        	Log.I("GO");
        	for (var i = 0; i < gameLogic.PlayerStates.Length; ++i)
        	{
        		runners[i].Go = true;
        	}
        }

        protected override void Prepare()
        {
	        // One slot per player. The loop below runs over the scene athletes, and those from
	        // PlayerStates.Length on are hidden.
	        runners = new Runner[gameLogic.PlayerStates.Length];
	        
	        var sharedParameters = new Runner.SharedParameters {
				ButtonMashingConfig = SprintMashingConfig,
				GameLogic = gameLogic,
				PlayerVelocityFactor = PlayerVelocityFactor
	        };
	        for (var i = 0; i < Athletes.Length; ++i)
	        {
		        if (i < gameLogic.PlayerStates.Length)
		        {
			        Athletes[i].SetActive(true);
			        Athletes[i].transform.SetParent(AthleteCarriages[i].transform);
			        var anyPlayerState = gameLogic.PlayerStates[i];
			        var playerState = anyPlayerState as BaseRunningPlayerState;
				    // IsComputer picks AIRunner; otherwise a HumanRunner reads SprintActionName.
				    if (playerState.Description.IsComputer) {
					    runners[i] = new AIRunner(playerState);
				    }
				    else {
					    runners[i] = new HumanRunner(playerState, SprintActionName);
				    }
				    runners[i].Parameters = sharedParameters;
			        runners[i].AthleteObject = Athletes[i];
			        runners[i].AthleteAnimator = Athletes[i].GetComponent<Animator>();
			        runners[i].Carriage = AthleteCarriages[i].transform;
			        runners[i].Lane = PerAthleteRunningLanes[i];
			        // Every Simulation, and the AI press generator, runs as a coroutine on this
			        // component.
			        StartCoroutine(runners[i].Simulation(this));
		        }
		        else
		        {
			        Athletes[i].SetActive(false);
		        }
	        }
	    }
	}
}
