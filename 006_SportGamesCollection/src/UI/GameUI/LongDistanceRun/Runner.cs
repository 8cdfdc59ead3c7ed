/*
 * Simulates one athlete per player over repeated rounds: Simulation waits for the controller's
 * ReadyForStart and Go flags, polls the subclass's ready button, then hands off to two coroutines.
 * VelocitySyncRoutine counts down stumbles, refills stamina and moves the carriage along the lane
 * from the game-logic distance, while InputHandlingRoutine turns sprint presses into stamina loss,
 * a timed speed bonus and a velocity. Both share the stumble and bonus fields and the player
 * state, and both are stopped once the player finishes.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using VALTERO.Logging;
using System.Collections;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun {
	using LongDistancePlayerState = GameLogicModeRunningLongDistance.LongDistancePlayerState;
	
	public abstract class Runner {
		[Serializable]
		public class SharedParameters {
			[HideInInspector] public BaseGameLogicModeRunning GameLogic;
			public float StaminaReplenishRate;
			public float BaseVelocity;
			public float StaminaDepletionSpeed;
			public float SpeedBonusPerStamina;
			public float SpeedBonusDurationPerStamina;
			public float MaximumSpeed;
		}

		private class GoEvent : UnityEvent<Runner, float> { }

		protected ILogContext Log;
		public GameObject AthleteObject;
		public Animator AthleteAnimator;
		public Transform Carriage;
		public RunningLane Lane;
		public SharedParameters Parameters;

		/// <summary>
		/// ReadyForStart and Go are raised from outside to release Simulation's waits;
		/// IsReadyForStart is raised by Simulation and polled by the controller.
		/// </summary>
		public bool ReadyForStart;
		public bool Ready;
		public bool Go;
		public bool IsReadyForStart;

		public float StumblingTimeLeft;
		public float StumblingVelocity;

		public float CurrentSpeedBonus;
		public float SpeedBonusDuration;

		public UnityEvent<Runner, float> OnGo = new GoEvent();

		protected abstract bool IsButtonPressed();
		protected abstract bool IsReadyHeld();

		public LongDistancePlayerState PlayerState { get; private set; }

		public Runner(LongDistancePlayerState playerState) {
			Log = new LogContext("Runner[" + playerState.Index + "]");
			PlayerState = playerState;
		}

		public void Stumble(float time, float stumbleVelocity) {
			StumblingTimeLeft = time;
			StumblingVelocity = stumbleVelocity;
		}
		
		public virtual IEnumerator Simulation(MonoBehaviour coroutineContext) {
			var fixedUpdate = new WaitForFixedUpdate();
			while(!PlayerState.IsDisqualified) {
				// RESET
				Log.I("New round");
				Ready = false;
				Go = false;
				IsReadyForStart = true;
				StumblingTimeLeft = 0.0f;
				StumblingVelocity = 0.0f;
				CurrentSpeedBonus = 0.0f;
				SpeedBonusDuration = 0.0f;
				PlayerState.Stamina = 1.0f;
				PlayerState.IsBoosting = false;
				
				Log.I("Waiting for ready-for-start");

				// Wait until the runner is told to wait to begin
				while(!ReadyForStart) {
					yield return fixedUpdate;
				}

				// It is cleared at once so the next round waits for a fresh signal.
				ReadyForStart = false;
				
				// Sync velocities immediately
				var velocitySyncRoutine = coroutineContext.StartCoroutine(VelocitySyncRoutine());
				Coroutine inputHandlingRoutine = null;

				// RUNNER READIED FOR START

				AthleteObject.SetActive(true);
				AthleteAnimator.Rebind();
				AthleteAnimator.SetLayerWeight(AthleteAnimator.GetLayerIndex("HandoverBaton"), 0.0f);
				// Advancing the freshly rebound animator by a random 0 to 2 seconds puts the
				// athletes at different points of their animation.
				AthleteAnimator.Update(UnityEngine.Random.Range(0.0f, 2.0f));
				
				// Wait until key pressed
				while(!IsReadyHeld()) {
					yield return fixedUpdate;
				}
				AthleteAnimator.SetTrigger("Ready");

				PlayerState.Ready = true;

				bool wasEarly = false;

				// Wait until the game signals it
				while(!Go) {
					// Letting go of ready at any fixed step before Go counts as an early start.
					if(!IsReadyHeld()) {
						wasEarly = true;
					}
					yield return fixedUpdate;
				}

				AthleteAnimator.SetTrigger("Go");

				float reactionTime = 0.0f;
				if(wasEarly) {
					// An early release skips the reaction timing and the OnGo event and starts a 2
					// s stumble at velocity 2.
					Stumble(2.0f, 2.0f);
				} else {
					// Wait till the key is unpressed
					while(IsReadyHeld()) {
						// Counts fixed steps until release: ten 0.02 s steps give 0.2 s, under the
						// 0.25 s needed for a perfect start.
						reactionTime += Time.fixedDeltaTime;
						yield return fixedUpdate;
					}

					OnGo.Invoke(this, reactionTime);
				}

				yield return fixedUpdate;
				
				// The wasEarly check is needed because an early start leaves reactionTime at zero.
				if(reactionTime < 0.25f && !PlayerState.HasFalseStart && !wasEarly) {
					AthleteAnimator.SetBool("Perfect", true);
				}

				inputHandlingRoutine = coroutineContext.StartCoroutine(InputHandlingRoutine());

				while(!PlayerState.Finished) {
					yield return fixedUpdate;
				}

				if(velocitySyncRoutine != null) {
					Log.I("Stopping velocity sync routine");
					coroutineContext.StopCoroutine(velocitySyncRoutine);
				}

				if(inputHandlingRoutine != null) {
					Log.I("Stopping input handling routine");
					coroutineContext.StopCoroutine(inputHandlingRoutine);
				}
				
				AthleteAnimator.SetBool("Stumbling", false);
				PlayerState.IsBoosting = false;
				

				// During the finish run-out IsReadyForStart stays false, so the controller's
				// readiness wait blocks until it ends.
				IsReadyForStart = false;
				float tOn = 0.0f;
				float v = PlayerState.Velocity;

				float actualPhysicalLaneLength = Lane.Length;
				Vector3 direction = Carriage.transform.forward;
				Vector3 athleteLocalPosition = AthleteObject.transform.localPosition;

				while(tOn < 3.0f) {
					AthleteAnimator.SetFloat("Velocity", v);
					// Lerp clamps its factor, so velocity falls from the finish speed to zero over
					// the first second; the athlete then stands still for the remaining two before
					// snapping back to its stored local position.
					v = Mathf.Lerp(PlayerState.Velocity, 0.0f, tOn);
					AthleteObject.transform.position += direction * v * Time.fixedDeltaTime;
					tOn += Time.fixedDeltaTime;
					yield return fixedUpdate;
				}
				AthleteObject.transform.localPosition = athleteLocalPosition;
				IsReadyForStart = true;
			}
		}

		private IEnumerator VelocitySyncRoutine() {
			Log.I("Velocity sync routine started");

			var fixedUpdate = new WaitForFixedUpdate();

			var actualPhysicalLaneLength = Lane.Length;

			while(true) {
				// Stamina refills only while not stumbling, and this runs alongside the drain in
				// InputHandlingRoutine, so while boosting the net change is the refill minus the
				// drain.
				if(StumblingTimeLeft > 0.0f) {
					StumblingTimeLeft -= Time.fixedDeltaTime;
				} else {
					PlayerState.Stamina = Mathf.Clamp01(PlayerState.Stamina + Parameters.StaminaReplenishRate * Time.fixedDeltaTime);
				}
				AthleteAnimator.SetFloat("Velocity", StumblingTimeLeft > 0.0f ? StumblingVelocity : PlayerState.Velocity);
				AthleteAnimator.SetBool("Stumbling", StumblingTimeLeft > 0.0f);

				// Game-logic distance is mapped onto the physical lane: 200 of 400 on a 100-unit
				// lane puts the carriage at 50.
				Carriage.transform.position = Lane.LookupPosition(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
				Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
				yield return fixedUpdate;
			}
		}

		private IEnumerator InputHandlingRoutine() {
			Log.I("Input handling routine started");

			var fixedUpdate = new WaitForFixedUpdate();

			while(true) {
				// Boosting is cleared every step and set again only while sprint is held outside a
				// stumble.
				PlayerState.IsBoosting = false;
				if(IsButtonPressed() && StumblingTimeLeft <= 0.0f) {
					PlayerState.IsBoosting = true;
					// Compute how much stamina will be depleted
					float staminaToDeplete = Parameters.StaminaDepletionSpeed * Time.fixedDeltaTime;
					// Stamina must exceed one step's cost; at or below it, stamina and both bonus
					// values are zeroed and the runner stumbles for 2 s.
					if(PlayerState.Stamina > staminaToDeplete) {
						PlayerState.Stamina -= staminaToDeplete;

						// Increase speed bonus and its duration
						CurrentSpeedBonus += staminaToDeplete * Parameters.SpeedBonusPerStamina;
						SpeedBonusDuration += staminaToDeplete * Parameters.SpeedBonusDurationPerStamina;
					} else {
						// Stamina ran out: Reset parameters and stumble
						PlayerState.Stamina = 0.0f;
						CurrentSpeedBonus = 0.0f;
						SpeedBonusDuration = 0.0f;
						Stumble(2.0f, 2.0f);
					}
				}

				// Update speed bonus
				if(SpeedBonusDuration > 0.0f) {
					SpeedBonusDuration -= Time.fixedDeltaTime;
				} else {
					CurrentSpeedBonus = 0.0f;
				}

				// Select target velocity according to stumbling state and current input state
				float targetVelocity;
				if(StumblingTimeLeft > 0.0f) {
					targetVelocity = StumblingVelocity;
				} else {
					targetVelocity = Mathf.Min(Parameters.MaximumSpeed, Parameters.BaseVelocity + CurrentSpeedBonus);
				}

				// Approach target velocity
				PlayerState.Velocity = Mathf.MoveTowards(PlayerState.Velocity, targetVelocity, Time.fixedDeltaTime * 5.0f);

				yield return fixedUpdate;
			}
		}
	}
}
