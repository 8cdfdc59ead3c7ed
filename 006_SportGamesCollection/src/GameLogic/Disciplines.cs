/*
 * Runs the sport disciplines as coroutines on top of BaseGameLogicMode. The attempt-based modes
 * (iced track, javelin, long jump) play in rounds. In each round, computer players get a
 * randomised result from their ComputerStrength. Each human turn goes to listeners through
 * ExecuteAttemptForPlayer, and the coroutine checks every frame until the listener calls back with
 * a result. Then AfterAttemptForAllPlayers is signalled and awaited, and every player's
 * attemptIndex advances. The running modes supply a pre-start routine that fires the starter's
 * calls and cancels the attempt on the first false start; hurdles also grades jumps each frame
 * against zones before each hurdle.
 */
namespace SportGamesCollection.GameLogic {
	/// <summary>
	/// Timed runs over the sectors of the scene's SectorGroup. A lower TotalTime is better, and a
	/// TotalTime of zero or below counts as a run that was not completed.
	/// </summary>
	public class GameLogicModeIcedTrackDriving : BaseGameLogicMode {
		private const int AttemptCount = 2;
		[System.Serializable]
		public class PlayerEventWithResultCallback : UnityEngine.Events.UnityEvent<System.Action<GameLogicModeIcedTrackDriving.RunResult>, int, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt?> {
		}

