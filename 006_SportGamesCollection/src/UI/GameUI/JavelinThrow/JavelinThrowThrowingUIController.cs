/*
 * Plays one javelin attempt as a single coroutine and writes the distance into the ThrowResult it
 * is given. The athlete moves along four anchors in three phases measured in metres. First comes a
 * run-up, where button mashing feeds ButtonSmashing and a VelocityComputator to set the speed.
 * Next is a coast at that speed. Last is a throw leg, where the player picks a release point and
 * then an angle in slow motion. Run-up speed, release bonus and angle launch a BallisticCurve that
 * flies the javelin and gives the distance; a release value of zero or less is a foul scored 0.
 */
using System;
using Cinemachine;
using SportGamesCollection.Audio;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Common;
using VALTERO.Logging;
using SportGamesCollection.PuzzleLogic;
using VALTERO.NodeBasedLevelEditing;
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
	public class JavelinThrowThrowingUIController : MonoBehaviour
	{
		static ILogContext Log = new LogContext("JavelinThrowThrowingUIController");

		public GameObject RunUpStartAnchor;
		public GameObject RunUpEndAnchor;
		public GameObject ThrowPointChoiceStartAnchor;
		public GameObject ThrowAnchor;
		public GameObject Javelin;
		public Transform GroundProjectedJavelinTarget;
		/// <summary>
		/// Sampled with the fraction of the throw leg covered. A value above zero when QuickActionA
		/// is pressed allows the throw and scales the bonus speed; zero or less is a foul. The
		/// scene gizmo draws this curve along the throw path.
		/// </summary>
		public AnimationCurve ThrowPointCoicePerfectnessDistribution;

		public CinemachineVirtualCamera CharacterRunupCamera;

		public JavelinThrowInrunUIController InrunUI;
		public JavelinThrowAngleChoiceUIController AngleChoiceUI;
		public JavelinScoringUIController ScoringUI;
		public JavelinGeneralUIController GeneralUI;
		public FoulShoutUIController FoulShoutUI;

		public float MinThrowAngleToChoose = 10;
		public float MaxThrowAngleToChoose = 80;

		public float WaitTimeBeforeThrow = 1.5f;

		[Tooltip("How many percent of the angle meter are filled per meter of distance traveled by the character (e.g. 0.5 = 2m for 100%)")]
		public float AngleChoicePercentPerMeter = 0.5f;

		/// <summary>
		/// Run-up speed is VelocityRunupMinimum plus VelocityRunupFactor times the mash intensity
		/// summed over time. Launch speed is run-up speed times RunVelocityContribution, plus
		/// BaseThrowVelocity, plus the release bonus times MaxBonusVelocity.
		/// </summary>
		[Serializable]
		public struct ThrowTweaks
		{
			public float VelocityRunupFactor;
			public float VelocityRunupMinimum;
			public float ExpectedButtonFrequency;
			public float ButtomMashIntensityScale;
			public float BaseThrowVelocity;
			public float RunVelocityContribution;
			public float MaxBonusVelocity;
		}

		/// <summary>
		/// With these defaults, a run-up speed of 10 and a bonus of 0.9 launch at 10 × 1.1 + 20 +
		/// 0.9 × 3 = 33.7.
		/// </summary>
		public ThrowTweaks TweaksForThrowing = new ThrowTweaks
		{
			BaseThrowVelocity = 20,
			ButtomMashIntensityScale = 20f,
			ExpectedButtonFrequency = 10,
			RunVelocityContribution = 1.1f,
			VelocityRunupFactor = 0.25f,
			VelocityRunupMinimum = 4,
			MaxBonusVelocity = 3,
		};

		/// <summary>
		/// One per player, indexed by the player's Index; JavelinThrowUIController.InitPlayer
		/// assigns this array at runtime.
		/// </summary>
		[Header("Athletes")] public GameObject[] Athletes;

		[Header("Audio")]
		public AudioSource ReleaseMaleSound;
		public AudioSource ReleaseFemaleSound;


		[Header("Rating Comment")]
		public RatingCommentUIController PerfectRating;
		public RatingCommentUIController GoodRating;
		public RatingCommentUIController OkRating;
		public RatingCommentUIController PoorRating;


		/// <summary>
		/// Calls, including their arguments, are compiled out unless DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		static void LogI(string str, params object[] prms)
		{
			Log.I(str, prms);
		}

		/// <summary>
		/// Sums intensity times tick length and never resets the sum, so speed keeps what earlier
		/// mashing earned. With the defaults, a sum of 20 gives 4 + 20 × 0.25 = 9.
		/// </summary>
		class VelocityComputator : ButtonSmashing.IDependable
		{
			double velocity;
			readonly double factor;
			readonly double min;

			public VelocityComputator(double factor, double min)
			{
				this.factor = factor;
				this.min = min;
			}

			public float Velocity => (float)(min + velocity * factor);

			public void Update(double tick, ButtonSmashing.State state)
			{
				velocity += state.Intensity * tick;
			}
		}

		void Awake()
		{
			Javelin.SetActive(false);
		}

		/// <summary>
		/// Each phase adds speed × Time.deltaTime to the distance covered, so the slow-motion time
		/// scales below slow the athlete and the meters alike.
		/// </summary>
		public System.Collections.IEnumerator Show(
			GameLogicModeJavelinThrow gameLogic,
			GameLogicModeJavelinThrow.JavelinThrowPlayerState player,
			GameLogicModeJavelinThrow.ThrowResult result)
		{
			GameObject playerCharacter = Athletes[player.Index];
			playerCharacter.SetActive(true);
			Animator playerAnimator = playerCharacter.GetComponent<Animator>();


			//Setup inrun positions
			playerCharacter.transform.position = RunUpStartAnchor.transform.position;
			Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

			CharacterRunupCamera.Follow = playerCharacter.transform;
			CharacterRunupCamera.LookAt = playerCharacter.transform;
			CharacterRunupCamera.gameObject.SetActive(true);

			GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.attempts);
			GeneralUI.Show();
			InrunUI.Show();
			InrunUI.BeginButtonSmashing();

			result.DistanceInCentimeters = 100;

			Javelin.SetActive(true);
			Animator javelinAnimator = Javelin.GetComponentInChildren<Animator>();

			float runinPhaseDistance = Vector3.Distance(RunUpStartAnchor.transform.position,
				RunUpEndAnchor.transform.position);
			float waitPhaseDistance = Vector3.Distance(RunUpEndAnchor.transform.position,
				ThrowPointChoiceStartAnchor.transform.position);
			float throwPhaseDistance = Vector3.Distance(ThrowPointChoiceStartAnchor.transform.position,
				ThrowAnchor.transform.position);


			float accumulatedDistance = 0;

			ButtonSmashing puzzle = new ButtonSmashing(new ButtonSmashing.Configuration()
			{
				ExpectedRequency = TweaksForThrowing.ExpectedButtonFrequency,
				IntensityScale = TweaksForThrowing.ButtomMashIntensityScale,
				TickLength = 0.0005,

				FrequencyPullUpDeclineFactor = 1.0f,
				FrequencySmoothingChangeFactor = 1.0f,
			});

			VelocityComputator velocityComputator = new VelocityComputator(TweaksForThrowing.VelocityRunupFactor, TweaksForThrowing.VelocityRunupMinimum);

			//Wait for the start button
			while (!rewiredPlayer.GetButtonDown(RewiredConsts.Action.Accelerate))
			{
				yield return null;
			}

			puzzle.RegisterPress();
			playerAnimator.SetTrigger("Run");

			// Distance is clamped to the leg length so the lerp factor ends at exactly 1 and the
			// loop exits.
			while (accumulatedDistance < runinPhaseDistance)
			{
				if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.Accelerate))
				{
					puzzle.RegisterPress();
				}

				puzzle.Update(new ButtonSmashing.TickInput()
				{
					DeltaTime = Time.deltaTime,
					Dependable = velocityComputator
				});

				accumulatedDistance = Mathf.Min(runinPhaseDistance,
					accumulatedDistance + Time.deltaTime * velocityComputator.Velocity);
				playerCharacter.transform.position = Vector3.Lerp(RunUpStartAnchor.transform.position,
					RunUpEndAnchor.transform.position, accumulatedDistance / runinPhaseDistance);

				InrunUI.UpdateVelocity(velocityComputator.Velocity, 12);
				playerAnimator.SetFloat("Velocity", velocityComputator.Velocity);

				yield return null;
			}

			// Compares the final speed with 12, the value also given to the speed meter: a speed
			// of 11 gives 0.917, a Good rating.
			float runingPuzzleRating = velocityComputator.Velocity / 12;
			if (runingPuzzleRating > 0.95f) PerfectRating.Show();
			else if (runingPuzzleRating > 0.85f) GoodRating.Show();
			else if (runingPuzzleRating > 0.75f) OkRating.Show();
			else PoorRating.Show();

			// Coasts at the speed frozen at the end of the run-up; no input is read here.
			InrunUI.LockSpeed();
			accumulatedDistance = 0;
			while (accumulatedDistance < waitPhaseDistance)
			{
				accumulatedDistance = Mathf.Min(waitPhaseDistance,
					accumulatedDistance + Time.deltaTime * velocityComputator.Velocity);
				playerCharacter.transform.position = Vector3.Lerp(RunUpEndAnchor.transform.position,
					ThrowPointChoiceStartAnchor.transform.position, accumulatedDistance / waitPhaseDistance);
				yield return null;
			}

			float chosenBonus = 0;
			AngleChoiceUI.Show();

			accumulatedDistance = 0;
			{
				float bonus = 0;
				// Each frame the bonus grows by the distance travelled over throwPhaseDistance, so
				// until it is clamped it equals the fraction of the leg covered. For example, a 4
				// m leg at speed 8 gives 2 per second of game time.
				float bonusIncrement = velocityComputator.Velocity / throwPhaseDistance;
				bool chosen = false;
				Time.timeScale = 0.15f;

				// Ends on a QuickActionA press or at the end of the leg. In the second case the
				// angle loop below cannot run, and the angle stays at MinThrowAngleToChoose.
				while (accumulatedDistance < throwPhaseDistance && !chosen)
				{
					accumulatedDistance = Mathf.Min(throwPhaseDistance,
						accumulatedDistance + Time.deltaTime * velocityComputator.Velocity);

					if (!chosen)
					{
						bonus = Mathf.Min(1.0f, bonus + Time.deltaTime * bonusIncrement);
						float newBonus = ThrowPointCoicePerfectnessDistribution.Evaluate(bonus);
						if (newBonus > chosenBonus && newBonus > 0.0f)
						{
							AngleChoiceUI.UpdateThrowPoint(chosenBonus);
						}

						chosenBonus = newBonus;
						if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.QuickActionA))
						{
							chosen = true;
						}
					}

					playerCharacter.transform.position = Vector3.Lerp(ThrowPointChoiceStartAnchor.transform.position,
						ThrowAnchor.transform.position, accumulatedDistance / throwPhaseDistance);
					yield return null;

				}
			}

			Time.timeScale = 1f;

			Debug.LogErrorFormat("chosenBonus: {0}", chosenBonus);
			if (chosenBonus > 0.9f) { PerfectRating.Show(); Debug.LogError("PerfectRating"); }
			else if (chosenBonus > 0.8f) { GoodRating.Show(); Debug.LogError("GoodRating"); }
			else if (chosenBonus > 0.7f) { OkRating.Show(); Debug.LogError("OkRating"); }
			else { PoorRating.Show(); Debug.LogError("PoorRating"); }

			// A curve value of zero or less at the press, or at the leg's end without a press, is
			// a foul.
			if (chosenBonus > 0)
			{
				// The angle meter fills in even slower motion; pressing QuickActionA fixes the
				// angle and restores normal speed for the rest of the approach.
				Time.timeScale = 0.05f;
				AngleChoiceUI.ThrowPointChosen();
				float chosenAngle = MinThrowAngleToChoose;
				{
					float angle = 0;
					bool chosen = false;
					while (accumulatedDistance < throwPhaseDistance)
					{
						float traveledThisTick = Time.deltaTime * velocityComputator.Velocity;

						accumulatedDistance = Mathf.Min(throwPhaseDistance,
							accumulatedDistance + traveledThisTick);
						if (!chosen)
						{
							// The meter fills with metres travelled: at the default 0.5 per metre,
							// 1 m gives 0.5, which is 45 degrees between 10 and 80.
							angle = Mathf.Min(1.0f, angle + traveledThisTick * AngleChoicePercentPerMeter);
							chosenAngle = Mathf.Lerp(MinThrowAngleToChoose, MaxThrowAngleToChoose, angle);
							AngleChoiceUI.UpdateAngle(angle, chosenAngle);
							if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.QuickActionA))
							{
								chosen = true;
								Time.timeScale = 1f;
							}
						}

						playerCharacter.transform.position = Vector3.Lerp(
							ThrowPointChoiceStartAnchor.transform.position,
							ThrowAnchor.transform.position, accumulatedDistance / throwPhaseDistance);
						yield return null;
					}
				}
				Time.timeScale = 1f;
				playerAnimator.SetFloat("Velocity", 0);
				playerAnimator.SetTrigger("Throw");
				yield return new WaitForSeconds(WaitTimeBeforeThrow);
				AngleChoiceUI.Hide();
				GeneralUI.Hide();
				switch (player.Description.Character.CharacterGender)
				{
					case CharacterTypeB.Gender.Male:
						ReleaseMaleSound.Play();
						break;
					case CharacterTypeB.Gender.Female:
						ReleaseFemaleSound.Play();
						break;
				}

				CharacterRunupCamera.Follow = GroundProjectedJavelinTarget;
				CharacterRunupCamera.LookAt = GroundProjectedJavelinTarget;

				// The 2D curve lies in the plane of the anchor's forward and up axes; up is scaled
				// by 0.8.
				Vector3 javelinThrowDirection = ThrowAnchor.transform.forward;
				Vector3 javelinThrowDirectionUp = ThrowAnchor.transform.up * 0.8f;
				Vector3 javelinThrowDirectionUpRotator = ThrowAnchor.transform.right;
				Vector3 javelinThrowStart = playerCharacter.transform.position;

				float velocityFromRunin = velocityComputator.Velocity * TweaksForThrowing.RunVelocityContribution;
				float velocityFromBonus = chosenBonus * TweaksForThrowing.MaxBonusVelocity;
				float finalVelocity = velocityFromRunin + TweaksForThrowing.BaseThrowVelocity + velocityFromBonus;

				// The chosen angle is raised by 13 degrees before launch, and the curve starts at
				// height 2. For example, chosen 32 (launch 45) at speed 30 flies about 4.42 s and
				// 93.7 m.
				BallisticCurve c = new BallisticCurve((chosenAngle + 13) * Mathf.Deg2Rad, finalVelocity, 2);
				javelinAnimator.SetFloat("Distance", c.FinalDistance);
				float time = c.TimeOfFlight;
				float t = 0;
				while (t < time)
				{
					// Clamping to the flight time puts the final frame exactly at the landing
					// point; the rotation looks along the tangent so the tip follows the arc.
					t = Mathf.Min(c.TimeOfFlight, t + Time.deltaTime);
					Vector2 offset = c.Evaluate(t);
					Vector2 tangent = c.Tangent(t);
					Vector3 wsTangent = javelinThrowDirection * tangent.x + javelinThrowDirectionUp * tangent.y;
					Javelin.transform.position = javelinThrowStart + javelinThrowDirection * offset.x + javelinThrowDirectionUp * offset.y;
					Javelin.transform.rotation = Quaternion.LookRotation(wsTangent, Vector2.up);
					GroundProjectedJavelinTarget.transform.position = Vector3.Scale(Javelin.transform.position, new Vector3(1, 0, 1));
					yield return null;
				}

				javelinAnimator.SetTrigger("Hit");
				// Rounded up to whole centimetres, so 93.701 m becomes 9371.
				result.DistanceInCentimeters = Mathf.CeilToInt(c.FinalDistance * 100);

				// Mathf.Lerp clamps its factor, so 45 m gives 0.5 and anything from 90 m up gives
				// 1.
				CrowdNoise.Instance.TriggerRelative(Mathf.Lerp(0, 1, c.FinalDistance / 90f));
			}
			else
			{
				CrowdNoise.Instance.TriggerFrown();
				playerAnimator.SetFloat("Velocity", 0);
				playerAnimator.SetTrigger("Foul");
				AngleChoiceUI.HideWithFoul();
				FoulShoutUI.Show();
				yield return new WaitForSeconds(3);
				result.DistanceInCentimeters = 0;
			}

			// Holds the next step while time is stopped.
			while (Time.timeScale == 0)
			{
				yield return null;
			}

			{
				// The copy lets the shown attempts include this throw without writing into
				// player.attempts.
				int[] dupeAttempts = new int[player.attempts.Length];
				Array.Copy(player.attempts, dupeAttempts, dupeAttempts.Length);
				dupeAttempts[player.attemptIndex] = result.DistanceInCentimeters;
				GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, dupeAttempts);
			}

			GeneralUI.Show();

			while (Time.timeScale == 0)
			{
				yield return null;
			}

			if (result.DistanceInCentimeters > 0)
			{
				yield return ScoringUI.Show(result.DistanceInCentimeters);

				// Unlocks only in single-player games, for throws at or above the threshold held
				// by SGAchievementUnlocker.
				int theAchievementCentimeters = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_JavelinThrowRecordCentimeters;
				if (result.DistanceInCentimeters >= theAchievementCentimeters)
				{
					if (PersistentApplicationManager.Instance.IsSingleplayer)
					{
						var ach = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_JavelinThrowRecord;
						VALTERO.Achievements.Achievements.Instance.Unlock(ach);
					}
				}
			}

			while (Time.timeScale == 0)
			{
				yield return null;
			}

			CharacterRunupCamera.gameObject.SetActive(false);
			Javelin.SetActive(false);
			InrunUI.Hide();
		}

		/// <summary>
		/// Drag-free projectile motion in a 2D plane: x is horizontal distance and y is height,
		/// starting at verticalOffset; angle is in radians.
		/// </summary>
		class BallisticCurve
		{
			readonly float angle;
			readonly float velocity;
			const float G = 9.81f;
			readonly float verticalOffset;
			readonly float timeOfFlight;
			readonly float finalDistance;

			public BallisticCurve(float angle, float velocity, float verticalOffset)
			{
				this.angle = angle;
				this.velocity = velocity;
				this.verticalOffset = verticalOffset;
				// The positive root of verticalOffset + v·sin(angle)·t − G·t²/2 = 0, which is when
				// height returns to zero. At 45 degrees, speed 30 and offset 2: (√(39.24 + 450) +
				// 21.21) / 9.81 ≈ 4.42 s.
				timeOfFlight = (Mathf.Sqrt(2 * G * verticalOffset + Mathf.Sin(angle) * Mathf.Sin(angle) * velocity * velocity) + Mathf.Sin(angle) * velocity) / G;
				finalDistance = Evaluate(timeOfFlight).x;
			}

			public Vector2 Evaluate(float t)
			{
				return new Vector2(velocity * t * Mathf.Cos(angle), velocity * t * Mathf.Sin(angle) - 0.5f * G * t * t + verticalOffset);
			}

			public Vector2 Tangent(float t)
			{
				return new Vector2(Mathf.Cos(angle) * velocity, Mathf.Sin(angle) * velocity - G * t);
			}

			public float TimeOfFlight => timeOfFlight;

			public float FinalDistance => finalDistance;
		}

		void OnDrawGizmos()
		{
			DrawThrowPointPerfectnessDistributionGizmos();
		}

		/// <summary>
		/// Draws two rails one unit either side of the throw leg. Cross bars are drawn every 0.125
		/// units; each bar's half-width is the curve value, and its colour runs from red at 0 to
		/// yellow at 1.
		/// </summary>
		void DrawThrowPointPerfectnessDistributionGizmos()
		{
			if (ThrowPointChoiceStartAnchor == null || ThrowAnchor == null || ThrowPointCoicePerfectnessDistribution == null)
			{
				return;
			}

			Vector3 start = ThrowPointChoiceStartAnchor.transform.position;
			Vector3 end = ThrowAnchor.transform.position;
			Vector3 perp = Vector3.Cross(end - start, Vector3.up).normalized;
			Gizmos.DrawLine(start + perp, end + perp);
			Gizmos.DrawLine(start - perp, end - perp);

			float dist = Vector3.Distance(start, end);
			float increment = 0.125f; //125mm increment
			// A 4-unit leg gives 32 bars; t = i/(n−1) puts the first bar at the start and the last
			// at the end.
			int numSegments = Mathf.CeilToInt(dist / increment);

			for (int i = 0; i < numSegments; ++i)
			{
				float t = i / (float)(numSegments - 1);
				float perfectness = ThrowPointCoicePerfectnessDistribution.Evaluate(t);
				Vector3 point = Vector3.Lerp(start, end, t);
				Gizmos.color = Color.Lerp(Color.red, Color.yellow, perfectness);

				Vector3 offset = perp * perfectness;
				Gizmos.DrawLine(point - offset, point + offset);
			}
		}
	}
}
