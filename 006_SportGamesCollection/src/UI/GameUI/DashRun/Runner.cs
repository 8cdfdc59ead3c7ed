/*
 * Base of one lane's runner. Simulation is a fixed-step coroutine that plays round after round
 * until the player is disqualified, advancing on flags the UI controller sets. Each round starts
 * VelocitySyncRoutine, which places the carriage from PlayerState.Distance. From on-your-marks it
 * also runs InputHandlingRoutine, which turns presses reported by the subclass's IsButtonPressed
 * into PlayerState.Velocity through ButtonSmashing. A cancel stops both routines and plays a stop
 * or foul sequence before the next round; a finish lets the athlete coast out.
 */
using System.Collections;
using static SportGamesCollection.GameLogic.BaseGameLogicModeRunning;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.PuzzleLogic;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.DashRun
{
	public abstract class Runner
	{
		/// <summary>
		/// One instance is shared by every runner of a race.
		/// </summary>
		public class SharedParameters
		{
			public BaseGameLogicModeRunning GameLogic;
			public ButtonSmashing.Configuration ButtonMashingConfig;
			public float PlayerVelocityFactor;
		}

		private class GoEvent : UnityEvent<Runner, float> {}

		protected ILogContext Log;
		public GameObject AthleteObject;
		public Animator AthleteAnimator;
		public Transform Carriage;
		public RunningLane Lane;
		public BaseRunningPlayerState PlayerState { get; private set; }
		public SharedParameters Parameters;

		/// <summary>
		/// Fires once per round at the first press, with the seconds counted since Go. The private
		/// GoEvent subclass is needed because the two-argument UnityEvent is abstract.
		/// </summary>
		public UnityEvent<Runner, float> OnGo = new GoEvent();

		/// <summary>
		/// Requests written by RunningDashUIController and polled by Simulation. IsReadyForStart is
		/// the runner's own answer, true while it idles at the start.
		/// </summary>
		public bool ReadyForStart = false;
		public bool OnYourMarks = false;
		public bool Ready = false;
		public bool Go = false;
		public bool Cancel = false;
		public int CancelByPlayerIndex = 0;
		
		public bool IsReadyForStart;

		public float StumblingTimeLeft;
		public float StumblingVelocity;

		public Runner(BaseRunningPlayerState playerState)
		{
			Log = new LogContext("Runner[" + playerState.Index + "]");
			PlayerState = playerState;
		}

		/// <summary>
		/// Only changes the animation: VelocitySyncRoutine plays StumblingVelocity and the
		/// Stumbling flag until the time runs out, while PlayerState.Velocity stays as it is.
		/// </summary>
		public void Stumble(float time, float stumbleVelocity)
		{
			StumblingTimeLeft = time;
			StumblingVelocity = stumbleVelocity;
		}

		public virtual IEnumerator Simulation(MonoBehaviour coroutineContext)
		{
			var wffu = new WaitForFixedUpdate();
			while (!PlayerState.IsDisqualified)
			{
				Log.I("New round");
				OnYourMarks = false;
				Ready = false;
				Go = false;
				Cancel = false;
				CancelByPlayerIndex = -1;
				IsReadyForStart = true;
				StumblingTimeLeft = 0.0f;
				StumblingVelocity = 0.0f;
				PlayerState.Velocity = 0.0f;
				Log.I("Waiting for ready-for-start");
				while (!ReadyForStart)
				{
					yield return wffu;
				}

				// Cleared so the next round waits for a new request.
				ReadyForStart = false;
				var velocitySyncRoutine = coroutineContext.StartCoroutine(VelocitySyncRoutine());
				Coroutine inputHandlingRoutine = null;
				
				AthleteObject.SetActive(true);
				AthleteAnimator.Rebind();
				AthleteAnimator.SetLayerWeight(AthleteAnimator.GetLayerIndex("HandoverBaton"), 0.0f);
				// Advancing the animator by a random 0–2 s starts each runner at a different point
				// in its idle animation.
				AthleteAnimator.Update(Random.Range(0.0f, 2.0f));
				Log.I("Waiting for on-your-marks");
				while (!OnYourMarks && !Cancel)
				{
					yield return wffu;
				}

				if (!Cancel)
				{
					// Input is watched from on-your-marks on, so a press before Go is caught; its
					// reaction time stays zero because time is only counted after Go.
					inputHandlingRoutine = coroutineContext.StartCoroutine(InputHandlingRoutine());
						
					AthleteAnimator.SetTrigger("OnYourMarks");
					while (!Ready && !Cancel)
					{
						yield return wffu;
					}

					if (!Cancel)
					{
						AthleteAnimator.SetTrigger("Ready");
						while (!Go && !Cancel)
						{
							yield return wffu;
						}

						if (!Cancel)
						{
							// Once Go is set, Cancel is no longer checked, and the round ends only
							// at the finish.
							while (!PlayerState.Finished)
							{
								yield return wffu;
							}
						}
					}
				}

				if (velocitySyncRoutine != null) {
					Log.I("Stopping velocity sync routine");
					coroutineContext.StopCoroutine(velocitySyncRoutine);
				}

				if (inputHandlingRoutine != null) {
					Log.I("Stopping input handling routine");
					coroutineContext.StopCoroutine(inputHandlingRoutine);
				}

				// Stays false through the cancel or coast sequence, so WaitForRunnerReady holds
				// the logic until the runner is back at the start.
				IsReadyForStart = false;
				if (Cancel)
				{
					if (CancelByPlayerIndex != PlayerState.Index)
					{
						Log.I("Round cancelled by someone other");
						for (var waitFor = Random.Range(0.2f, 1.2f); (waitFor -= Time.fixedDeltaTime) > 0.0f;)
						{
							yield return wffu;
						}

						AthleteAnimator.SetTrigger("Stop");
						for (var waitFor = Random.Range(3.2f, 4.8f); (waitFor -= Time.fixedDeltaTime) > 0.0f;)
						{
							yield return wffu;
						}
					}
					else
					{
						Log.I("Round cancelled by me");
						// The runner who false-started slows from its velocity to zero over one
						// second, integrating distance locally in d. The value d maps onto the
						// lane as d / DistanceToCover * Lane.Length, so 50 of 100 on a 120-long
						// lane is 60.
						var tOn = 0.0f;
						var v = PlayerState.Velocity;
						var d = PlayerState.Distance;

						var actualPhysicalLaneLength = Lane.Length;
						AthleteAnimator.SetTrigger("Foul");
						while (tOn < 1.0f)
						{
							v = Mathf.Lerp(PlayerState.Velocity, 0.0f, tOn);
							AthleteAnimator.SetFloat("Velocity", v);
							d += v * Time.fixedDeltaTime;
							Carriage.transform.position = Lane.LookupPosition(d / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
							Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
							tOn += Time.fixedDeltaTime;
							yield return wffu;
						}
						for (var waitFor = Random.Range(1.2f, 1.8f); (waitFor -= Time.fixedDeltaTime) > 0.0f;)
						{
							yield return wffu;
						}
					}

					Log.I("Cancel complete, could start over now");
				}
				else
				{
					var tOn = 0.0f;
					var v = PlayerState.Velocity;
					var actualPhysicalLaneLength = Lane.Length;
					var direction = Carriage.transform.forward;
					// Mathf.Lerp clamps at 1, so velocity reaches zero after one second and the
					// last two seconds only hold still. The athlete moves in a straight line along
					// the carriage's forward direction, not along the lane.
					while (tOn < 3.0f)
					{
						AthleteAnimator.SetFloat("Velocity", v);
						v = Mathf.Lerp(PlayerState.Velocity, 0.0f, tOn);
						AthleteObject.transform.position += direction * v * Time.fixedDeltaTime;
						tOn += Time.fixedDeltaTime;
						yield return wffu;
					}
				}

				IsReadyForStart = true;
			}
			Log.I("Disqualified with {0} false starts", PlayerState.FalseStartCount);
		}

		private IEnumerator VelocitySyncRoutine()
		{
			var wffu = new WaitForFixedUpdate();
			Log.I("Velocity sync routine started");
			var actualPhysicalLaneLength = Lane.Length;
			while (true)
			{
				if (StumblingTimeLeft > 0.0f) {
					StumblingTimeLeft -= Time.fixedDeltaTime;
				}
				
				AthleteAnimator.SetFloat("Velocity", StumblingTimeLeft > 0.0f ? StumblingVelocity : PlayerState.Velocity);
				AthleteAnimator.SetBool("Stumbling", StumblingTimeLeft > 0.0f);
				
				// Distance is scaled from race units to lane length every fixed step; the lane
				// length is read once when the routine starts.
				Carriage.transform.position = Lane.LookupPosition(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
				Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
				yield return wffu;
			}
		}

		private IEnumerator InputHandlingRoutine()
		{
			var wffu = new WaitForFixedUpdate();
			Log.I("Input handling routine started");
			var mashing = new ButtonSmashing(Parameters.ButtonMashingConfig);

			var reactionTime = 0.0f;
			while (!IsButtonPressed())
			{
				if (Go)
				{
					reactionTime += Time.fixedDeltaTime;
				}
				yield return wffu;
			}
			
			OnGo.Invoke(this, reactionTime);

			if (this is HumanRunner) {
				Debug.LogError(reactionTime);
			}
			
			AthleteAnimator.SetTrigger("Go");
			// Perfect needs a press after the gun within 0.3 s and no earlier false start.
			if (Go && reactionTime < 0.3f && !PlayerState.HasFalseStart) {
				AthleteAnimator.SetBool("Perfect", true);
			}
			// Before the first tick, PulledUpFrequency is set to the configured expected frequency
			// and one 1/30 s update runs, so the runner leaves the blocks at that state's velocity
			// instead of zero.
			var state = mashing.CurrentState;
			state.PulledUpFrequency = mashing.Config.ExpectedRequency;
			mashing.CurrentState = state;
			mashing.Update(new ButtonSmashing.TickInput { DeltaTime = 1.0 / 30.0f });
			PlayerState.Velocity = ComputeTargetVelocity(mashing);

			while (true)
			{
				if (IsButtonPressed())
				{
					mashing.RegisterPress();
				}
				mashing.Update(new ButtonSmashing.TickInput { DeltaTime = Time.fixedDeltaTime });
				var targetVelocity = ComputeTargetVelocity(mashing);
				// Velocity moves toward the target by at most 3 per second, so going from 2 to 8
				// takes two seconds.
				PlayerState.Velocity = Mathf.MoveTowards(PlayerState.Velocity, targetVelocity , Time.fixedDeltaTime * 3.0f);
				
				yield return wffu;
			}
		}

		protected abstract bool IsButtonPressed();

		/// <summary>
		/// Intensity times PlayerVelocityFactor, e.g. 0.8 × 3 = 2.4.
		/// </summary>
		private float ComputeTargetVelocity(ButtonSmashing mashing)
		{
			return (float)mashing.CurrentState.Intensity * Parameters.PlayerVelocityFactor;
		}
		
	}
}
