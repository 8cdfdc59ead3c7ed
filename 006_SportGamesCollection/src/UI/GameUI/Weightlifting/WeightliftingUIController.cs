using System;
using System.Collections;
using Rewired;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	/// <summary>
	/// Screen controller for weightlifting: builds each player's athlete, runs every human lift
	/// through the weightlifting panels and shows the standings after each round and at the end.
	/// Computer lifts are decided by the game logic alone.
	/// A lift has four stages, and failing one ends it: build strength by mashing up to the strength
	/// the chosen weight needs, press at the right moment, keep the strength up while holding the
	/// weight, then hold both arms steady. The judges light up for a valid lift only.
	/// </summary>
	public class WeightliftingUIController : DisciplineUIController
	{
		private GameLogicModeWeightlifting weightliftingLogic;

		public WeightliftingStartInformationUIController StartInformationUI;
		public WeightliftingChooseWeightUIController ChooseWeightUI;
		public WeightliftingBuildStrengthUIController BuildStrengthUI;
		public WeightliftingTimedPressUIController TimedPressUI;
		public WeightliftingHoldWeightUIController HoldWeightUI;
		public WeightliftingHoldOverTimeUIController HoldOverTimeUI;
		public WeightliftingJudgesUIController JudgesUI;
		public WeightliftingBreakdownUIController BreakdownUI;

		public GameObject[] Athletes;
		public GameObject AthleteAnchor;

		/// <summary>
		/// Number of judges; all of them light up for a valid lift.
		/// </summary>
		public const int JudgeCount = 3;

		[Serializable]
		public struct LiftTweaks
		{
			public int MinWeightKilograms;
			public int MaxWeightKilograms;
			public float MinRequiredStrength;
			public float MaxRequiredStrength;
			public float ExpectedButtonFrequency;
			public float ButtomMashIntensityScale;
			public float BuildStrengthTime;
			public float TimedPressTime;
			public float TimedPressWindowBegin;
			public float TimedPressWindowEnd;
			public float HoldWeightTime;
			public float HoldWeightGraceTime;
			public float HoldOverTime;
		}

		public LiftTweaks TweaksForLifting = new LiftTweaks
		{
			MinWeightKilograms = 100,
			MaxWeightKilograms = 260,
			MinRequiredStrength = 0.3f,
			MaxRequiredStrength = 0.8f,
			ExpectedButtonFrequency = 10.0f,
			ButtomMashIntensityScale = 5.0f,
			BuildStrengthTime = 3.0f,
			TimedPressTime = 2.0f,
			TimedPressWindowBegin = 0.8f,
			TimedPressWindowEnd = 1.0f,
			HoldWeightTime = 2.0f,
			HoldWeightGraceTime = 0.5f,
			HoldOverTime = 3.0f
		};

		private void Start()
		{
			if (!(BaseGameLogicMode.Instance is GameLogicModeWeightlifting))
			{
				throw new Exception(string.Format("WeightliftingUIController can not be responsible for a non-weightlifting game logic {0}!",
					BaseGameLogicMode.Instance.GetType()));
			}

			weightliftingLogic = BaseGameLogicMode.Instance as GameLogicModeWeightlifting;

			// Each logic event hands over a continuation, and the logic waits until the matching
			// coroutine calls it.
			weightliftingLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
			weightliftingLogic.AttemptCompleted.AddListener(OnAttemptCompleted);
			weightliftingLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);

			StartCoroutine(Introduction());
		}

		private void OnAllAttemptsFinished(Action @continue)
		{
			StartCoroutine(BreakdownCoroutine(@continue));
		}

		private IEnumerator BreakdownCoroutine(Action @continue)
		{
			IsPauseBlocked = true;
			var breakDown = new BreakdownDataModel(weightliftingLogic);
			yield return BreakdownUI.Show(breakDown);
			IsPauseBlocked = false;

			// The main player is popped from the UI input stack once the final breakdown closes.
			UIInputController.Instance.PopMainPlayer();

			FinishDiscipline(breakDown.GetResult());
		}

		private void OnAttemptCompleted(Action callback)
		{
			StartCoroutine(OnAttemptCompletedCoroutine(callback));
		}

		private IEnumerator OnAttemptCompletedCoroutine(Action callback)
		{
			IsPauseBlocked = true;
			yield return BreakdownUI.Show(new BreakdownDataModel(weightliftingLogic));
			IsPauseBlocked = false;

			callback();
		}

		private void OnBeginAttemptForPlayer(Action<GameLogicModeWeightlifting.LiftResult> @continue, int playerIndex)
		{
			StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
		}

		private IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeWeightlifting.LiftResult> @continue, int playerIndex)
		{
			var player = weightliftingLogic.PlayerStates[playerIndex] as GameLogicModeWeightlifting.WeightliftingPlayerState;

			SetActivePlayerUIIcons(playerIndex);

			yield return StartInformationUI.Show(player.AttemptIndex, weightliftingLogic.NumberOfAttempts, player.Description);

			// The suggestion is the best lift so far, which the choice screen clamps into range.
			var chosenWeight = new WeightliftingChooseWeightUIController.Result();
			IsPauseBlocked = true;
			yield return ChooseWeightUI.Show(player.Description, player.BestLiftedWeight,
				TweaksForLifting.MinWeightKilograms, TweaksForLifting.MaxWeightKilograms, chosenWeight);
			IsPauseBlocked = false;
			player.LastChosenWeight = chosenWeight.WeightInKilograms;

			var result = new GameLogicModeWeightlifting.LiftResult { WeightInKilograms = 0 };
			yield return Lift(player, chosenWeight.WeightInKilograms, result);

			@continue(result);
		}

		/// <summary>
		/// Strength needed for a weight, from MinRequiredStrength at the lightest weight to
		/// MaxRequiredStrength at the heaviest.
		/// </summary>
		public float RequiredStrength(int weightKilograms)
		{
			float t = Mathf.InverseLerp(TweaksForLifting.MinWeightKilograms, TweaksForLifting.MaxWeightKilograms, weightKilograms);
			return Mathf.Lerp(TweaksForLifting.MinRequiredStrength, TweaksForLifting.MaxRequiredStrength, t);
		}

		/// <summary>
		/// Runs the four stages and writes the weight into result only when all of them pass.
		/// </summary>
		private IEnumerator Lift(GameLogicModeWeightlifting.WeightliftingPlayerState player, int weightKilograms,
			GameLogicModeWeightlifting.LiftResult result)
		{
			yield return ScreenFader.WaitForFadeOut("Fade");
			GameObject playerCharacter = Athletes[player.Index];
			playerCharacter.SetActive(true);
			yield return ScreenFader.WaitForFadeIn("Fade");

			Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);
			float requiredStrength = RequiredStrength(weightKilograms);

			// One mashing model serves both mashing stages, so the strength built up carries over
			// into holding the weight.
			var puzzle = new ButtonSmashing(new ButtonSmashing.Configuration
			{
				ExpectedRequency = TweaksForLifting.ExpectedButtonFrequency,
				IntensityScale = TweaksForLifting.ButtomMashIntensityScale,
				TickLength = 0.0005,
				FrequencyPullUpDeclineFactor = 1.0,
				FrequencySmoothingChangeFactor = 1.0
			});

			bool valid = true;

			// Stage 1: build strength. The time starts with the first press.
			float strength = 0.0f;
			BuildStrengthUI.SetTargetStrength(requiredStrength);
			BuildStrengthUI.UpdateStrength(strength);
			BuildStrengthUI.Show();
			while (!rewiredPlayer.GetButtonDown(RewiredConsts.Action.WeightliftingPowerUp))
			{
				yield return null;
			}
			puzzle.RegisterPress();
			BuildStrengthUI.BeginButtonSmashing();

			float t = 0.0f;
			while (t < TweaksForLifting.BuildStrengthTime)
			{
				if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.WeightliftingPowerUp))
				{
					puzzle.RegisterPress();
				}
				puzzle.Update(new ButtonSmashing.TickInput { DeltaTime = Time.deltaTime });
				// The meter keeps the highest strength reached.
				strength = Mathf.Max(strength, (float) puzzle.CurrentState.Intensity);
				BuildStrengthUI.UpdateStrength(strength);
				t += Time.deltaTime;
				yield return null;
			}
			BuildStrengthUI.LockStrength();
			yield return new WaitForSeconds(0.5f);
			BuildStrengthUI.Hide();
			valid = strength >= requiredStrength;

			// Stage 2: press while the timing cursor is inside the window near its top.
			if (valid)
			{
				var timing = new PredictableTimedHit(new PredictableTimedHit.Configuration
				{
					TickLength = 0.001,
					Rectification = 1.0
				}, 0.0);
				bool pressed = false;
				bool hit = false;
				TimedPressUI.Show();
				t = 0.0f;
				while (t < TweaksForLifting.TimedPressTime && !pressed)
				{
					timing.Update(new PredictableTimedHit.TickInput { DeltaTime = Time.deltaTime });
					float cursor = (float) timing.CurrentState.CursorPosition;
					TimedPressUI.UpdateTiming(cursor);
					if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.WeightliftingPowerUp))
					{
						pressed = true;
						hit = cursor >= TweaksForLifting.TimedPressWindowBegin && cursor <= TweaksForLifting.TimedPressWindowEnd;
					}
					t += Time.deltaTime;
					yield return null;
				}

				valid = hit;
				if (valid)
				{
					TimedPressUI.Success();
				}
				else
				{
					TimedPressUI.Fail();
				}
				yield return new WaitForSeconds(0.5f);
				TimedPressUI.Hide();
			}

			// Stage 3: keep mashing so the strength stays at the required level; after a short
			// grace time, dropping below it fails the lift.
			if (valid)
			{
				HoldWeightUI.SetTargetStrength(requiredStrength);
				HoldWeightUI.UpdateStrength((float) puzzle.CurrentState.Intensity);
				HoldWeightUI.Show();
				HoldWeightUI.BeginButtonSmashing();
				t = 0.0f;
				while (t < TweaksForLifting.HoldWeightTime)
				{
					if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.WeightliftingPowerUp))
					{
						puzzle.RegisterPress();
					}
					puzzle.Update(new ButtonSmashing.TickInput { DeltaTime = Time.deltaTime });
					float intensity = (float) puzzle.CurrentState.Intensity;
					HoldWeightUI.UpdateStrength(intensity);
					t += Time.deltaTime;
					if (t > TweaksForLifting.HoldWeightGraceTime && intensity < requiredStrength)
					{
						valid = false;
						HoldWeightUI.Fail();
						break;
					}
					yield return null;
				}
				yield return new WaitForSeconds(0.5f);
				HoldWeightUI.Hide();
			}

			// Stage 4: hold both arms. Each side's gauge fills while its button is held; letting go
			// of either side fails the lift.
			if (valid)
			{
				HoldOverTimeUI.Show();
				// The hold starts once both buttons are down.
				while (!(rewiredPlayer.GetButton(RewiredConsts.Action.WeightliftingHoldLeft)
				         && rewiredPlayer.GetButton(RewiredConsts.Action.WeightliftingHoldRight)))
				{
					yield return null;
				}
				t = 0.0f;
				while (t < TweaksForLifting.HoldOverTime)
				{
					if (!rewiredPlayer.GetButton(RewiredConsts.Action.WeightliftingHoldLeft)
					    || !rewiredPlayer.GetButton(RewiredConsts.Action.WeightliftingHoldRight))
					{
						valid = false;
						HoldOverTimeUI.Fail();
						break;
					}
					t += Time.deltaTime;
					HoldOverTimeUI.UpdateFill(0, t / TweaksForLifting.HoldOverTime);
					HoldOverTimeUI.UpdateFill(1, t / TweaksForLifting.HoldOverTime);
					yield return null;
				}
				yield return new WaitForSeconds(0.5f);
				HoldOverTimeUI.Hide();
			}

			JudgesUI.Show();
			JudgesUI.EnableLights(valid ? JudgeCount : 0);
			yield return new WaitForSecondsRealtime(2.0f);
			JudgesUI.Hide();

			// A failed lift counts as 0 kg, which never lowers the best lift.
			result.WeightInKilograms = valid ? weightKilograms : 0;

			yield return ScreenFader.WaitForFadeOut("Fade");
			playerCharacter.SetActive(false);
			yield return ScreenFader.WaitForFadeIn("Fade");
		}

		/// <summary>
		/// Rebuilds one athlete per player state from the character's weightlifting prefab, tinted
		/// with the team material of the player's flag.
		/// </summary>
		protected override void InitPlayer()
		{
			for (var i = 0; i < Athletes.Length; i++)
			{
				if (Athletes[i] != null)
				{
					Destroy(Athletes[i]);
				}
			}

			Athletes = new GameObject[weightliftingLogic.PlayerStates.Length];
			for (var i = 0; i < weightliftingLogic.PlayerStates.Length; i++)
			{
				var description = weightliftingLogic.PlayerStates[i].Description;
				var athlete = new CharacterTypeB.DisciplineAthletes();
				for (var j = 0; j < description.Character.ListOfDisciplineAthletes.Length; j++)
				{
					if (description.Character.ListOfDisciplineAthletes[j].Discipline is Discipline.WeightliftingDescription)
					{
						athlete = description.Character.ListOfDisciplineAthletes[j];
					}
				}

				GameObject athleteObject = Instantiate(athlete.AthletePrefab, AthleteAnchor.transform);
				Athletes[i] = athleteObject;

				Material teamColorMaterial;
				switch (description.Flag)
				{
					case TeamFlag.Team1:
						teamColorMaterial = Team1;
						break;
					case TeamFlag.Team2:
						teamColorMaterial = Team2;
						break;
					case TeamFlag.Team3:
						teamColorMaterial = Team3;
						break;
					default:
						teamColorMaterial = Team4;
						break;
				}

				var skinnedMeshRenderer = athleteObject.GetComponentInChildren<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null)
				{
					Material[] materials = skinnedMeshRenderer.materials;
					materials[0] = teamColorMaterial;
					skinnedMeshRenderer.materials = materials;
				}

				athleteObject.SetActive(false);
			}
		}

		/// <summary>
		/// Holds a copy of the player states ordered by best lift, heaviest first.
		/// </summary>
		private class BreakdownDataModel : WeightliftingBreakdownUIController.IDataModel
		{
			private readonly GameLogicModeWeightlifting.WeightliftingPlayerState[] sortedPlayers;

			public BreakdownDataModel(GameLogicModeWeightlifting gameLogic)
			{
				sortedPlayers = new GameLogicModeWeightlifting.WeightliftingPlayerState[gameLogic.PlayerStates.Length];
				Array.Copy(gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

				int[] keys = new int[sortedPlayers.Length];
				for (int p = 0; p < sortedPlayers.Length; p++)
				{
					keys[p] = -sortedPlayers[p].BestLiftedWeight;
				}
				Array.Sort(keys, sortedPlayers);
			}

			public int PlayerCount => sortedPlayers.Length;

			public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
			{
				return sortedPlayers[index].Description;
			}

			public int GetPlayerBestWeightInKilogram(int index)
			{
				return sortedPlayers[index].BestLiftedWeight;
			}

			public DisciplineResult GetResult()
			{
				var result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);
				for (int i = 0; i < sortedPlayers.Length; ++i)
				{
					result.AddPlayerScore(sortedPlayers[i].Description, sortedPlayers[i].BestLiftedWeight, false);
				}

				return result;
			}

			public int GetRank(int index)
			{
				// Result ranks are 0-based; the table shows them from 1.
				return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
			}
		}
	}
}
