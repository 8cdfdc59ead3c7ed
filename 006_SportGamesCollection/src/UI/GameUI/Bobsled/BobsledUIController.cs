/*
 * Drives the bobsled UI from events raised by the iced-track game logic. Start subscribes to the
 * per-attempt, after-round and all-attempts-completed events. Each handler runs a coroutine that
 * shows a screen and then calls the continuation the logic passed in. A run fades the screen,
 * shows start information, and hands a new RunResult to the running UI, which fills it before it
 * is returned. InitPlayer builds one hidden athlete per player state, dressed by team flag, and
 * shares that array with the running UI. IsPauseBlocked is raised while the breakdown and
 * intermediate-result screens are showing.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Bobsled;
using SportGamesCollection.UI.GameUI.IcedTrackDriving;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Bobsled
{
	public class BobsledUIController : DisciplineUIController
	{
		private GameLogicModeIcedTrackDriving icedTrackDrivingLogic;

		public Material Team1Bobsledder;
		public Material Team2Bobsledder;
		public Material Team3Bobsledder;
		public Material Team4Bobsledder;

		public BobsledRunningUIController ThrowingUI;

		public IcedTrackDrivingStartInformationUIController StartInformationUI;
		public IcedTrackDrivingBreakdownUIController BreakdownUI;
		public IcedTrackDrivingIntermediateResultUICanvas IntermediateResultUI;

		public GameObject[] Athletes;
		public GameObject AthleteAnchor;

		void Start()
		{
			// Only the iced-track logic is accepted; any other logic mode aborts startup before a
			// listener is attached.
			if (!(BaseGameLogicMode.Instance is GameLogicModeIcedTrackDriving))
			{
				throw new System.Exception($"ArcheryUIController can not be responsible for a non-archery game logic {BaseGameLogicMode.Instance.GetType()}!");
			}

			// Clears the children under the anchor so only athletes built by InitPlayer remain;
			// Destroy is deferred to the end of the frame, so childCount does not shrink during
			// the loop.
			for (int i = 0; i < AthleteAnchor.transform.childCount; i++)
			{
				Destroy(AthleteAnchor.transform.GetChild(i).gameObject);
			}

			icedTrackDrivingLogic = BaseGameLogicMode.Instance as GameLogicModeIcedTrackDriving;
			icedTrackDrivingLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
			icedTrackDrivingLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
			icedTrackDrivingLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);

			StartCoroutine(Introduction());
		}

		private void OnAllAttemptsFinished(System.Action @continue)
		{
			StartCoroutine(BreakdownCoroutine(@continue));
		}

		/// <summary>
		/// Builds the final breakdown and checks the master achievement against its result. It then
		/// waits for the breakdown screen to finish, releases the main player input, and finishes
		/// the discipline with that same result.
		/// </summary>
		IEnumerator BreakdownCoroutine(System.Action @continue)
		{
			IsPauseBlocked = true;

			var breakDown = new IcedTrackDrivingBreakdownDataModel(icedTrackDrivingLogic);
			var sortedPlayerList = new List<BaseGameLogicMode.PlayerDescription>();
			for (var i = 0; i < breakDown.PlayerCount; ++i)
			{
				sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
			}
			var disciplineResult = breakDown.GetResult();

			PersistentApplicationManager.CheckMasterAchievementUnlock(disciplineResult, ((WGAchievementUnlocker)CommonAchievementUnlocker.Instance).WG_BobMaster, icedTrackDrivingLogic);

			yield return BreakdownUI.Show(breakDown);

			IsPauseBlocked = false;

			UIInputController.Instance.PopMainPlayer();

			FinishDiscipline(disciplineResult);
		}

		void OnBeginAttemptForPlayer(System.Action<GameLogicModeIcedTrackDriving.RunResult> @continue, int playerIndex, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestTime)
		{
			StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex, bestTime));
		}

		IEnumerator AttemptForPlayerCoroutine(System.Action<GameLogicModeIcedTrackDriving.RunResult> @continue, int playerIndex, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestTime)
		{
			// The state of the player about to run; its attemptIndex and Description feed the
			// start-information screen.
			var jtps = icedTrackDrivingLogic.PlayerStates[playerIndex] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;

			ScreenFader.BeginFade("Start");
			yield return ScreenFader.WaitForScreenFade();

			// Started as its own coroutine rather than awaited, so the start panel shows while the
			// fade ends and the run begins.
			StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, icedTrackDrivingLogic.NumberOfAttempts, jtps.Description));

			// One slot per track sector, with the time starting at 0; the running UI writes into
			// this same object.
			var result = new GameLogicModeIcedTrackDriving.RunResult(icedTrackDrivingLogic.Sectors.Sectors.Count);
			result.TimeInSeconds = 0;

			ScreenFader.EndFade("Start");
			yield return ThrowingUI.Show(icedTrackDrivingLogic, jtps, result, bestTime);

			// Returns the filled result to the game logic through the continuation it supplied.
			@continue(result);
		}

		void OnAfterAttemptForAllPlayers(System.Action callback)
		{
			StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
		}

		private IEnumerator OnAfterAttemptForAllPlayersCoroutine(System.Action callback)
		{
			IsPauseBlocked = true;
			GameLogicModeIcedTrackDriving.IcedTrackPlayerState playerState = (GameLogicModeIcedTrackDriving.IcedTrackPlayerState)icedTrackDrivingLogic.PlayerStates[0];

			// The screen is skipped only in single-player when player 0 has attemptIndex 1 and a
			// first-attempt TotalTime of 0. In multiplayer it is always shown.
			if (!PersistentApplicationManager.Instance.IsSingleplayer || playerState.attempts[0].TotalTime != 0 || playerState.attemptIndex != 1)
			{
				yield return IntermediateResultUI.Show(new IcedTrackDrivingBreakdownDataModel(icedTrackDrivingLogic));
			}

			IsPauseBlocked = false;

			// The callback runs whether or not the screen was shown.
			callback();
		}
		
		protected  override void InitPlayer()
		{
			// Destroys athletes left from an earlier call before rebuilding, so repeated calls
			// leave no stale instances.
			for (int i = 0; i < Athletes.Length; i++)
			{
				if (Athletes[i] != null)
				{
					Destroy(Athletes[i]);
				}
			}
			Athletes = new GameObject[icedTrackDrivingLogic.PlayerStates.Length];
			for (int i = 0; i < icedTrackDrivingLogic.PlayerStates.Length; i++)
			{
				CharacterTypeB.DisciplineAthletes athleteDescription = new CharacterTypeB.DisciplineAthletes();
				// Scans the character's athlete list for the bobsled entry. If several match, the
				// last one wins; if none match, the freshly constructed description's prefab is
				// used.
				for (int j = 0; j < icedTrackDrivingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++)
				{
					if (icedTrackDrivingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is BobsledDescription)
					{
						athleteDescription = icedTrackDrivingLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
					}
				}

				GameObject instance = Instantiate(athleteDescription.AthletePrefab, AthleteAnchor.transform);
				Athletes[i] = instance;
				Material bodyMaterial;
				Material outfitMaterial;
				// Team1 to Team3 map to their own outfit and body materials; any other flag falls
				// back to the Team4 pair.
				switch (icedTrackDrivingLogic.PlayerStates[i].Description.Flag)
				{
					case TeamFlag.Team1:
						{
							outfitMaterial = Team1;
							bodyMaterial = Team1Bobsledder;
						}
						break;
					case TeamFlag.Team2:
						{
							outfitMaterial = Team2;
							bodyMaterial = Team2Bobsledder;
						}
						break;
					case TeamFlag.Team3:
						{
							outfitMaterial = Team3;
							bodyMaterial = Team3Bobsledder;
						}
						break;
					default:
						outfitMaterial = Team4;
						bodyMaterial = Team4Bobsledder;
						break;
				}

				instance.GetComponent<Bobsledder>().Init(bodyMaterial, outfitMaterial, icedTrackDrivingLogic.PlayerStates[i] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState);
			}

			// All athletes start hidden; ThrowingUI receives the array, which is indexed like
			// PlayerStates.
			for (int i = 0; i < Athletes.Length; i++)
			{
				Athletes[i].SetActive(false);
			}
			ThrowingUI.Athletes = Athletes;
		}
	}
}
