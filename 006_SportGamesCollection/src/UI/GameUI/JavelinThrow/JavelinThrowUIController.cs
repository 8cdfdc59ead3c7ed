/*
 * Presents the javelin discipline by reacting to events from the GameLogicModeJavelinThrow found
 * at start. For each attempt the logic raises, it fades in that player's athlete and runs
 * JavelinThrowThrowingUIController.Show. It then hands the filled ThrowResult back through the
 * supplied continuation. After each round of attempts, and again at the end, it shows a ranked
 * breakdown; the final breakdown's result finishes the discipline. InitPlayer builds one
 * team-coloured athlete per player and shares the array with the throwing UI, so both index
 * athletes by player index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Audio;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Character;
using SportGamesCollection.UI.GameUI.Common;
using VALTERO.Achievements;
using SportGamesCollection.Discipline;
using VALTERO.Logging;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.UI.GameUI.JavelinThrow
{
	public class JavelinThrowUIController : DisciplineUIController
	{
		GameLogicModeJavelinThrow javelinThrowLogic;

		public JavelinThrowThrowingUIController ThrowingUI;
		public JavelinBreakdownUIController BreakdownUI;
		public JavelinStartInformationUIController StartInformationUI;
		public GameObject AthleteAnchor;

		private GameObject[] athletes;

		/// <summary>
		/// Ranks players by best attempt, highest first. The order is fixed once, from a copy of
		/// PlayerStates taken at construction.
		/// </summary>
		class BreakdownDataModel : JavelinBreakdownUIController.IDataModel
		{
			readonly GameLogicModeJavelinThrow gameLogic;
			GameLogicModeJavelinThrow.JavelinThrowPlayerState[] sortedPlayers;

			public BreakdownDataModel(GameLogicModeJavelinThrow gameLogic)
			{
				this.gameLogic = gameLogic;
				this.sortedPlayers = new GameLogicModeJavelinThrow.JavelinThrowPlayerState[this.gameLogic.PlayerStates.Length];
				Array.Copy(this.gameLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);
				// Keys start at 0 and become the negated best attempt, so the ascending sort puts
				// the longest throw first. For example, bests 5000 and 7200 give keys −5000 and
				// −7200 and the order 7200, 5000.
				var keys = new int[sortedPlayers.Length];
				for (int i = 0; i < sortedPlayers.Length; ++i)
				{
					keys[i] -= sortedPlayers[i].BestAttempt;
				}
				Array.Sort(keys, sortedPlayers);
			}

			public int PlayerCount => sortedPlayers.Length;

			public int GetPlayerBestDistanceInCentimeter(int index)
			{
				return sortedPlayers[index].BestAttempt;
			}

			public BaseGameLogicMode.PlayerDescription GetPlayerDescription(int index)
			{
				return sortedPlayers[index].Description;
			}

			/// <summary>
			/// Builds a new HighIsBest result on every call, adding players in sorted order.
			/// </summary>
			public DisciplineResult GetResult()
			{
				DisciplineResult result = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);

				for (int i = 0; i < sortedPlayers.Length; ++i)
				{
					var centimeters = GetPlayerBestDistanceInCentimeter(i);
					result.AddPlayerScore(sortedPlayers[i].Description, centimeters, false);
				}

				return result;
			}

			/// <summary>
			/// Rebuilds the whole result on each call and adds one to the rank it reports.
			/// </summary>
			public int GetRank(int index)
			{
				return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
			}
		}

		void Start()
		{
			// Throws before any listener is added if the active logic is not javelin.
			if (!((BaseGameLogicMode.Instance is GameLogicModeJavelinThrow)))
				throw new Exception(string.Format("JavelinThrowUIController can not be responsible for a non-javelinthrow game logic {0}!", BaseGameLogicMode.Instance.GetType()));

			javelinThrowLogic = BaseGameLogicMode.Instance as GameLogicModeJavelinThrow;

			javelinThrowLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
			javelinThrowLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
			javelinThrowLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);

			StartCoroutine(Introduction());
		}

		void OnAllAttemptsFinished(Action @continue)
		{
			StartCoroutine(BreakdownCoroutine(@continue));
		}

		/// <summary>
		/// Pause stays blocked while the final breakdown is shown. Afterwards the main player is
		/// popped from UI input, and the discipline finishes with the breakdown's result.
		/// </summary>
		IEnumerator BreakdownCoroutine(Action @continue)
		{
			IsPauseBlocked = true;

			BreakdownDataModel breakDown = new BreakdownDataModel(javelinThrowLogic);

			yield return BreakdownUI.Show(breakDown);

			IsPauseBlocked = false;

			UIInputController.Instance.PopMainPlayer();

			var sortedPlayerList = new System.Collections.Generic.List<BaseGameLogicMode.PlayerDescription>();
			for (int i = 0; i < breakDown.PlayerCount; ++i)
			{
				sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
			}
			FinishDiscipline(breakDown.GetResult());
		}

		void OnBeginAttemptForPlayer(Action<GameLogicModeJavelinThrow.ThrowResult> @continue, int playerIndex)
		{
			StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex));
		}

		/// <summary>
		/// Athletes are switched on or off only while the screen is faded out, with one frame
		/// before fading back in. The start information runs alongside the throw; nothing waits for
		/// it.
		/// </summary>
		IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeJavelinThrow.ThrowResult> @continue, int playerIndex)
		{
			SetActivePlayerUIIcons(playerIndex);

			GameObject character = athletes[playerIndex];
			var jtps = javelinThrowLogic.PlayerStates[playerIndex] as GameLogicModeJavelinThrow.JavelinThrowPlayerState;
			yield return ScreenFader.WaitForFadeOut("Fade");
			character.SetActive(true);
			yield return null;
			yield return ScreenFader.WaitForFadeIn("Fade");

			StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, javelinThrowLogic.NumberOfAttempts, jtps.Description));

			GameLogicModeJavelinThrow.ThrowResult result = new GameLogicModeJavelinThrow.ThrowResult()
			{
				DistanceInCentimeters = 100
			};

			yield return ThrowingUI.Show(javelinThrowLogic, jtps, result);

			yield return ScreenFader.WaitForFadeOut("Fade");
			character.SetActive(false);
			yield return null;
			yield return ScreenFader.WaitForFadeIn("Fade");

			// The logic gets the distance only here, after the closing fade.
			@continue(result);
		}

		void OnAfterAttemptForAllPlayers(Action callback)
		{
			StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
		}

		IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
		{
			IsPauseBlocked = true;
			yield return BreakdownUI.Show(new BreakdownDataModel(javelinThrowLogic));
			IsPauseBlocked = false;

			callback();
		}

		/// <summary>
		/// Uses the last ListOfDisciplineAthletes entry whose discipline is javelin. Flags Team1 to
		/// Team3 get their own material; any other flag gets Team4.
		/// </summary>
		protected override void InitPlayer()
		{
			athletes = new GameObject[javelinThrowLogic.PlayerStates.Length];

			for (int i = 0; i < javelinThrowLogic.PlayerStates.Length; i++)
			{
				CharacterTypeB.DisciplineAthletes athlete = new CharacterTypeB.DisciplineAthletes();
				for (int j = 0; j < javelinThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++)
				{
					if (javelinThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is JavelinThrowDescription)
					{
						athlete = javelinThrowLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
					}
				}

				GameObject g = GameObject.Instantiate(athlete.AthletePrefab, AthleteAnchor.transform);
				athletes[i] = g;

				Material chosenMaterial;
				switch (javelinThrowLogic.PlayerStates[i].Description.Flag)
				{
					case TeamFlag.Team1: chosenMaterial = Team1; break;
					case TeamFlag.Team2: chosenMaterial = Team2; break;
					case TeamFlag.Team3: chosenMaterial = Team3; break;
					default: chosenMaterial = Team4; break;
				}

				var meshRenderer = g.GetComponentInChildren<SkinnedMeshRenderer>();

				if (meshRenderer != null)
				{
					// Renderer.materials returns a copy, so the edited array must be assigned
					// back.
					var materials = meshRenderer.materials;
					materials[0] = chosenMaterial;
					meshRenderer.materials = materials;
				}
			}
			// All start hidden; an attempt activates only the current player's athlete.
			for (int i = 0; i < athletes.Length; i++)
			{
				athletes[i].SetActive(false);
			}
			ThrowingUI.Athletes = athletes;
		}
	}
}
