/*
 * Base for one relay team's runner. Simulation is a per-round state machine that waits on flags
 * set from outside (ReadyForStart, OnYourMarks, Ready, Go, Cancel), places the athletes and starts
 * helper coroutines on the supplied context. InputHandlingRoutine turns sprint presses into
 * PlayerState.Velocity through button mashing. VelocitySyncRoutine maps PlayerState.Distance onto
 * lane positions and starts SwitchRunner near each relay point. SwitchRunner, FirstQTE and
 * StartBoost share runnerIndex, switchRunner, firstResult and the boost flag to carry out a
 * handover.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.GameLogicModeRunningRelay;
using System;
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.PuzzleLogic;
using VALTERO.Logging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.RelayRun
{
	public abstract class Runner : MonoBehaviour
	{
		protected ILogContext Log;

		public GameObject[] AthleteObjects;
		public Animator[] AthleteAnimators;
		public Transform Carriage;
		public RunningLane Lane;
		public SharedParameters Parameters;

		public bool ReadyForStart;
		public bool OnYourMarks;
		public bool Ready;
		public bool Go;
		public bool Cancel;
		public int CancelByPlayerIndex;

		public bool IsReadyForStart;

		/// <summary>
		/// VelocitySyncRoutine counts this down each fixed step, and while it is above zero the
		/// animator shows stumbling at StumblingVelocity.
		/// </summary>
		public float StumblingTimeLeft;
		public float StumblingVelocity;
		public float CurrentSpeedBonus;
		public float SpeedBonusDuration;
		/// <summary>
		/// Index into AthleteObjects and AthleteAnimators of the athlete now carrying the baton. It
		/// is reset to 0 each round and raised by SwitchRunner.
		/// </summary>
		private int runnerIndex;
		private GameObject runnerRoot;
		/// <summary>
		/// Set by a secondary press during the handover or by FirstQTE once the QTE ends, and
		/// SwitchRunner waits for it.
		/// </summary>
		private bool switchRunner;
		private MonoBehaviour coroutineContext;
		protected abstract bool IsButtonPressed();
		protected abstract bool IsSecondaryButtonPressed();
		
		
		/// <summary>
		/// Distance gap kept between the outgoing and incoming athletes during a handover.
		/// </summary>
		private const float minPlayerDistance = 0.8f;
		/// <summary>
		/// Head start of the incoming athlete, and also how far before the relay point, less the
		/// gap, a handover begins.
		/// </summary>
		private const float playerStartSwtichingDistance = 8;
		/// <summary>
		/// Stops VelocitySyncRoutine from starting a second SwitchRunner while one is running.
		/// </summary>
		private bool isSwitchRunnerRoutineActive;

		//QTE related stuff
		private QTEResult firstResult;
		private bool isBoostActive;
		
		private QTEResult qteResult;
		
		[Serializable]
		public class SharedParameters
		{
			public GameLogicModeRunningRelay GameLogic;
			public ButtonSmashing.Configuration ButtonMashingConfig;
			public float PlayerVelocityFactor;
			
			public float StumbleTime;
			public float StumbleVelocity;
			public float QTEMaxPressTime;
			public float BoostTime;
			public float BoostOkTime;
			public float BoostVelocity;
		}

		public Runner(RunningRelayPlayerState playerState)
		{
			this.Log = new LogContext($"Runner[{playerState.Index}]");
			this.PlayerState = playerState;
		}

		public RunningRelayPlayerState PlayerState { get; private set; }
		public UnityEvent<Runner,float> OnGo = new GoEvent();
		
		public void Stumble(float time, float stumbleVelocity)
		{
			StumblingTimeLeft = time;
			StumblingVelocity = stumbleVelocity;
		}
		
		class GoEvent : UnityEvent<Runner,float>
		{
		}

		public virtual IEnumerator Simulation(MonoBehaviour coroutineContext)
		{
			var wff = new WaitForFixedUpdate();
			
			this.coroutineContext = coroutineContext;
			if (runnerRoot == null)
			{
				runnerRoot = new GameObject("runnerRoot");
				runnerRoot.transform.parent = AthleteObjects[runnerIndex].transform.parent.parent;
			}

			while (!PlayerState.IsDisqualified)
			{
				Log.I("New round");

				OnYourMarks = false;
				Ready = false;
				Go = false;
				Cancel = false;
				CancelByPlayerIndex = -1;
				IsReadyForStart = true;
				StumblingTimeLeft = 0;
				StumblingVelocity = 0;
				PlayerState.Velocity = 0;
				runnerIndex = 0;

				Log.I("Waiting for ready-for-start");
				while (!ReadyForStart)
					yield return wff;
				ReadyForStart = false;

				var velocitySyncRoutine = coroutineContext.StartCoroutine(VelocitySyncRoutine());
				Coroutine inputHandlingRoutine = null;

				foreach (var runner in AthleteObjects)
				{
					runner.SetActive(true);
					runner.transform.parent = runnerRoot.transform;
				}
				
				foreach (var animator in AthleteAnimators)
				{
					animator.Rebind();
					animator.SetLayerWeight(animator.GetLayerIndex("HandoverBaton"), 1);
					// A random 0–2 s advance keeps the athletes' idle cycles out of step.
					animator.Update(UnityEngine.Random.Range(0,2f));
				}

				for (var i = 1; i < AthleteObjects.Length; i++)
				{
					AthleteAnimators[i].SetTrigger("Ready");
				}
				
				AthleteAnimators[runnerIndex].SetBool("RelayEnabled", true);
				
				for (var i = 0; i < AthleteObjects.Length; i++)
				{
					var actualPhysicalLaneLength = Lane.Length;
					// Athlete i starts i relay legs into the race, scaled to lane length. With
					// RelayDistance 100, DistanceToCover 400 and lane length 200, athlete 2 stands
					// 100 lane units in.
					AthleteObjects[i].transform.position = Lane.LookupPosition(i * Parameters.GameLogic.RelayDistance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
					AthleteObjects[i].transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(i * Parameters.GameLogic.RelayDistance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
				}
				
				
				Log.I("Waiting for on-your-marks");
				// Every wait also watches Cancel, so a cancel at any stage drops straight to the
				// cleanup below.
				while (!OnYourMarks && !Cancel)
					yield return wff;

				if (!Cancel)
				{
					// Input handling starts at on-your-marks, so presses made before Go are
					// already seen by it.
					inputHandlingRoutine = coroutineContext.StartCoroutine(InputHandlingRoutine());

					AthleteAnimators[runnerIndex].SetTrigger("OnYourMarks");
					while (!Ready && !Cancel)
						yield return wff;

					if (!Cancel)
					{
						AthleteAnimators[runnerIndex].SetTrigger("Ready");
					
						while (!Go && !Cancel)
							yield return wff;

						if (!Cancel)
						{
							while (!PlayerState.Finished)
								yield return wff;
						}
					}
				}
				
				// Both helpers are stopped before the outcome is animated, so only the code below
				// moves the athletes.
				if (velocitySyncRoutine != null)
				{
					Log.I("Stopping velocity sync routine");
					coroutineContext.StopCoroutine(velocitySyncRoutine);
				}
				
				if (inputHandlingRoutine != null)
				{
					Log.I("Stopping input handling routine");
					coroutineContext.StopCoroutine(inputHandlingRoutine);
				}
				
				IsReadyForStart = false;

				if (Cancel)
				{
					// Another player caused the cancel, so this athlete stops after a random delay
					// and then pauses.
					if (CancelByPlayerIndex != PlayerState.Index)
					{
						Log.I("Round cancelled by someone other");
						for (var waitFor = UnityEngine.Random.Range(0.2f, 1.2f); (waitFor -= Time.fixedDeltaTime) > 0f;) {
							yield return wff;
						}
						AthleteAnimators[runnerIndex].SetTrigger("Stop");
						for (var waitFor = UnityEngine.Random.Range(3.2f, 4.8f); (waitFor -= Time.fixedDeltaTime) > 0f;) {
							yield return wff;
						}
					}
					else
					{
						Log.I("Round cancelled by me");
						// This player caused the cancel, so velocity falls linearly from its
						// current value to zero over 1 s while the carriage moves on along the
						// lane.
						var tOn = 0f;
						var v = PlayerState.Velocity;
						var d = PlayerState.Distance;
						var actualPhysicalLaneLength = Lane.Length;
						AthleteAnimators[runnerIndex].SetTrigger("Foul");
						
						while (tOn < 1f)
						{
							AthleteAnimators[runnerIndex].SetFloat("Velocity", v);
							v = Mathf.Lerp(PlayerState.Velocity, 0, tOn);
							d += v * Time.fixedDeltaTime;
							Carriage.transform.position = Lane.LookupPosition(d / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
							Carriage.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
							tOn += Time.fixedDeltaTime;
							yield return wff;
						}

						for (var waitFor = UnityEngine.Random.Range(1.2f, 1.8f); (waitFor -= Time.fixedDeltaTime) > 0f;) {
							yield return wff;
						}
					}
					
					
					Log.I("Cancel complete, could start over now");
				}
				else
				{
					var tOn = 0f;
					var v = PlayerState.Velocity;
					var actualPhysicalLaneLength = Lane.Length; 
					var direction = Carriage.transform.forward;
					// Mathf.Lerp clamps tOn, so velocity reaches zero after 1 s and the remaining
					// 2 s leave the athlete still.
					while (tOn < 3)
					{
						AthleteAnimators[runnerIndex].SetFloat("Velocity", v);
						v = Mathf.Lerp(PlayerState.Velocity, 0, tOn);
						AthleteObjects[runnerIndex].transform.position += direction * v * Time.fixedDeltaTime;
						tOn += Time.fixedDeltaTime;
						yield return wff;
					}
					
					// After a finished race this coroutine idles until stopped and does not start
					// another round.
					for (;;)
					{
						yield return wff;
					}
				}

				// Reached only after a cancel, before the next round begins.
				IsReadyForStart = true;
			}

			
			
			// Reached only once the player is disqualified.
			Log.I("Disqualified with {0} false starts", PlayerState.FalseStartCount);
		}

		private IEnumerator VelocitySyncRoutine()
		{
			var wff = new WaitForFixedUpdate();

			Log.I("Velocity sync routine started");

			var actualPhysicalLaneLength = Lane.Length;

			for (;;)
			{
				
				// Example: RelayDistance 100 at runnerIndex 0 starts the handover at distance 91.2
				// (100 − 0.8 − 8). The last athlete never starts one.
				if(runnerIndex < AthleteObjects.Length-1 && !PlayerState.Finished && PlayerState.Distance >= ((runnerIndex+1) * Parameters.GameLogic.RelayDistance) - minPlayerDistance - playerStartSwtichingDistance &&
				   !PlayerState.IsInRunnerSwitching && ! isSwitchRunnerRoutineActive)
				{
					coroutineContext.StartCoroutine(SwitchRunner());
				}
				
				if (StumblingTimeLeft > 0)
					StumblingTimeLeft -= Time.fixedDeltaTime;
				
				AthleteAnimators[runnerIndex].SetFloat("Velocity", StumblingTimeLeft > 0 ? StumblingVelocity : PlayerState.Velocity);
				AthleteAnimators[runnerIndex].SetBool("Stumbling", StumblingTimeLeft > 0);

				if (!PlayerState.Finished)
				{
					AthleteObjects[runnerIndex].transform.position = Lane.LookupPosition(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
					AthleteObjects[runnerIndex].transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(PlayerState.Distance / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));

					Carriage.transform.position = AthleteObjects[runnerIndex].transform.position;
					Carriage.transform.rotation = AthleteObjects[runnerIndex].transform.rotation;
					
					// runnerIndex already points at the new athlete here, so the previous one is
					// held 0.8 behind it.
					if (PlayerState.IsInRunnerSwitching)
					{
						var runner = AthleteObjects[runnerIndex-1];
						runner.transform.position = Lane.LookupPosition((PlayerState.Distance - minPlayerDistance) / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
						runner.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection((PlayerState.Distance - minPlayerDistance) / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
					}
				}
				
				yield return wff;
			}
		}
		
		/// <summary>
		/// Brings the next athlete in from 8 m ahead, moves control to it, and then waits for the
		/// switch button or the QTE's end, and then for the QTE's result, before the baton animations.
		/// </summary>
		private IEnumerator SwitchRunner()
		{
			var wff = new WaitForFixedUpdate();
			var actualPhysicalLaneLength = Lane.Length;

			isSwitchRunnerRoutineActive = true;
			Animator oldRunnerAnimator = AthleteAnimators[runnerIndex];
			GameObject nextRunner = AthleteObjects[runnerIndex+1];
			Animator nextRunnerAnimator = AthleteAnimators[runnerIndex + 1];
			switchRunner = false;
			var actualDistance = playerStartSwtichingDistance; // in Meters
			
			nextRunnerAnimator.SetTrigger("Go");

			var coverTime = 0f;
			// coverTime grows by velocity/80 per second, for example 0.0025 per step at velocity
			// 10 with 0.02 s steps. Lerping toward 0 by this growing factor shrinks the 8 m lead
			// ever faster until it drops below 0.1.
			while (!PlayerState.IsInRunnerSwitching)
			{
				coverTime += Time.fixedDeltaTime / 80f * PlayerState.Velocity;
				actualDistance = Mathf.Lerp(actualDistance, 0, coverTime);//In Meters
                	if(actualDistance <= 0.1)
                    {
	                    actualDistance = 0;
                        break;
                    }
    
                var nexRunnerPos = PlayerState.Distance + minPlayerDistance + actualDistance; //Player position in Meters.
                nextRunner.transform.position = Lane.LookupPosition(nexRunnerPos / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength);
                nextRunner.transform.rotation = Quaternion.LookRotation(Lane.LookupDirection(nexRunnerPos / Parameters.GameLogic.DistanceToCover * actualPhysicalLaneLength));
                // The incoming athlete's animation speed rises from 0 to the team's velocity as
                // the lead closes.
                nextRunnerAnimator.SetFloat("Velocity", PlayerState.Velocity * ((playerStartSwtichingDistance-actualDistance) / playerStartSwtichingDistance));

				yield return wff;
			}
			
			PlayerState.IsInRunnerSwitching = true;
			oldRunnerAnimator.SetBool("Stumbling", false);
			runnerIndex++;
			// The new athlete stood 0.8 ahead of the old distance, so adding the gap keeps its
			// position continuous once VelocitySyncRoutine moves it.
			PlayerState.Distance += minPlayerDistance;
			var firstQTE = coroutineContext.StartCoroutine(FirstQTE());
			
			while (!switchRunner)
			{
				AthleteAnimators[runnerIndex].SetFloat("Velocity", StumblingTimeLeft > 0 ? StumblingVelocity : PlayerState.Velocity);
				yield return wff;
			}
			
			// Waits for the QTE coroutine even if the switch button came first, so firstResult is
			// set before it is read below.
			yield return firstQTE;
			
			oldRunnerAnimator.SetTrigger("GiveBaton");
			nextRunnerAnimator.SetTrigger("TakeBaton");
			for (var waitFor = 0.1f; (waitFor -= Time.fixedDeltaTime) > 0f;)
				yield return wff;
			nextRunnerAnimator.SetBool("RelayEnabled",true);
			oldRunnerAnimator.SetBool("RelayEnabled",false);
			yield return wff;

			if (firstResult == QTEResult.Perfect)
			{
				nextRunnerAnimator.SetTrigger("HandoverBatonPerfect");
				nextRunnerAnimator.SetTrigger("SpeedBoost");
			}

			for (var waitFor = 0.2f; (waitFor -= Time.fixedDeltaTime) > 0f;)
				yield return wff;

			// Clearing these lets sprint presses count again and allows the next handover to be
			// scheduled.
			PlayerState.IsInRunnerSwitching = false;
			isSwitchRunnerRoutineActive = false;
			for (var waitFor = 0.5f; (waitFor -= Time.fixedDeltaTime) > 0f;)
				yield return wff;
			
			oldRunnerAnimator.SetTrigger("Stop");
			oldRunnerAnimator.SetFloat("Velocity", 0);
		}

		private IEnumerator FirstQTE()
		{
			// switchRunner is also set here once the QTE has ended, so the baton pass goes ahead even
			// without a secondary press.
			yield return StartQTE(Parameters.QTEMaxPressTime);
			firstResult = qteResult;
			switchRunner = true;
			// A Poor grade slows the runner through Stumble, and a Perfect grade adds
			// BoostVelocity for BoostTime.
			if (firstResult == QTEResult.Poor)
			{
				Stumble(Parameters.StumbleTime, Parameters.StumbleVelocity);
			}
			else if (firstResult == QTEResult.Perfect)
			{
				coroutineContext.StartCoroutine(StartBoost(Parameters.BoostTime));
				AthleteAnimators[runnerIndex].SetTrigger("HandoverBatonPerfect");
			}
		}

		private IEnumerator StartBoost(float time)
		{
			var wff = new WaitForFixedUpdate();
			
			isBoostActive = true;
			for (var waitFor = time; (waitFor -= Time.fixedDeltaTime) > 0f;)
				yield return wff;
			isBoostActive = false;
		
		}

		private IEnumerator InputHandlingRoutine()
		{
			var wff = new WaitForFixedUpdate();

			Log.I("Input handling routine started");

			var mashing = new ButtonSmashing(Parameters.ButtonMashingConfig);
			var reactionTime = 0f;

			// Reaction time grows only after Go, so a press before Go leaves it at 0 and earns no
			// perfect start.
			while (!IsButtonPressed())
			{
				if (Go)
				{
					reactionTime += Time.fixedDeltaTime;
				}
				
				yield return wff;
			}

			AthleteAnimators[runnerIndex].SetTrigger("Go");
			yield return wff;

			// Example: a press 0.2 s after Go sets the Perfect flag unless a false start is
			// already recorded.
			if (reactionTime > 0 && reactionTime < 0.25f && !PlayerState.HasFalseStart)
			{
				AthleteAnimators[runnerIndex].SetBool("Perfect",true);
			}
			
			// Seeds mashing at its expected frequency and ticks it once at 1/30 s, so the runner
			// leaves the blocks at the velocity that frequency gives.
			var state = mashing.CurrentState;
			state.PulledUpFrequency = mashing.Config.ExpectedRequency;
			mashing.CurrentState = state;
			mashing.Update(new ButtonSmashing.TickInput {DeltaTime = 1/30.0});

			PlayerState.Velocity = ComputeTargetVelocity(mashing);

			for (;;)
			{
				// Sprint presses are ignored during a handover, and the velocity target is held at
				// the current value instead.
				if (IsButtonPressed() && !PlayerState.IsInRunnerSwitching)
				{
					mashing.RegisterPress();
				}
			
				if(PlayerState.IsInRunnerSwitching && IsSecondaryButtonPressed())
				{
					switchRunner = true;
				}

				mashing.Update(new ButtonSmashing.TickInput {DeltaTime = Time.fixedDeltaTime});
				var targetVelocity = 0f;
				if (PlayerState.IsInRunnerSwitching)
				{
					targetVelocity = PlayerState.Velocity;
				}
				else
				{
					targetVelocity = ComputeTargetVelocity(mashing) + (isBoostActive ? Parameters.BoostVelocity : 0);
				}
				
				// Velocity changes by at most 3 units per second toward the target, for example
				// 0.06 per 0.02 s step.
				PlayerState.Velocity = Mathf.MoveTowards(PlayerState.Velocity, targetVelocity, Time.fixedDeltaTime * 3);

				yield return wff;
			}
		}

		private float ComputeTargetVelocity(ButtonSmashing mashing)
		{
			// Mashing intensity is scaled by PlayerVelocityFactor to give the target velocity.
			return (float)mashing.CurrentState.Intensity * Parameters.PlayerVelocityFactor;
		}

		protected virtual IEnumerator StartQTE(float maxPressTime)
		{
			// Default QTE: grades OK after one fixed step without reading input, and HumanRunner
			// replaces it.
			var wff = new WaitForFixedUpdate();

			qteResult = QTEResult.OK;
			yield return wff;
		}

		public enum QTEResult
		{
			Perfect,
			Good,
			OK,
			Poor
			
		}

		protected virtual void SetQTE(QTEResult qteResult)
		{
			this.qteResult = qteResult;
		}
	}
}
