/*
 * Runs a running race as a sequence of attempts, repeated until every player has finished or been
 * disqualified. Each attempt resets per-run state and waits for every player's ready signal in
 * parallel, then for the group signal. It then runs the subclass pre-start phase, which may cancel
 * the attempt. Otherwise it steps the race on fixed updates: it ranks players, advances distance
 * by velocity, and marks finishers until none are left running. The false-start count survives
 * across attempts, so disqualification can build up over restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALTERO.Logging;
using SportGamesCollection.UI.GameUI;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
	/// <summary>
	/// Core game logic for a running discipline.
	/// </summary>
	public abstract class BaseGameLogicModeRunning : BaseGameLogicMode
	{
		public abstract class BaseRunningPlayerState : PlayerState
		{
			public int FalseStartCount;
			public bool HasFalseStart;
			public float Velocity;
			public float Distance;
			public bool Finished;

			private float finalTimeSeconds;

			public int CurrentPlace;

			public float FinalTimeSeconds
			{
				// Truncates to hundredths rather than rounding: 12.3456 becomes (int)1234.56 =
				// 1234, then 12.34. The stored value keeps full precision.
				get { return (int) (finalTimeSeconds * 100 /** to make last 2 digits count digits*/) / 100f; }
				set { finalTimeSeconds = value; }
			}

			public bool IsDisqualified
			{
				// Two false starts disqualify; FalseStartCount is never reset by Attempt, unlike
				// HasFalseStart.
				get { return FalseStartCount >= 2; }
			}
		}

		/// <summary>
		/// The measure distance to run in the discipline.
		/// </summary>
		public float DistanceToCover;

		public PlayerEventWithCallback OnPlayerReadyForLaunch;

		public GenericEventWithCallback OnEveryoneReadyForLaunch;

		private float runTime;

		public float CurrentRunTime
		{
			get { return runTime; }
		}

		public GenericEvent OnSimulationTick;

		public PlayerEvent OnPlayerFinished;

		public GenericEvent OnAllFinished;

		private static ILogContext Log = new LogContext(nameof(BaseGameLogicModeRunning));

		protected BaseGameLogicModeRunning()
		{
		}

		protected override void BeginGameImpl()
		{
			StartCoroutine(Gameplay());
		}

		protected override IEnumerator InitializationImplementation()
		{
			for (int i = 0; i < PlayerStates.Length; i++)
			{
				yield return null;
			}
		}

		public bool AllPlayersFinished
		{
			get
			{
				for (int i = 0; i < PlayerStates.Length; i++)
				{
					var state = PlayerStates[i] as BaseRunningPlayerState;
					// Disqualified players count as done here, so the simulation loop in Attempt
					// can end without them.
					if (!state.Finished && !state.IsDisqualified)
						return false;
				}

				return true;
			}
		}

		public bool AllPlayersDisqualified
		{
			get
			{
				for (int i = 0; i < PlayerStates.Length; i++)
				{
					var state = PlayerStates[i] as BaseRunningPlayerState;
					if (!state.IsDisqualified)
						return false;
				}

				return true;
			}
		}

		private IEnumerator Gameplay()
		{
			// while games not won, restart
			while(!AllPlayersFinished && !AllPlayersDisqualified)
			{
				yield return StartCoroutine(Attempt());
			}

			OnDisciplineFinished.Invoke();
		}

		protected class PreStartOperation
		{
			public IEnumerator Routine;
			public bool CancelAttempt;
		}

		/// <summary>
		/// Subclasses supply the routine that runs before the start; setting CancelAttempt makes
		/// Attempt return before any movement.
		/// </summary>
		protected abstract PreStartOperation PreStartPhase();

		private IEnumerator Attempt()
		{
			// NOTE (Optimization): This does not need to be a new instance every frame!
			WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

			Log.I("Beginning gameplay");
			runTime = 0;
			for(int i = 0; i < PlayerStates.Length; i++)
			{
				var ps = PlayerStates[i] as BaseRunningPlayerState;
				ps.Velocity = 0;
				ps.CurrentPlace = 0;
				ps.Distance = 0;
				ps.FinalTimeSeconds = 0;
				ps.Finished = false;
				ps.HasFalseStart = false;
			}

			var waits = new List<Coroutine>();
			for(int i = 0; i < PlayerStates.Length; i++)
			{
				// One coroutine per player, so all ready signals are raised together and then
				// awaited in turn.
				waits.Add(StartCoroutine(SignalAndWait(OnPlayerReadyForLaunch, i)));
			}
			Log.I("Waiting for players");
			foreach(var w in waits)
			{
				yield return w;
			}
			Log.I("Players ready!");
			yield return SignalAndWait(OnEveryoneReadyForLaunch);

			PreStartOperation preStartOp = PreStartPhase();
			yield return preStartOp.Routine;

			if (preStartOp.CancelAttempt)
			{
				yield break;
			}

			int[] playerIndices = new int[PlayerStates.Length];
			for(int i = 0; i < PlayerStates.Length; i++)
			{
				playerIndices[i] = i;
			}

			var placementComparer = new PlayerStatePlacementComparer(PlayerStates);

			while (!AllPlayersFinished)
			{
				float dt = Time.fixedDeltaTime;

				// Ranking uses distances from before this tick's movement, so CurrentPlace trails
				// by one step.
				Array.Sort(playerIndices, placementComparer);

				float lastPosition = 0;
				int lastPlace = 0;
				// Dense ranking: equal distances share a place and the next distance takes the
				// following number. For example, 50, 50 and 30 give places 0, 0 and 1.
				// Disqualified players get -1.
				for(int i = 0; i < playerIndices.Length; i++)
				{
					var state = PlayerStates[playerIndices[i]] as BaseRunningPlayerState;
					if(i == 0)
					{
						state.CurrentPlace = lastPlace;
						++lastPlace;
					}
					else
					{
						var sibling = PlayerStates[playerIndices[i - 1]] as BaseRunningPlayerState;
						if (state.IsDisqualified)
						{
							state.CurrentPlace = -1;
						}
						else if(state.Distance == sibling.Distance)
						{
							state.CurrentPlace = sibling.CurrentPlace;
						}
						else
						{
							state.CurrentPlace = lastPlace;
							++lastPlace;
						}
					}
				}

				for(int i = 0; i < PlayerStates.Length; i++)
				{
					var state = PlayerStates[i] as BaseRunningPlayerState;
					if(!state.Finished && !state.IsDisqualified)
					{
						// Set before moving, so the finishing tick records the run time before
						// this step. For example, with runTime 10.00 and dt 0.02, the result is
						// 10.00.
						state.FinalTimeSeconds = CurrentRunTime;
						lastPosition = state.Distance;
						state.Distance += state.Velocity * dt;
						// Hooks get the distance before and after this step, for effects that
						// depend on crossing a point.
						HandleSpecificFrameHandling(i, lastPosition, state.Distance);

						if(state.Distance >= DistanceToCover)
						{
							state.Finished = true;
							OnPlayerFinished.Invoke(i);
						}
					}
				}

				runTime += dt;

				OnSimulationTick.Invoke();
				yield return fixedUpdate;
			}

			OnAllFinished.Invoke();
		}

		protected virtual void HandleSpecificFrameHandling(int playerIndex, float oldPosition, float currentPosition)
		{
		}

		private class PlayerStatePlacementComparer : IComparer<int>
		{
			private readonly PlayerState[] states;

			public PlayerStatePlacementComparer(PlayerState[] states)
			{
				this.states = states;
			}

			/// <summary>
			/// Orders by: not disqualified before disqualified, finished before running, running by
			/// distance with the farthest first, finished by time with the fastest first.
			/// </summary>
			public int Compare(int a, int b)
			{
				var sa = states[a] as BaseRunningPlayerState;
				var sb = states[b] as BaseRunningPlayerState;

				if (sa.IsDisqualified && !sb.IsDisqualified)
				{
					return 1; // disqualified states are kept last
				}

				if (!sa.IsDisqualified && sb.IsDisqualified)
				{
					return -1;
				}

				if (sa.Finished && !sb.Finished)
				{
					return -1; // finished states are kept first
				}

				if (!sa.Finished && sb.Finished)
				{
					return 1;
				}

				if (!sa.Finished && !sb.Finished)
				{
					return -sa.Distance.CompareTo(sb.Distance);
				}

				return sa.FinalTimeSeconds.CompareTo(sb.FinalTimeSeconds);
			}
		}
	}
}