		/// <summary>
		/// Listeners receive the confirm callback, the player's index and the fastest completed run
		/// so far. They must call the callback with a non-null result, or Gameplay waits forever.
		/// </summary>
		public GameLogicModeIcedTrackDriving.PlayerEventWithResultCallback ExecuteAttemptForPlayer = new GameLogicModeIcedTrackDriving.PlayerEventWithResultCallback();
		public BaseGameLogicMode.GenericEventWithCallback AfterAttemptForAllPlayers = new BaseGameLogicMode.GenericEventWithCallback();
		public BaseGameLogicMode.GenericEventWithCallback AllAttemptsCompleted = new BaseGameLogicMode.GenericEventWithCallback();
		public SportGamesCollection.GameLogic.Bobsled.SectorGroup Sectors {get; private set;}
		public int NumberOfAttempts {get {return AttemptCount;}}
		/// <summary>
		/// Each state gets NumberOfAttempts attempts with one sector slot per sector, so Sectors
		/// must be assigned before any state is created here.
		/// </summary>
		protected override BaseGameLogicMode.PlayerState CreateState (int index, BaseGameLogicMode.PlayerDescription playerDescription) {
			return new GameLogicModeIcedTrackDriving.IcedTrackPlayerState(NumberOfAttempts, Sectors.Sectors.Count) {Index = index, Description = playerDescription};
		}
		protected override void BeginGameImpl () {
			StartCoroutine(Gameplay());
		}
		protected override System.Collections.IEnumerator InitializationCoroutine (BaseGameLogicMode.PlayerDescription[] players) {
			// Assigned before the base initialization is called. CreateState reads
			// Sectors.Sectors.Count, so it throws if no SectorGroup is in the scene, because
			// FindObjectOfType then returns null.
			Sectors = UnityEngine.Object.FindObjectOfType<SportGamesCollection.GameLogic.Bobsled.SectorGroup>();
			return base.InitializationCoroutine(players);
		}
		protected override System.Collections.IEnumerator InitializationImplementation () {
			// Fades out under the "CameraMoving" key, holds for one unscaled second and fades back
			// in. WaitForSecondsRealtime ignores Time.timeScale.
			SportGamesCollection.UI.ScreenFader.BeginFade("CameraMoving");
			yield return SportGamesCollection.UI.ScreenFader.WaitForScreenFade();
			yield return new UnityEngine.WaitForSecondsRealtime(1f);
			SportGamesCollection.UI.ScreenFader.EndFade("CameraMoving");
			// Only waits one frame per player and does nothing else.
			for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
				yield return null;
			}
		}
		/// <summary>
		/// Plays NumberOfAttempts rounds. Each round fills in computer times, then runs each
		/// eligible human in player order, then signals the round end and advances every
		/// attemptIndex.
		/// </summary>
		private System.Collections.IEnumerator Gameplay () {
			for (int attempt = 0; attempt < NumberOfAttempts; attempt++) {
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					// Computer results for the round are written before any human plays, so
					// GetBestRun already includes them when a human starts this round.
					GameLogicModeIcedTrackDriving.IcedTrackPlayerState computerState = PlayerStates[playerIndex] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;
					if (computerState.Description.IsComputer) {
						// Jitters strength by ±5 percent. For example, ComputerStrength 0.5 gives
						// a strength between 0.475 and 0.525, which lands each sector time near
						// the midpoint between its bad and perfect reference. Mathf.Lerp clamps
						// its t to 0..1, so a strength above 1 gives exactly the perfect time.
						float strength = UnityEngine.Mathf.Lerp(computerState.Description.ComputerStrength * 0.95f, computerState.Description.ComputerStrength * 1.05f, UnityEngine.Random.value);
						for (int sector = 0; sector < Sectors.Sectors.Count; sector++) {
							computerState.attempts[computerState.attemptIndex].SectorTimes[sector] = UnityEngine.Mathf.Lerp(Sectors.Sectors[sector].ReferenceTimeBad, Sectors.Sectors[sector].ReferenceTimePerfect, strength);
						}
						// The total comes from the group's final reference times, not from adding
						// up the sector times above.
						computerState.attempts[computerState.attemptIndex].TotalTime = UnityEngine.Mathf.Lerp(Sectors.FinalReferenceTimeBad, Sectors.FinalReferenceTimePerfect, strength);
					}
				}
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeIcedTrackDriving.IcedTrackPlayerState playerState = PlayerStates[playerIndex] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;
					if (playerState.Description.IsComputer) {
						continue;
					}
					// The sector count only sizes this default result, which is replaced by
					// whatever the listener passes to confirm.
					GameLogicModeIcedTrackDriving.RunResult recordedResult = new GameLogicModeIcedTrackDriving.RunResult(Sectors.Sectors.Count);
					bool confirmed = false;
					// The closure writes the captured locals, which the polling loop below reads
					// to know when the turn has ended.
					System.Action<GameLogicModeIcedTrackDriving.RunResult> confirm = result => {
						recordedResult = result;
						confirmed = true;
					};
					// A human with any earlier attempt at zero or below sits out every later
					// round, and that attempt slot keeps its initial -1.
					if (playerState.attemptIndex > 0) {
						bool hasFailedRun = false;
						for (int previous = 0; previous < playerState.attemptIndex; previous++) {
							if (playerState.attempts[previous].TotalTime <= 0f) {
								hasFailedRun = true;
							}
						}
						if (hasFailedRun) {
							continue;
						}
					}
					ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index, GetBestRun());
					// Checks once per frame with no timeout.
					while (!confirmed) {
						yield return null;
					}
					// Same fade-hold-fade sequence as initialization, run after each human run.
					SportGamesCollection.UI.ScreenFader.BeginFade("CameraMoving");
					yield return SportGamesCollection.UI.ScreenFader.WaitForScreenFade();
					yield return new UnityEngine.WaitForSecondsRealtime(1f);
					SportGamesCollection.UI.ScreenFader.EndFade("CameraMoving");
					UnityEngine.Debug.LogFormat("Run result: {0}s", recordedResult.TimeInSeconds);
					// Reads the listener's result here, so it must be non-null.
					playerState.attempts[playerState.attemptIndex].TotalTime = recordedResult.TimeInSeconds;
					// Copies the listener's sector array, so later changes to that array do not
					// reach the stored attempt.
					playerState.attempts[playerState.attemptIndex].SectorTimes = new System.Collections.Generic.List<float>(recordedResult.SectorTimings).ToArray();
					yield return null;
				}
				yield return SignalAndWait(AfterAttemptForAllPlayers);
				// Every player advances, including humans who sat out, so attemptIndex equals the
				// number of finished rounds.
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeIcedTrackDriving.IcedTrackPlayerState state = PlayerStates[playerIndex] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;
					state.attemptIndex++;
				}
			}
			yield return SignalAndWait(AllAttemptsCompleted);
		}
		/// <summary>
		/// Scans every attempt of every player, not just the current one. It skips times of zero or
		/// below and keeps the smallest TotalTime, and returns null when no run has finished yet.
		/// With times {-1, 52.3} and {50.1, -1}, the attempt with 50.1 is returned. Because the
		/// comparison is strict, on a tie the first attempt found is kept.
		/// </summary>
		private GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? GetBestRun () {
			GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? best = null;
			foreach (BaseGameLogicMode.PlayerState state in PlayerStates) {
				GameLogicModeIcedTrackDriving.IcedTrackPlayerState icedState = state as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;
				for (int i = 0; i < icedState.attempts.Length; i++) {
					if (icedState.attempts[i].TotalTime > 0f) {
						if (!best.HasValue || best.Value.TotalTime > icedState.attempts[i].TotalTime) {
							best = icedState.attempts[i];
						}
					}
				}
			}
			return best;
		}
		/// <summary>
		/// Result a listener reports for one human run: the total time in seconds and one timing
		/// per sector.
		/// </summary>
		public class RunResult {
			public float TimeInSeconds;
			public float[] SectorTimings;
			public RunResult (int sectorCount) {
				SectorTimings = new float[sectorCount];
			}
		}

		public class IcedTrackPlayerState : BaseGameLogicMode.PlayerState {
			public GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt[] attempts;
			public int attemptIndex;
			public IcedTrackPlayerState (int numberOfAttempts, int sectorsPerRun) {
				attempts = new GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt[numberOfAttempts];
				for (int i = 0; i < attempts.Length; i++) {
					// -1 marks an attempt that has not been run yet.
					attempts[i] = new GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt {TotalTime = -1f, SectorTimes = new float[sectorsPerRun]};
				}
			}
			/// <summary>
			/// Returns a new array each call, holding each attempt's TotalTime in attempt order,
			/// with -1 where nothing was recorded.
			/// </summary>
			public float[] AttemptTimes {
				get {
					float[] times = new float[attempts.Length];
					for (int i = 0; i < times.Length; i++) {
						times[i] = attempts[i].TotalTime;
					}
					return times;
				}
			}
			/// <summary>
			/// A struct, so assigning an Attempt copies TotalTime but still shares the same
			/// SectorTimes array.
			/// </summary>
			public struct Attempt {
				public float TotalTime;
				public float[] SectorTimes;
			}

		}

	}

	/// <summary>
	/// Three rounds of throws scored in whole centimetres, where a higher value is better. Computer
	/// players roll a distance each round.
	/// </summary>
	public class GameLogicModeJavelinThrow : BaseGameLogicMode {
		private const int AttemptCount = 3;
		public UnityEngine.Transform PlayerCharacterSlot;
		[System.Serializable]
		public class PlayerEventWithThrowCallback : UnityEngine.Events.UnityEvent<System.Action<GameLogicModeJavelinThrow.ThrowResult>, int> {
		}

		/// <summary>
		/// Listeners get the confirm callback and the player's index, and must call back with a
		/// non-null ThrowResult to end the turn.
		/// </summary>
		public GameLogicModeJavelinThrow.PlayerEventWithThrowCallback ExecuteAttemptForPlayer = new GameLogicModeJavelinThrow.PlayerEventWithThrowCallback();
		public BaseGameLogicMode.GenericEventWithCallback AfterAttemptForAllPlayers = new BaseGameLogicMode.GenericEventWithCallback();
		public BaseGameLogicMode.GenericEventWithCallback AllAttemptsCompleted = new BaseGameLogicMode.GenericEventWithCallback();
		public int NumberOfAttempts {get {return AttemptCount;}}
		protected override BaseGameLogicMode.PlayerState CreateState (int index, BaseGameLogicMode.PlayerDescription playerDescription) {
			return new GameLogicModeJavelinThrow.JavelinThrowPlayerState(NumberOfAttempts) {Index = index, Description = playerDescription};
		}
		protected override void BeginGameImpl () {
			StartCoroutine(Gameplay());
		}
		protected override System.Collections.IEnumerator InitializationImplementation () {
			for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
				yield return null;
			}
		}
		private System.Collections.IEnumerator Gameplay () {
			for (int attempt = 0; attempt < NumberOfAttempts; attempt++) {
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeJavelinThrow.JavelinThrowPlayerState playerState = PlayerStates[playerIndex] as GameLogicModeJavelinThrow.JavelinThrowPlayerState;
					if (playerState.Description.IsComputer) {
						// With ComputerStrength 0.5, the mean is Lerp(5172, 9646, 0.5) = 7409 and
						// the spread is Lerp(800, 250, 0.5) = 525. The roll therefore lands
						// between 6884 and 7934. Stronger computers get a higher mean and a
						// tighter spread.
						int maxDistance = 9896;
						int minDistance = 4372;
						int weakSpread = 800;
						int strongSpread = 250;
						float meanDistance = UnityEngine.Mathf.Lerp(minDistance + weakSpread, maxDistance - strongSpread, playerState.Description.ComputerStrength);
						float spread = UnityEngine.Mathf.Lerp(weakSpread, strongSpread, playerState.Description.ComputerStrength);
						// Adds a random offset in [-spread, spread] to the mean and rounds up.
						int distance = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Lerp(-spread, spread, UnityEngine.Random.value) + meanDistance);
						// Keeps the result within 0..maxDistance, so the strongest roll cannot go
						// past maxDistance.
						playerState.attempts[playerState.attemptIndex] = UnityEngine.Mathf.Clamp(distance, 0, maxDistance);
					} else {
						GameLogicModeJavelinThrow.ThrowResult recordedResult = new GameLogicModeJavelinThrow.ThrowResult();
						bool confirmed = false;
						System.Action<GameLogicModeJavelinThrow.ThrowResult> confirm = result => {
							recordedResult = result;
							confirmed = true;
						};
						// No eligibility check here, unlike the iced track: every human throws in
						// every round.
						ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
						while (!confirmed) {
							yield return null;
						}
						UnityEngine.Debug.LogFormat("Throw result: {0}cm", recordedResult.DistanceInCentimeters);
						// Stores the listener's distance as given, without the clamp that computer
						// throws get.
						playerState.attempts[playerState.attemptIndex] = recordedResult.DistanceInCentimeters;
						yield return null;
					}
				}
				// Waits for AfterAttemptForAllPlayers listeners before any index moves, so they
				// still see the current attemptIndex.
				yield return SignalAndWait(AfterAttemptForAllPlayers);
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeJavelinThrow.JavelinThrowPlayerState state = PlayerStates[playerIndex] as GameLogicModeJavelinThrow.JavelinThrowPlayerState;
					state.attemptIndex++;
				}
			}
			yield return SignalAndWait(AllAttemptsCompleted);
		}
		public class ThrowResult {
			public int DistanceInCentimeters;
		}

		public class JavelinThrowPlayerState : BaseGameLogicMode.PlayerState {
			public int[] attempts;
			public int attemptIndex;
			public JavelinThrowPlayerState (int numberOfAttempts) {
				attempts = new int[numberOfAttempts];
				for (int i = 0; i < attempts.Length; i++) {
					// -1 marks a throw not yet made.
					attempts[i] = -1;
				}
			}
			/// <summary>
			/// Starts from 0, so the -1 placeholders never win, and a player with no throws reports
			/// 0.
			/// </summary>
			public int BestAttempt {
				get {
					int best = 0;
					for (int i = 0; i < attempts.Length; i++) {
						best = System.Math.Max(best, attempts[i]);
					}
					return best;
				}
			}
		}

	}

	/// <summary>
	/// Same round structure as javelin, with three jumps in whole centimetres, where a higher value
	/// is better.
	/// </summary>
	public class GameLogicModeLongJump : BaseGameLogicMode {
		private const int AttemptCount = 3;
		[System.Serializable]
		public class PlayerEventWithJumpResultCallback : UnityEngine.Events.UnityEvent<System.Action<GameLogicModeLongJump.JumpResult>, int> {
		}

		public GameLogicModeLongJump.PlayerEventWithJumpResultCallback ExecuteAttemptForPlayer = new GameLogicModeLongJump.PlayerEventWithJumpResultCallback();
		public BaseGameLogicMode.GenericEventWithCallback AfterAttemptForAllPlayers = new BaseGameLogicMode.GenericEventWithCallback();
		public BaseGameLogicMode.GenericEventWithCallback AllAttemptsCompleted = new BaseGameLogicMode.GenericEventWithCallback();
		public UnityEngine.Transform PlayerCharacterSlot;
		public int NumberOfAttempts {get {return AttemptCount;}}
		protected override BaseGameLogicMode.PlayerState CreateState (int index, BaseGameLogicMode.PlayerDescription playerDescription) {
			return new GameLogicModeLongJump.LongJumpPlayerState(NumberOfAttempts) {Index = index, Description = playerDescription};
		}
		protected override void BeginGameImpl () {
			StartCoroutine(Gameplay());
		}
		protected override System.Collections.IEnumerator InitializationImplementation () {
			for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
				yield return null;
			}
		}
		private System.Collections.IEnumerator Gameplay () {
			for (int attempt = 0; attempt < NumberOfAttempts; attempt++) {
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeLongJump.LongJumpPlayerState playerState = PlayerStates[playerIndex] as GameLogicModeLongJump.LongJumpPlayerState;
					if (playerState.Description.IsComputer) {
						// At strength 0 the mean is 433 and the spread 31, giving 402 to 464. At
						// strength 1 the mean is 929 and the spread 25, giving 904 to 954, which
						// is exactly maxDistance at the top.
						int maxDistance = 954;
						int minDistance = 402;
						int weakSpread = 31;
						int strongSpread = 25;
						float meanDistance = UnityEngine.Mathf.Lerp(minDistance + weakSpread, maxDistance - strongSpread, playerState.Description.ComputerStrength);
						float spread = UnityEngine.Mathf.Lerp(weakSpread, strongSpread, playerState.Description.ComputerStrength);
						int distance = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Lerp(-spread, spread, UnityEngine.Random.value) + meanDistance);
						playerState.attempts[playerState.attemptIndex] = UnityEngine.Mathf.Clamp(distance, 0, maxDistance);
					} else {
						GameLogicModeLongJump.JumpResult recordedResult = new GameLogicModeLongJump.JumpResult();
						bool confirmed = false;
						System.Action<GameLogicModeLongJump.JumpResult> confirm = result => {
							recordedResult = result;
							confirmed = true;
						};
						// The listener must call back with a non-null JumpResult. The loop below
						// otherwise waits indefinitely.
						ExecuteAttemptForPlayer.Invoke(confirm, playerState.Index);
						while (!confirmed) {
							yield return null;
						}
						UnityEngine.Debug.LogFormat("Jump result: {0}cm", recordedResult.DistanceInCentimeters);
						playerState.attempts[playerState.attemptIndex] = recordedResult.DistanceInCentimeters;
						yield return null;
					}
				}
				// The round-end signal is awaited before attemptIndex advances for all players.
				yield return SignalAndWait(AfterAttemptForAllPlayers);
				for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
					GameLogicModeLongJump.LongJumpPlayerState state = PlayerStates[playerIndex] as GameLogicModeLongJump.LongJumpPlayerState;
					state.attemptIndex++;
				}
			}
			yield return SignalAndWait(AllAttemptsCompleted);
		}
		public class JumpResult {
			public int DistanceInCentimeters;
		}

		public class LongJumpPlayerState : BaseGameLogicMode.PlayerState {
			public int[] attempts;
			public int attemptIndex;
			public LongJumpPlayerState (int numberOfAttempts) {
				attempts = new int[numberOfAttempts];
				for (int i = 0; i < attempts.Length; i++) {
					// -1 marks a jump not yet made.
					attempts[i] = -1;
				}
			}
			/// <summary>
			/// Returns the largest distance, or 0 when only -1 placeholders remain.
			/// </summary>
			public int BestAttempt {
				get {
					int best = 0;
					for (int i = 0; i < attempts.Length; i++) {
						best = System.Math.Max(best, attempts[i]);
					}
					return best;
				}
			}
		}

	}

	/// <summary>
	/// Luge reuses the iced-track rounds, sectors and computer timing unchanged.
	/// </summary>
	public class GameLogicModeLuge : GameLogicModeIcedTrackDriving {
	}

	/// <summary>
	/// Reuses the vertical-jump logic with five attempts and heights bounded between 400 and 630.
	/// </summary>
	public class GameLogicModePoleVault : GameLogicModeVerticalJump {
		public override int NumberOfAttempts {get {return 5;}}
		public override int MinAchievableHeight {get {return 400;}}
		public override int MaxAchievableHeight {get {return 630;}}
	}

	/// <summary>
	/// Sprint mode that adds the starter's calls and false-start detection to the shared running
	/// logic.
	/// </summary>
	public class GameLogicModeRunningDash : BaseGameLogicModeRunning {
		public BaseGameLogicMode.GenericEvent OnOnYourMarks;
		public BaseGameLogicMode.GenericEvent OnReady;
		public BaseGameLogicMode.GenericEvent OnGo;
		public BaseGameLogicMode.PlayerEventWithCallback OnFalseStart;
		protected override BaseGameLogicMode.PlayerState CreateState (int index, BaseGameLogicMode.PlayerDescription playerDescription) {
			return new GameLogicModeRunningDash.RunningDashPlayerState {Index = index, Description = playerDescription};
		}
		protected override System.Collections.IEnumerator InitializationImplementation () {
			yield return base.InitializationImplementation();
			for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
				yield return null;
			}
		}
		/// <summary>
		/// Returns the operation before its routine runs. CancelAttempt only becomes true inside
		/// the routine, after the false-start signal finishes, so it is meaningful only once
		/// op.Routine has ended.
		/// </summary>
		protected override BaseGameLogicModeRunning.PreStartOperation PreStartPhase () {
			BaseGameLogicModeRunning.PreStartOperation op = new BaseGameLogicModeRunning.PreStartOperation {CancelAttempt = false};
			op.Routine = PreStartPhaseRoutine(op);
			return op;
		}
		/// <summary>
		/// Waits two seconds, calls OnOnYourMarks, holds, calls OnReady, holds again and calls
		/// OnGo, unless a false start ends it early.
		/// </summary>
		private System.Collections.IEnumerator PreStartPhaseRoutine (BaseGameLogicModeRunning.PreStartOperation op) {
			// A fixed two-second pause with no false-start checks.
			yield return new UnityEngine.WaitForSeconds(2f);
			OnOnYourMarks.Invoke();
			{
				// A random hold of 2 to 3 seconds, counted down by frame deltaTime. Any player who
				// is not disqualified and has a positive Velocity during it has false-started.
				float waitTime = UnityEngine.Random.Range(2f, 3f);
				while (waitTime > 0f) {
					waitTime -= UnityEngine.Time.deltaTime;
					for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
						BaseGameLogicModeRunning.BaseRunningPlayerState runningState = PlayerStates[playerIndex] as BaseGameLogicModeRunning.BaseRunningPlayerState;
						if (!runningState.IsDisqualified && runningState.Velocity > 0f) {
							runningState.HasFalseStart = true;
							runningState.FalseStartCount++;
							// Only the first offender found in player order is flagged. After the
							// signal completes, the attempt is cancelled and the routine ends
							// without OnReady or OnGo.
							yield return SignalAndWait<int>(OnFalseStart, playerIndex);
							op.CancelAttempt = true;
							yield break;
						}
					}
					yield return null;
				}
			}
			OnReady.Invoke();
			{
				// The second hold after OnReady uses the same random length and the same check.
				float waitTime = UnityEngine.Random.Range(2f, 3f);
				while (waitTime > 0f) {
					waitTime -= UnityEngine.Time.deltaTime;
					for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
						BaseGameLogicModeRunning.BaseRunningPlayerState runningState = PlayerStates[playerIndex] as BaseGameLogicModeRunning.BaseRunningPlayerState;
						if (!runningState.IsDisqualified && runningState.Velocity > 0f) {
							runningState.HasFalseStart = true;
							runningState.FalseStartCount++;
							yield return SignalAndWait<int>(OnFalseStart, playerIndex);
							op.CancelAttempt = true;
							yield break;
						}
					}
					yield return null;
				}
			}
			// Reached only when neither hold saw a false start.
			OnGo.Invoke();
		}
		public class RunningDashPlayerState : BaseGameLogicModeRunning.BaseRunningPlayerState {
		}

	}

	/// <summary>
	/// Sprint over hurdles. It uses the same starter sequence as the dash, and each frame checks
	/// the runner against the hurdles in their lane.
	/// </summary>
	public class GameLogicModeRunningHurdles : BaseGameLogicModeRunning {
		[System.Serializable]
		public class JumpEvent : UnityEngine.Events.UnityEvent<int, GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo> {
		}

		public BaseGameLogicMode.GenericEvent OnOnYourMarks;
		public BaseGameLogicMode.GenericEvent OnReady;
		public BaseGameLogicMode.GenericEvent OnGo;
		public BaseGameLogicMode.PlayerEventWithCallback OnFalseStart;
		public GameLogicModeRunningHurdles.JumpEvent OnHurdleJump;
		public UnityEngine.GameObject[] HurdleRoots;
		public SportGamesCollection.GameLogic.Running.RunningLane[] Lanes;
		/// <summary>
		/// Distances measured back from a hurdle's lane position S. The jump window opens
		/// StartCanJump before the hurdle, and the miss line sits FailedCanJump before it.
		/// </summary>
		public float StartCanJump;
		public float FailedCanJump;
		/// <summary>
		/// Each zone offset is subtracted from the hurdle position, so a Begin offset must be at
		/// least its End offset for the zone to be non-empty.
		/// </summary>
		public float BeginBestJumpZone;
		public float EndBestJumpZone;
		public float BeginOkayJumpZone;
		public float EndOkayJumpZone;
		/// <summary>
		/// One hurdle array per HurdleRoots entry. It is indexed by player index, so HurdleRoots
		/// and Lanes must follow the order of PlayerStates.
		/// </summary>
		private System.Collections.Generic.List<SportGamesCollection.Character.Hurdle[]> hurdles = new System.Collections.Generic.List<SportGamesCollection.Character.Hurdle[]>();
		protected override BaseGameLogicMode.PlayerState CreateState (int index, BaseGameLogicMode.PlayerDescription playerDescription) {
			return new GameLogicModeRunningHurdles.RunningHurdlesPlayerState {Index = index, Description = playerDescription};
		}
		protected override System.Collections.IEnumerator InitializationImplementation () {
			yield return base.InitializationImplementation();
			for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
				yield return null;
			}
			// Collected after the base initialization, one array per root, in the order
			// GetComponentsInChildren returns them.
			for (int i = 0; i < HurdleRoots.Length; i++) {
				SportGamesCollection.Character.Hurdle[] laneHurdles = HurdleRoots[i].GetComponentsInChildren<SportGamesCollection.Character.Hurdle>();
				hurdles.Add(laneHurdles);
			}
		}
		protected override BaseGameLogicModeRunning.PreStartOperation PreStartPhase () {
			BaseGameLogicModeRunning.PreStartOperation op = new BaseGameLogicModeRunning.PreStartOperation {CancelAttempt = false};
			op.Routine = PreStartPhaseRoutine(op);
			return op;
		}
		/// <summary>
		/// Same timing and false-start rule as the dash mode's routine.
		/// </summary>
		private System.Collections.IEnumerator PreStartPhaseRoutine (BaseGameLogicModeRunning.PreStartOperation op) {
			yield return new UnityEngine.WaitForSeconds(2f);
			OnOnYourMarks.Invoke();
			{
				float waitTime = UnityEngine.Random.Range(2f, 3f);
				while (waitTime > 0f) {
					waitTime -= UnityEngine.Time.deltaTime;
					for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
						BaseGameLogicModeRunning.BaseRunningPlayerState runningState = PlayerStates[playerIndex] as BaseGameLogicModeRunning.BaseRunningPlayerState;
						if (!runningState.IsDisqualified && runningState.Velocity > 0f) {
							runningState.HasFalseStart = true;
							runningState.FalseStartCount++;
							yield return SignalAndWait<int>(OnFalseStart, playerIndex);
							op.CancelAttempt = true;
							yield break;
						}
					}
					yield return null;
				}
			}
			OnReady.Invoke();
			{
				float waitTime = UnityEngine.Random.Range(2f, 3f);
				while (waitTime > 0f) {
					waitTime -= UnityEngine.Time.deltaTime;
					for (int playerIndex = 0; playerIndex < PlayerStates.Length; playerIndex++) {
						BaseGameLogicModeRunning.BaseRunningPlayerState runningState = PlayerStates[playerIndex] as BaseGameLogicModeRunning.BaseRunningPlayerState;
						if (!runningState.IsDisqualified && runningState.Velocity > 0f) {
							runningState.HasFalseStart = true;
							runningState.FalseStartCount++;
							yield return SignalAndWait<int>(OnFalseStart, playerIndex);
							op.CancelAttempt = true;
							yield break;
						}
					}
					yield return null;
				}
			}
			OnGo.Invoke();
		}
		/// <summary>
		/// True when every state has Ready set, and also when there are no players.
		/// </summary>
		private bool AreAllPlayersReady () {
			for (int i = 0; i < PlayerStates.Length; i++) {
				GameLogicModeRunningHurdles.RunningHurdlesPlayerState state = PlayerStates[i] as GameLogicModeRunningHurdles.RunningHurdlesPlayerState;
				if (!state.Ready) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Called per player and frame with the runner's previous and current positions. It checks
		/// the lane's hurdles in array order for a missed hurdle, an open jump window and jump
		/// grading.
		/// </summary>
		protected override void HandleSpecificFrameHandling (int playerIndex, float oldPosition, float currentPosition) {
			GameLogicModeRunningHurdles.RunningHurdlesPlayerState state = PlayerStates[playerIndex] as GameLogicModeRunningHurdles.RunningHurdlesPlayerState;
			SportGamesCollection.GameLogic.Running.RunningLane lane = Lanes[playerIndex];
			float laneLength = lane.Length;
			// Runner positions become fractions of DistanceToCover, while hurdle positions below
			// are divided by the lane's Length before being compared with them.
			oldPosition /= DistanceToCover;
			currentPosition /= DistanceToCover;
			foreach (SportGamesCollection.Character.Hurdle hurdle in hurdles[playerIndex]) {
				float hurdlePosition = hurdle.GetComponent<SportGamesCollection.GameLogic.Running.RunningLaneProbe>().S;
				float failPosition = (hurdlePosition - FailedCanJump) / laneLength;
				// A miss fires on the frame the runner crosses the miss line, unless a jump inside
				// the window has already marked the hurdle saved.
				if (oldPosition <= failPosition && failPosition <= currentPosition && !hurdle.WasSave) {
					state.HasFailed = true;
					hurdle.Hit();
					OnHurdleJump.Invoke(playerIndex, GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Fail);
				}
				float canJumpPosition = (hurdlePosition - StartCanJump) / laneLength;
				// With S = 50, lane Length 100, StartCanJump 3 and FailedCanJump 0.5, the window
				// runs from 0.47 to 0.495. A jump while the runner is inside it saves the hurdle.
				if (currentPosition <= failPosition && currentPosition >= canJumpPosition) {
					if (state.IsJumping) {
						hurdle.SetSave();
					}
					state.CanJump = true;
					// A jump is graded once, on its first frame inside a window. The best zone is
					// checked before the okay zone, and anything else in the window is Poor.
					if (state.IsFirstFrameJumping) {
						float bestZoneBegin = (hurdlePosition - BeginBestJumpZone) / laneLength;
						float bestZoneEnd = (hurdlePosition - EndBestJumpZone) / laneLength;
						float okayZoneBegin = (hurdlePosition - BeginOkayJumpZone) / laneLength;
						float okayZoneEnd = (hurdlePosition - EndOkayJumpZone) / laneLength;
						if (currentPosition <= bestZoneEnd && currentPosition >= bestZoneBegin) {
							state.InfoJump = GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Perfect;
							hurdle.Perfect();
						} else if (currentPosition <= okayZoneEnd && currentPosition >= okayZoneBegin) {
							state.InfoJump = GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Okay;
						} else {
							state.InfoJump = GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo.Poor;
						}
						OnHurdleJump.Invoke(playerIndex, state.InfoJump);
						state.IsFirstFrameJumping = false;
					}
					// Stops at the first hurdle whose window holds the runner, leaving CanJump
					// true. Later hurdles are not checked this frame.
					break;
				}
				// Runs for each hurdle whose window does not hold the runner, so CanJump ends
				// false when no window does.
				state.CanJump = false;
			}
		}
		/// <summary>
		/// Per-runner flags that the frame handling and jump grading read and set.
		/// </summary>
		public class RunningHurdlesPlayerState : BaseGameLogicModeRunning.BaseRunningPlayerState {
			public bool Ready;
			public float Stamina;
			public bool CanJump;
			public bool IsJumping;
			public bool HasFailed;
			public bool IsFirstFrameJumping;
			public bool IsBoosting;
			public GameLogicModeRunningHurdles.RunningHurdlesPlayerState.JumpInfo InfoJump;
			public enum JumpInfo {
				Perfect,
				Okay,
				Poor,
				Fail,
				None,
			}

		}

	}

}
