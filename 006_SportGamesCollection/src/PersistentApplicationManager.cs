/*
 * Runs the game's flow from one persistent Unity component: loading scenes at startup, moving
 * between menus, and starting, pausing, restarting and finishing disciplines, up to the
 * competition break-down and the closing cutscene. Most public Start* methods launch a coroutine
 * that closes one UI screen and opens the next, with UIInputController's event system off while a
 * screen closes and on again once the next is open. The current run lives in private fields:
 * disciplineList holds its disciplines in order, currentDiscipline indexes into it, initParams
 * carries players and difficulty to each discipline, and breakDownData gathers results across
 * disciplines. A run fills these fields and calls StartGame; each discipline reports back through
 * FinishDiscipline, and CloseBreakDown advances currentDiscipline until the list runs out. Longer
 * transitions sit between LoadingScreen.BeginLoading and FinishLoading calls that share a string
 * key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using SportGamesCollection.Camera;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Profile;
using SportGamesCollection.UI;
using SportGamesCollection.UI.Menus;
using SportGamesCollection.Localization;
using SportGamesCollection.Audio;
using VALTERO.Achievements;
using VALTERO.Logging;
using VALTERO.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

namespace SportGamesCollection
{
	public class PersistentApplicationManager : MonoBehaviour
	{
		/// <summary>
		/// Used by the warnings in InitializeGame and by the exception handler in
		/// CheckMasterAchievementUnlock.
		/// </summary>
		private static readonly ILogContext Log = new LogContext( "PersistentApplicationManager" );
		/// <summary>
		/// Set in OnEnable and cleared in OnDisable, so it is null while the component is disabled.
		/// Whichever instance was enabled last owns it, and static callers such as
		/// CheckMasterAchievementUnlock read it.
		/// </summary>
		public static PersistentApplicationManager Instance;

		/// <summary>
		/// WorldScene, GymScene and CutScene are loaded only when IsValid is true; UIScene and
		/// SplashScreenScene are loaded by path directly.
		/// </summary>
		public LightweightSerializableSceneReference UIScene;
		public LightweightSerializableSceneReference SplashScreenScene;
		public LightweightSerializableSceneReference WorldScene;
		public LightweightSerializableSceneReference GymScene;
		public LightweightSerializableSceneReference CutScene;

		/// <summary>
		/// Roster indexed by the integer character ids that the menus pass around. GetCharacterId
		/// and GetCharacter convert between entries and indices, and the computer players built in
		/// this class use entry 0.
		/// </summary>
		public List<CharacterTypeB> AvailableCharacters = new List<CharacterTypeB>();

		/// <summary>
		/// Created in InitProfileManager and installed as ProfileManager's current profile; the
		/// other methods read it back through ProfileManager.Instance.CurrentProfile.
		/// </summary>
		public Profile.Profile PlayerProfile;
		/// <summary>
		/// Filled in InitializeGame once the world and gym scenes have loaded; each stays default
		/// when its reference is not valid.
		/// </summary>
		public Scene WorldSceneRef;
		public Scene GymSceneRef;

		/// <summary>
		/// Disciplines of the current run in play order: one entry for a single-discipline run, the
		/// competition list, or the list chosen for multiplayer. Pause and exit flows test Count ==
		/// 1 to tell a single competition from a full competition.
		/// </summary>
		List<Discipline.DisciplineDescription> disciplineList = new List<Discipline.DisciplineDescription>();
		/// <summary>
		/// Index into disciplineList of the discipline being played or just finished.
		/// CloseBreakDownRoutine increments it, and once it reaches disciplineList.Count, StartGame
		/// opens the break-down instead of a discipline.
		/// </summary>
		int currentDiscipline;
		/// <summary>
		/// Standings shared by all disciplines of a run. Every player is added when the run starts,
		/// FinishDisciplineRoutine adds each result and re-sorts, and singleplayer competitions
		/// store the standings in the profile so the run can be resumed.
		/// </summary>
		BreakDownData breakDownData;
		DifficultLevel currentDifficult;
		bool isSingleplayer = true;
		/// <summary>
		/// Players and difficulty handed to PrepareDiscipline. StartGame and StartMultipLayerGame
		/// replace it, and it is set to null when the main menu opens, which makes GetPlayerCount
		/// return 0 there.
		/// </summary>
		DisciplineDescription.DisciplinePreparationParams initParams = new DisciplineDescription.DisciplinePreparationParams();

		/// <summary>
		/// Guard for OpenSwitchControllerOverlay. It is set when the overlay is requested and
		/// cleared two frames later by ReAddDisconnectListener.
		/// </summary>
		bool isSwitchOverlayOpen;

		public DifficultLevel CurrentDifficult
		{
			get { return currentDifficult; }
		}
		
		/// <summary>
		/// Reports disciplineList[currentDiscipline], the discipline being played. A new instance
		/// is built on every read.
		/// </summary>
		public Profile.Profile.DisciplineVariant CurrentlyRunningDisciplineVariant
		{
			get
			{
				return new Profile.Profile.DisciplineVariant()
				{
					Difficulty = CurrentDifficult,
					DisciplineName = disciplineList[currentDiscipline].name
				};
			}
		}

		public bool IsSingleplayer
		{
			get { return isSingleplayer; }
		}

		void OnEnable( )
		{
			Instance = this;
		}
		
		void OnDisable( )
		{
			Instance = null;
		}

		/// <summary>
		/// Wraps SceneManager.LoadSceneAsync in a coroutine and returns the Coroutine, a
		/// YieldInstruction. A calling coroutine that yields it resumes only after the scene has
		/// fully loaded.
		/// </summary>
		YieldInstruction LoadSceneAsync( string sceneNameOrPath, LoadSceneMode loadMode )
		{
			return StartCoroutine( LoadSceneAsyncImpl( sceneNameOrPath, loadMode ) );
		}
		
		IEnumerator LoadSceneAsyncImpl( string sceneNameOrPath, LoadSceneMode loadMode )
		{
			yield return SceneManager.LoadSceneAsync( sceneNameOrPath, loadMode );
		}

		/// <summary>
		/// Leaves a discipline without recording a result; FinishDiscipline is the path that
		/// records one. Yielding the returned Coroutine waits until every scene is gone and the
		/// loading screen is released.
		/// </summary>
		public YieldInstruction UnloadDiscipline( Scene[] scenesToUnload )
		{
			return StartCoroutine( UnloadDisciplineRoutine( scenesToUnload ) );
		}

		protected IEnumerator UnloadDisciplineRoutine( Scene[] scenesToUnload )
		{
			// Input is switched off and the loading screen must be fully visible before any scene
			// is unloaded, so nothing is seen or used while it is torn down.
			UIInputController.Instance.DisableEventSystem( );
			LoadingScreen.BeginLoading( "UnloadDiscipline" );
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );

			// Looked up before unloading. If the manager lived in one of the unloaded scenes,
			// Unity's overloaded null check afterwards treats it as destroyed and the layout
			// change is skipped.
			SplitscreenCameraManager splitscreenCameraManager = FindObjectOfType<SplitscreenCameraManager>( );

			// Disciplines of this type keep a separate track scene in loadedTrack. It is unloaded
			// here by name, before the caller's scenes.
			if(disciplineList[currentDiscipline] is DifficultyDependentMultiSceneDisciplineDescription)
			{
				yield return SceneManager.UnloadSceneAsync( ( disciplineList[currentDiscipline] as DifficultyDependentMultiSceneDisciplineDescription ).loadedTrack.SceneName );
			}

			for ( int i = 0; i < scenesToUnload.Length; ++i )
			{
				yield return UnloadSceneAsync( scenesToUnload[i] );
			}

			if( splitscreenCameraManager != null )
			{
				splitscreenCameraManager.ChangeLayout( SplitscreenCameraManager.SplitscreenLayout.None );
			}

			// Resets the splitscreen layout for zero players whether or not a manager instance was
			// found.
			SplitscreenCameraManager.LayoutForPlayerCount( 0 );
			
			LoadingScreen.FinishLoading( "UnloadDiscipline" );
		}
		
		/// <summary>
		/// Ends a discipline with its result. The returned Coroutine can be yielded to wait for the
		/// whole routine, including the next screen opening.
		/// </summary>
		public YieldInstruction FinishDiscipline( Scene[] scenesToUnload, DisciplineResult result )
		{
			return StartCoroutine( FinishDisciplineRoutine( scenesToUnload, result ) );
		}

		/// <summary>
		/// Linear search by reference equality. An unknown or null character gives 0, which cannot
		/// be told apart from the first roster entry.
		/// </summary>
		public int GetCharacterId( CharacterTypeB character )
		{
			for(int i = 0; i < AvailableCharacters.Count; i++)
			{
				if(character == AvailableCharacters[i])
				{
					return i;
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Ids at or beyond Count return null instead of reaching the list indexer.
		/// </summary>
		public CharacterTypeB GetCharacter( int characterId )
		{
			if(characterId < AvailableCharacters.Count)
			{
				return AvailableCharacters[characterId];
			}

			return null;
		}

		/// <summary>
		/// Records a discipline result and picks the next screen. A singleplayer run with one
		/// discipline updates the profile's best score and returns to discipline selection. Any
		/// other run goes to the break-down, and a singleplayer competition also stores its
		/// standings for resuming.
		/// </summary>
		protected IEnumerator FinishDisciplineRoutine( Scene[] scenesToUnload, DisciplineResult result )
		{
			UIInputController.Instance.DisableEventSystem( );
			LoadingScreen.BeginLoading( "UnloadDiscipline" );
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );

			if( disciplineList[currentDiscipline] is DifficultyDependentMultiSceneDisciplineDescription )
			{
				yield return SceneManager.UnloadSceneAsync( ( disciplineList[currentDiscipline] as DifficultyDependentMultiSceneDisciplineDescription ).loadedTrack.SceneName );
			}

			for ( int i = 0; i < scenesToUnload.Length; ++i )
			{
				yield return UnloadSceneAsync( scenesToUnload[i] );
			}

			// The result joins breakDownData before either branch, so the break-down and pause
			// screens that receive breakDownData include it.
			breakDownData.AddDisciplineResult( result );
			breakDownData.Sort( );

			Profile.Profile profile = (Profile.Profile) ProfileManager.Instance.CurrentProfile;

			if( IsSingleplayer && disciplineList.Count == 1 )
			{
				Profile.Profile.DisciplineVariant disciplineVariant = CurrentlyRunningDisciplineVariant;
				// A default score of -1 marks that no result is stored yet, and the check below
				// always accepts a new score over it.
				Profile.Profile.DisciplineScore oldScore = profile.GetBestDisciplineResult( disciplineVariant, 
					new Profile.Profile.DisciplineScore { Placement = 0, Score = -1 } );
				// Player 0 is the human in the singleplayer runs built here (flag 0, IsComputer
				// false).
				DisciplineResult.ResultRow newScore = result.GetResultFor( initParams.Players[0] );

				// Only positive scores can become a best result. Example: with no stored result
				// (-1), a new 1200 is stored with its rank. With 1500 stored, 1200 replaces it
				// only when CompareScores(1500, 1200, ScoreType) returns 1.
				if( newScore.Score > 0 )
				{
					if(oldScore.Score < 0 || DisciplineDescription.CompareScores(oldScore.Score, newScore.Score, disciplineList[0].ScoreType) == 1)
					{
						profile.SetBestDisciplineResult( disciplineVariant,
							new Profile.Profile.DisciplineScore
							{
								Score = newScore.Score,
								Placement = newScore.Rank
							} );
					}
				}

				// SaveGame starts its own coroutine and is not awaited, so the save runs alongside
				// the menu transition.
				SaveGame( );
				
				// The human's character id and icon go back to the discipline selection screen
				// together with the discipline just played.
				int character = GetCharacterId(initParams.Players[0].Character);
				MusicManager.Instance.StartMenuMusic();
				yield return OpenDisciplineSelectionSingleCompetition( character, initParams.Players[0].Icon, disciplineList[0] );
			}
			else
			{
				// Only singleplayer competitions store standings and difficulty in the profile;
				// SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer reads them to offer
				// continuing. Multiplayer runs are still saved but leave these fields as they are.
				if( isSingleplayer )
				{
					profile.LastBreakDownData = breakDownData;
					profile.MostRecentSelectedDifficulty = currentDifficult;
				}
				
				SaveGame( );
				yield return OpenBreakDown( );
			}
			
			LoadingScreen.FinishLoading( "UnloadDiscipline" );
		}
		
		/// <summary>
		/// Same wrapping as LoadSceneAsync, here for unloading a Scene handle.
		/// </summary>
		private YieldInstruction UnloadSceneAsync( Scene scene )
		{
			return StartCoroutine( UnloadSceneAsyncImpl( scene ) );
		}
		
		private IEnumerator UnloadSceneAsyncImpl( Scene scene )
		{
			yield return SceneManager.UnloadSceneAsync( scene );
		}
		
		
		/// <summary>
		/// Startup runs as a coroutine because the steps below wait on asynchronous loading.
		/// </summary>
		private void Start( )
		{
			StartCoroutine( InitializeGame( ) );
		}

		IEnumerator InitializeGame( )
		{
			// Waits one frame, so initialization starts after the first frame's Start calls have
			// run.
			yield return null;
			
			Debug.LogFormat( "Initializing game on device {0}", SystemInfo.deviceModel );
			LoadingScreen.BeginLoading( "ApplicationSetup" );
			// Profile setup completes in full before audio options are loaded and before any scene
			// is requested.
			yield return StartCoroutine( InitProfileManager( ) );
			
			
			AudioOptions.Instance.LoadAudioOptions( );
		
			if ( WorldScene.IsValid )
			{
				yield return LoadSceneAsync(WorldScene.ScenePath, LoadSceneMode.Additive);
				
			}
			else
			{
				Log.W( "Can not load world scene {0}, not valid!", WorldScene.ScenePath );
			}
			if ( GymScene.IsValid )
			{
				yield return LoadSceneAsync( GymScene.ScenePath, LoadSceneMode.Additive );
				GymSceneRef = SceneManager.GetSceneByPath( GymScene.ScenePath );
			}
			else
			{
				Log.W( "Can not load gym scene {0}, not valid!", GymScene.ScenePath );
			}
			
			// The UI scene loads after the world and gym scenes and before the world scene is made
			// active.
			yield return LoadSceneAsync( UIScene.ScenePath, LoadSceneMode.Additive );
			// The active scene receives newly created GameObjects and supplies lighting settings.
			// The second IsValid check, on the Scene handle, covers a path that does not resolve
			// to a loaded scene.
			if(WorldScene.IsValid)
			{
				WorldSceneRef = SceneManager.GetSceneByPath(WorldScene.ScenePath);
				if(WorldSceneRef.IsValid())
					SceneManager.SetActiveScene(WorldSceneRef);
			}

			// WaitForSecondsRealtime ignores Time.timeScale.
			yield return new WaitForSecondsRealtime( 0.5f );

			// SplashScreen.isFinished reports on Unity's built-in startup splash; the game's own
			// splash scene loads only after it has ended.
			while (!SplashScreen.isFinished)
			{
				yield return null;
			}
			// The ApplicationSetup loading screen stays up until the splash scene has loaded.
			yield return OpenSplashScreen();
			LoadingScreen.FinishLoading( "ApplicationSetup" );
		}

		/// <summary>
		/// The public Start* methods let UI callbacks, which cannot yield, launch the matching
		/// coroutine on this component.
		/// </summary>
		public void StartCloseDisciplineSelectionSingleCompetition()
		{
			StartCoroutine( CloseDisciplineSelectionSingleCompetition() );
		}

		public void StartCloseDifficultySelectionCompetition()
		{
			StartCoroutine( CloseDifficultySelectionCompetition() );
		}

		public void StartCloseDisciplineSelectionMultiplayer()
		{
			StartCoroutine( CloseDisciplineSelectionMultiplayer() );
		}

		public void StartOpenMainMenu()
		{
			StartCoroutine( OpenMainMenu() );
		}

		/// <summary>
		/// Only loads the splash scene; StartGameMenuRoutine unloads it again.
		/// </summary>
		public IEnumerator OpenSplashScreen()
		{
			yield return LoadSceneAsync(SplashScreenScene.ScenePath, LoadSceneMode.Additive);
		}

		public void StartGameMenu()
		{
			StartCoroutine( StartGameMenuRoutine() );
		}

		/// <summary>
		/// Polls each frame until UIController.Instance and its MainMenu exist, so the menu never
		/// opens before the UI scene has set them up.
		/// </summary>
		public IEnumerator StartGameMenuRoutine()
		{
			while(UIController.Instance == null
			      || UIController.Instance.MainMenu == null)
			{
				yield return null;
			}

			UIInputController.Instance.DisableEventSystem();
			
			// Looked up by path, because only the scene reference was kept when the splash scene
			// was loaded, not a Scene handle.
			Scene splashBrireTecScene = SceneManager.GetSceneByPath( SplashScreenScene.ScenePath );
			yield return UnloadSceneAsync( splashBrireTecScene );
			
			// Load main menu
			yield return OpenMainMenu( );
		}

		/// <summary>
		/// Common return point to the menu. Clearing initParams drops the previous run's player
		/// setup.
		/// </summary>
		IEnumerator OpenMainMenu()
		{
			initParams = null;
			MusicManager.Instance.StartMenuMusic( );
			// The event system is enabled only after the open coroutine finishes. The default
			// button then takes focus, giving controller navigation a starting point.
			yield return UIController.Instance.MainMenu.Open( );
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.MainMenu.SelectDefaultButton();
		}

		/// <summary>
		/// Input is cut before the close animation, so the menu cannot take further selections
		/// while it closes.
		/// </summary>
		IEnumerator CloseMainMenu()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.MainMenu.Close( );
		}

		/// <summary>
		/// Arriving from character or difficulty selection passes a null discipline;
		/// FinishDisciplineRoutine passes the discipline just played.
		/// </summary>
		IEnumerator OpenDisciplineSelectionSingleCompetition( int playerCharacter, int team, DisciplineDescription discipline )
		{
			yield return UIController.Instance.DisciplineSelectionSingleCompetition.Open( playerCharacter, team, discipline );
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.DisciplineSelectionSingleCompetition.SelectDefaultButton();
		}

		IEnumerator CloseDisciplineSelectionSingleCompetition()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.DisciplineSelectionSingleCompetition.Close();
		}

		IEnumerator OpenCharacterTeamSelectionSinglePlayer(bool isCompetition)
		{
			yield return UIController.Instance.CharacterTeamSelectionSinglePlayer.Open( isCompetition );
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.CharacterTeamSelectionSinglePlayer.SelectDefaultButton();
		}

		IEnumerator CloseCharacterTeamSelectionSinglePlayer()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.CharacterTeamSelectionSinglePlayer.Close();
		}

		/// <summary>
		/// Used after a declined leave confirmation; Resume is called instead of Open.
		/// </summary>
		IEnumerator ResumeCharacterTeamSelectionSinglePlayer()
		{
			yield return UIController.Instance.CharacterTeamSelectionSinglePlayer.Resume();
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.CharacterTeamSelectionSinglePlayer.SelectDefaultButton();
		}

		IEnumerator OpenCharacterTeamSelectionMultiPlayer()
		{
			yield return UIController.Instance.CharacterTeamSelectionMultiplayer.Open();
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.CharacterTeamSelectionMultiplayer.SelectDefaultButton();
		}

		IEnumerator ResumeCharacterTeamSelectionMultiPlayer()
		{
			yield return UIController.Instance.CharacterTeamSelectionMultiplayer.Resume();
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.CharacterTeamSelectionMultiplayer.SelectDefaultButton();
		}

		IEnumerator CloseCharacterTeamSelectionMultiPlayer()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.CharacterTeamSelectionMultiplayer.Close();
		}

		public void StartSwitchFromMainMenuToCharacterTeamSelectionMultiPlayer()
		{
			StartCoroutine( SwitchFromMainMenuToCharacterTeamSelectionMultiPlayer() );
		}

		/// <summary>
		/// Multiplayer setup marks the run as multiplayer and clears initParams before the
		/// controller overlay is requested.
		/// </summary>
		IEnumerator SwitchFromMainMenuToCharacterTeamSelectionMultiPlayer()
		{
			yield return CloseMainMenu();
			isSingleplayer = false;
			initParams = null;
			if( OpenSwitchControllerOverlay() )
			{
				yield return OpenCharacterTeamSelectionMultiPlayer( );
			}
			else
			{
				isSingleplayer = true;
				yield return OpenMainMenu( );
			}
		}

		public void StartSwitchFromCharacterTeamSelectionMultiPlayerToMainMenu()
		{
			StartCoroutine( SwitchFromCharacterTeamSelectionMultiPlayerToMainMenu() );
		}

		/// <summary>
		/// Waits on the confirmation window by polling IsOpen each frame. BackVal true returns to
		/// the main menu; false resumes the multiplayer character screen.
		/// </summary>
		IEnumerator SwitchFromCharacterTeamSelectionMultiPlayerToMainMenu()
		{
			yield return CloseCharacterTeamSelectionMultiPlayer();

			yield return OpenConfirmation( Terms.UI.Confirmation.Title.LeaveMenu, Terms.UI.Confirmation.Subtitle.LeaveMenu );
			while ( UIController.Instance.ConfirmationWindow.IsOpen )
			{
				yield return null;
			}

			if ( UIController.Instance.ConfirmationWindow.BackVal )
			{
				yield return OpenMainMenu();
			}
			else
			{
				yield return ResumeCharacterTeamSelectionMultiPlayer();
			}
		}

		public void StartSwitchFromMainMenuToCharacterTeamSelectionSinglePlayer( bool isCompetition )
		{
			StartCoroutine( SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer( isCompetition ) );
		}

		/// <summary>
		/// Singleplayer entry. For a competition with saved standings, the player is asked whether
		/// to continue. Accepting rebuilds the run from the profile and starts the next discipline;
		/// declining discards the saved standings and opens character selection.
		/// </summary>
		IEnumerator SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer(bool isCompetition)
		{
			yield return CloseMainMenu();
			isSingleplayer = true;
			if( isSingleplayer )
			{
				Profile.Profile profile = (Profile.Profile) ProfileManager.Instance.CurrentProfile;
				// Continuing is offered only when the saved standings have between 1 and 11 rows.
				if( isCompetition 
					&& profile.LastBreakDownData != null
					&& profile.LastBreakDownData.Rows.Count > 0 
					&& profile.LastBreakDownData.Rows.Count < 12 )
				{
					yield return OpenConfirmation(Terms.UI.Confirmation.Title.ContinueCompetition, Terms.UI.Confirmation.Subtitle.ContinueCompetition);
					while(UIController.Instance.ConfirmationWindow.IsOpen)
					{
						yield return null;
					}
					
					if(UIController.Instance.ConfirmationWindow.BackVal)
					{
						breakDownData = profile.LastBreakDownData;
						// The number of Points entries in the first row becomes the next
						// discipline index. Example: 3 entries resume play at index 3, the fourth
						// discipline.
						currentDiscipline = breakDownData.Rows[0].Points.Count;

						// Local variable that shadows the field; StartGame stores it into the
						// field.
						DisciplineDescription.DisciplinePreparationParams initParams =
							new DisciplineDescription.DisciplinePreparationParams();
					
						// Players are re-added in Flag order 0 to 3, so the player with flag 0
						// becomes player 0 again. Rows with any other flag are not added.
						for ( int f = 0; f < 4; ++f )
						{
							for ( int i = 0; i < breakDownData.Rows.Count; ++i )
							{
								if(breakDownData.Rows[i].Player.Flag == f)
								{
									initParams.Players.Add(breakDownData.Rows[i].Player);
								}
							}
						}
						
						// The discipline list comes from the competition difficulty selection
						// screen, not from the profile.
						disciplineList = new List<DisciplineDescription>();
						disciplineList.AddRange(UIController.Instance.DifficultySelectionCompetition.Disciplines);
					
						DifficultLevel difficult = profile.MostRecentSelectedDifficulty;
						LoadingScreen.BeginLoading( "SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer" );
						yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
						// Passing true keeps the resumed run singleplayer.
						yield return StartGame( difficult, initParams, true );
						LoadingScreen.FinishLoading( "SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer" );
					}
					else
					{
						// Only the in-memory profile is changed here; no save is started.
						profile.LastBreakDownData = null;
						yield return OpenCharacterTeamSelectionSinglePlayer( isCompetition );
					}
				}
				else
				{
					yield return OpenCharacterTeamSelectionSinglePlayer( isCompetition );
				}
			}
			else
			{
				yield return OpenMainMenu();
			}
			
		}

		public void StartCloseConfirmation()
		{
			StartCoroutine(CloseConfirmation());
		}

		IEnumerator CloseConfirmation()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.ConfirmationWindow.Close( );
		}
		
		IEnumerator OpenConfirmation( string title, string content )
		{
			yield return UIController.Instance.ConfirmationWindow.Open( title, content );
			UIInputController.Instance.EnableEventSystem();
		}

		public void StartSwitchFromCharacterTeamSelectionSinglePlayerToMainMenu()
		{
			StartCoroutine( SwitchFromCharacterTeamSelectionSinglePlayerToMainMenu() );
		}

		IEnumerator SwitchFromCharacterTeamSelectionSinglePlayerToMainMenu()
		{
			yield return CloseCharacterTeamSelectionSinglePlayer( );

			isSingleplayer = true;
			yield return OpenConfirmation( Terms.UI.Confirmation.Title.LeaveMenu, Terms.UI.Confirmation.Subtitle.LeaveMenu );
			while ( UIController.Instance.ConfirmationWindow.IsOpen )
			{
				yield return null;
			}

			if ( UIController.Instance.ConfirmationWindow.BackVal )
			{
				yield return OpenMainMenu();
			}
			else
			{
				yield return ResumeCharacterTeamSelectionSinglePlayer();
			}
		}

		/// <summary>
		/// Must run before OpenDifficultySelectionSingleCompetition, which reads disciplineList[0].
		/// </summary>
		public void SetSingleCompetition( DisciplineDescription discipline, int playerCharacter, int team )
		{
			disciplineList.Clear();
			disciplineList.Add( discipline );
			
			StartCoroutine( SwitchFromDisciplineSelectionSingleCompetitionToDifficultySelection(playerCharacter, team));
		}

		/// <summary>
		/// Shared start of every discipline. It stores difficulty, players and mode in the fields
		/// that Restart and CloseBreakDownRoutine reuse, then prepares
		/// disciplineList[currentDiscipline]. Once the index has passed the end of the list, it
		/// shows the break-down instead.
		/// </summary>
		IEnumerator StartGame( DifficultLevel difficult, DisciplineDescription.DisciplinePreparationParams disciplineInitParams,
			bool isSingleplayer )
		{
			MusicManager.Instance.StartIngameMusic();
			
			currentDifficult = difficult;
			initParams = disciplineInitParams;
			this.isSingleplayer = isSingleplayer;

			// The difficulty is copied into the parameters, so the discipline receives it through
			// initParams.
			initParams.Difficulty = currentDifficult;
			
			if ( currentDiscipline < disciplineList.Count )
			{
				yield return disciplineList[currentDiscipline].PrepareDiscipline( initParams );
				UIInputController.Instance.EnableEventSystem();
			}
			else
			{
				yield return OpenBreakDown( );
			}
		}

		public void StartRestart()
		{
			StartCoroutine( Restart() );
		}

		/// <summary>
		/// Replays the current discipline. currentDiscipline is unchanged, so StartGame prepares
		/// the same entry with the same players and difficulty. Closing the pause first restores
		/// the time scale, sound and input maps.
		/// </summary>
		IEnumerator Restart()
		{
			yield return ClosePauseRoutine( );
			yield return null;
			LoadingScreen.BeginLoading( "Restart" );
			UIInputController.Instance.DisableEventSystem();
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );
			yield return BaseGameLogicMode.Instance.UnloadDiscipline();
			yield return null;
			yield return StartGame( currentDifficult, initParams, isSingleplayer );
			LoadingScreen.FinishLoading( "Restart" );
			UIInputController.Instance.EnableEventSystem();
		}

		public void StartSwitchFromDifficultySelectionToDisciplineSelectionSingleCompetition(int playerCharacter, int team)
		{
			StartCoroutine(SwitchFromDifficultySelectionToDisciplineSelectionSingleCompetition(playerCharacter, team));
		}

		/// <summary>
		/// Back from difficulty selection to discipline selection; disciplineList keeps the
		/// discipline chosen earlier.
		/// </summary>
		IEnumerator SwitchFromDifficultySelectionToDisciplineSelectionSingleCompetition(int playerCharacter, int team)
		{
			yield return CloseDifficultySelectionSingleCompetition();
			yield return OpenDisciplineSelectionSingleCompetition(playerCharacter, team, null);
		}

		public void StartSwitchFromDisciplineSelectionSingleCompetitionToDifficultySelection(int playerCharacter, int team)
		{
			StartCoroutine(SwitchFromDisciplineSelectionSingleCompetitionToDifficultySelection(playerCharacter, team));
		}

		IEnumerator SwitchFromDisciplineSelectionSingleCompetitionToDifficultySelection(int playerCharacter, int team)
		{
			yield return CloseDisciplineSelectionSingleCompetition();
			yield return OpenDifficultySelectionSingleCompetition(playerCharacter, team);
		}

		IEnumerator OpenDifficultySelectionSingleCompetition(int playerCharacter, int team)
		{
			yield return UIController.Instance.DifficultySelectionSingleCompetition.Open(disciplineList[0], playerCharacter, team);
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.DifficultySelectionSingleCompetition.SelectDefaultButton();
		}

		IEnumerator CloseDifficultySelectionSingleCompetition()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.DifficultySelectionSingleCompetition.Close();
		}

		public void StartSwitchDifficultySelectionSingleCompetitionToGame(DifficultLevel difficult, int playerCharacter, int team)
		{
			StartCoroutine(SwitchDifficultySelectionSingleCompetitionToGame(difficult, playerCharacter, team));
		}

		/// <summary>
		/// Builds a four-player run for one discipline: the human with flag 0 and three computer
		/// players with flags 1 to 3 and random strengths for the chosen difficulty.
		/// </summary>
		IEnumerator SwitchDifficultySelectionSingleCompetitionToGame( DifficultLevel difficult, int playerCharacter, int team )
		{
			UIInputController.Instance.DisableEventSystem( );
			LoadingScreen.BeginLoading( "SwitchDifficultySelectionSingleCompetitionToGame" );
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );
			yield return CloseDifficultySelectionSingleCompetition( );

			DisciplineDescription.DisciplinePreparationParams initParams = new DisciplineDescription.DisciplinePreparationParams();
			int nextFlag = 0;
			initParams.Players.Add( new BaseGameLogicMode.PlayerDescription
			{
				Character = AvailableCharacters[playerCharacter],
				ControllingReWiredPlayerId = 0,
				IsComputer = false,
				Name = "P1",
				InvertYAxis = false,
				Flag = nextFlag++,
				Icon = team
			} );

			// The defaults 0 to 1 remain if the difficulty matches no case.
			float minStrength = 0.0f;
			float maxStrength = 1.0f;
			GetComputerStrengthDistributionForDifficulty( difficult, ref minStrength, ref maxStrength );

			for ( int i = 0; i < 3; ++i )
			{
				// Computer icons follow the human's team and wrap at 10. Example: team 8 gives 9,
				// 0 and 1.
				int currentTeam = team + i + 1;
				if ( currentTeam >= 10 )
				{
					currentTeam -= 10;
				}

				// Random.Range with floats can return either bound, so Difficult05 yields
				// strengths from 0.95 to 1.0.
				initParams.Players.Add( new BaseGameLogicMode.PlayerDescription
				{
					Character = AvailableCharacters[0],
					ControllingReWiredPlayerId = 0,
					IsComputer = true,
					Name = string.Format( "COM{0}", i + 1 ),
					ComputerStrength = UnityEngine.Random.Range( minStrength, maxStrength ),
					InvertYAxis = false,
					Flag = nextFlag++,
					Icon = currentTeam
				} );
			}

			// A fresh run: index 0, and new standings holding all four players.
			currentDiscipline = 0;
			breakDownData = new BreakDownData();
			foreach (var player in initParams.Players)
			{
				breakDownData.AddPlayer(player);
			}
			yield return StartGame( difficult, initParams, true );
			LoadingScreen.FinishLoading( "SwitchDifficultySelectionSingleCompetitionToGame" );
			UIInputController.Instance.EnableEventSystem( );
		}

		/// <summary>
		/// Maps a difficulty to the range that computer strengths are drawn from. Neighbouring
		/// ranges overlap (0.2–0.5 and 0.3–0.6), and the top one is narrow (0.95–1.0). Any other
		/// value leaves both ref arguments unchanged.
		/// </summary>
		static void GetComputerStrengthDistributionForDifficulty( DifficultLevel difficult, ref float minStrength, ref float maxStrength )
		{
			switch ( difficult )
			{
				case DifficultLevel.Difficult01:
					minStrength = 0.0f;
					maxStrength = 0.3f;
					break;
				case DifficultLevel.Difficult02:
					minStrength = 0.2f;
					maxStrength = 0.5f;
					break;
				case DifficultLevel.Difficult03:
					minStrength = 0.3f;
					maxStrength = 0.6f;
					break;
				case DifficultLevel.Difficult04:
					minStrength = 0.6f;
					maxStrength = 0.9f;
					break;
				case DifficultLevel.Difficult05:
					minStrength = 0.95f;
					maxStrength = 1.0f;
					break;
			}
		}

		public void StartSwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionSingleCompetition(int playerCharacter, int team)
		{
			StartCoroutine(SwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionSingleCompetition(playerCharacter, team));
		}

		IEnumerator SwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionSingleCompetition(int playerCharacter, int team)
		{
			yield return CloseCharacterTeamSelectionSinglePlayer();
			yield return OpenDisciplineSelectionSingleCompetition(playerCharacter, team, null);
		}

		public void StartSwitchFromDisciplineSelectionSingleCompetitionToCharacterTeamSelectionSinglePlayer()
		{
			StartCoroutine(SwitchFromDisciplineSelectionSingleCompetitionToCharacterTeamSelectionSinglePlayer());
		}

		IEnumerator SwitchFromDisciplineSelectionSingleCompetitionToCharacterTeamSelectionSinglePlayer()
		{
			yield return CloseDisciplineSelectionSingleCompetition();
			yield return OpenCharacterTeamSelectionSinglePlayer(false);
		}

		public void StartSwitchFromDifficultySelectionCompetitionToGame( DifficultLevel difficult, List<DisciplineDescription> disciplines,
			int playerCharacter, int team )
		{
			StartCoroutine( SwitchFromDifficultySelectionCompetitionToGame( difficult, disciplines, playerCharacter, team ) );
		}

		/// <summary>
		/// Same player setup as the single-discipline version, but for the full competition list.
		/// Flags are set directly to 0 to 3, and the strength range is looked up for each opponent.
		/// </summary>
		IEnumerator SwitchFromDifficultySelectionCompetitionToGame( DifficultLevel difficult,
			List<DisciplineDescription> disciplines, int playerCharacter, int team )
		{
			UIInputController.Instance.DisableEventSystem( );
			LoadingScreen.BeginLoading( "SwitchFromDifficultySelectionCompetitionToGame" );
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );
			yield return CloseDifficultySelectionCompetition( );

			DisciplineDescription.DisciplinePreparationParams initParams = new DisciplineDescription.DisciplinePreparationParams();
			initParams.Players.Add( new BaseGameLogicMode.PlayerDescription
			{
				Character = AvailableCharacters[playerCharacter],
				ControllingReWiredPlayerId = 0,
				IsComputer = false,
				Name = "P1",
				InvertYAxis = false,
				Flag = 0,
				Icon = team
			} );

			for ( int i = 0; i < 3; ++i )
			{
				int currentTeam = team + i + 1;
				if ( currentTeam >= 10 )
				{
					currentTeam -= 10;
				}

				float minStrength = 0.0f;
				float maxStrength = 1.0f;
				GetComputerStrengthDistributionForDifficulty( difficult, ref minStrength, ref maxStrength );
				initParams.Players.Add( new BaseGameLogicMode.PlayerDescription
				{
					Character = AvailableCharacters[0],
					ControllingReWiredPlayerId = 0,
					IsComputer = true,
					Name = string.Format( "COM{0}", i + 1 ),
					ComputerStrength = UnityEngine.Random.Range( minStrength, maxStrength ),
					InvertYAxis = false,
					Flag = i+1,
					Icon = currentTeam
				} );
			}

			currentDiscipline = 0;
			disciplineList.Clear();
			disciplineList.AddRange( disciplines );
			breakDownData = new BreakDownData();
			foreach (var player in initParams.Players)
			{
				breakDownData.AddPlayer(player);
			}

			// isSingleplayer is passed as it stands;
			// SwitchFromMainMenuToCharacterTeamSelectionSinglePlayer set it to true.
			yield return StartGame( difficult, initParams, isSingleplayer );
			LoadingScreen.FinishLoading( "SwitchFromDifficultySelectionCompetitionToGame" );
			UIInputController.Instance.EnableEventSystem( );
		}

		public void StartSwitchFromDifficultySelectionCompetitionToCharacterTeamSelectionSinglePlayer()
		{
			StartCoroutine( SwitchFromDifficultySelectionCompetitionToCharacterTeamSelectionSinglePlayer() );
		}

		IEnumerator SwitchFromDifficultySelectionCompetitionToCharacterTeamSelectionSinglePlayer()
		{
			yield return CloseDifficultySelectionCompetition();
			yield return OpenCharacterTeamSelectionSinglePlayer( true );
		}

		public void StartSwitchFromDisciplineSelectionSingleCompetitionToCheckLastCompetition( int playerCharacter, int team )
		{
			StartCoroutine( SwitchFromDisciplineSelectionSingleCompetitionToCheckLastCompetition( playerCharacter, team ) );
		}

		/// <summary>
		/// Closes discipline selection and opens difficulty selection, the same steps as
		/// SwitchFromDisciplineSelectionSingleCompetitionToDifficultySelection.
		/// </summary>
		IEnumerator SwitchFromDisciplineSelectionSingleCompetitionToCheckLastCompetition( int playerCharacter, int team )
		{
			yield return CloseDisciplineSelectionSingleCompetition();
			yield return OpenDifficultySelectionSingleCompetition(playerCharacter, team);
		}

		IEnumerator OpenDifficultySelectionCompetition( int playerCharacter, int team )
		{
			yield return UIController.Instance.DifficultySelectionCompetition.Open( playerCharacter, team );
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.DifficultySelectionCompetition.SelectDefaultButton();
		}

		IEnumerator CloseDifficultySelectionCompetition()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.DifficultySelectionCompetition.Close();
		}

		public void StartSwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionCompetition( int playerCharacter, int team )
		{
			StartCoroutine( SwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionCompetition( playerCharacter, team ) );
		}

		/// <summary>
		/// Competition path: character selection leads straight to difficulty selection for the
		/// whole competition.
		/// </summary>
		IEnumerator SwitchFromCharacterTeamSelectionSinglePlayerToDisciplineSelectionCompetition( int playerCharacter, int team )
		{
			yield return CloseCharacterTeamSelectionSinglePlayer();
			yield return OpenDifficultySelectionCompetition( playerCharacter, team );
		}

		public void StartSwitchFromCharacterTeamSelectionMultiPlayerToDisciplineSelectionMultiplayer(List<BaseGameLogicMode.PlayerDescription> players)
		{
			StartCoroutine( SwitchFromCharacterTeamSelectionMultiPlayerToDisciplineSelectionMultiplayer(players) );
		}

		IEnumerator SwitchFromCharacterTeamSelectionMultiPlayerToDisciplineSelectionMultiplayer(List<BaseGameLogicMode.PlayerDescription> players)
		{
			yield return CloseCharacterTeamSelectionMultiPlayer();
			yield return OpenDisciplineSelectionMultiplayer(players);
		}

		public void StartSwitchFromDisciplineSelectionMultiplayerToCharacterTeamSelectionMultiPlayer()
		{
			StartCoroutine( SwitchFromDisciplineSelectionMultiplayerToCharacterTeamSelectionMultiPlayer() );
		}

		IEnumerator SwitchFromDisciplineSelectionMultiplayerToCharacterTeamSelectionMultiPlayer()
		{
			yield return CloseDisciplineSelectionMultiplayer();
			yield return OpenCharacterTeamSelectionMultiPlayer();
		}

		IEnumerator OpenDisciplineSelectionMultiplayer(List<BaseGameLogicMode.PlayerDescription> players)
		{
			yield return UIController.Instance.DisciplineSelectionMultiplayer.Open( players );
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.DisciplineSelectionMultiplayer.SelectDefaultButton();
		}

		IEnumerator CloseDisciplineSelectionMultiplayer()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.DisciplineSelectionMultiplayer.Close();
		}

		public void StartSwitchFromDisciplineSelectionMultiplayerToStartGame( List<BaseGameLogicMode.PlayerDescription> players, 
			List<DisciplineData> currentDisciplineList )
		{
			StartCoroutine( SwitchFromDisciplineSelectionMultiplayerToStartGame( players, currentDisciplineList ) );
		}

		/// <summary>
		/// Input is shut off at three levels (the menu itself, the event system and the controller
		/// maps) while the loading screen comes up. The maps come back on only after the selection
		/// screen has closed.
		/// </summary>
		IEnumerator SwitchFromDisciplineSelectionMultiplayerToStartGame( List<BaseGameLogicMode.PlayerDescription> players, 
			List<DisciplineData> currentDisciplineList )
		{
			currentDiscipline = 0;
			UIController.Instance.DisciplineSelectionMultiplayer.DisableInput();
			UIInputController.Instance.DisableEventSystem();
			SetInputMaps( false );
			LoadingScreen.BeginLoading( "SwitchFromDisciplineSelectionMultiplayerToStartGame" );
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine( );
			
			yield return CloseDisciplineSelectionMultiplayer();
			SetInputMaps( true );
			
			yield return StartMultipLayerGame( players, currentDisciplineList );
			LoadingScreen.FinishLoading( "SwitchFromDisciplineSelectionMultiplayerToStartGame" );
			UIInputController.Instance.EnableEventSystem();
		}

		IEnumerator OpenOptionsMenu()
		{
			yield return UIController.Instance.OptionsMenu.Open();
			UIInputController.Instance.EnableEventSystem();
			UIController.Instance.OptionsMenu.SelectDefaultButton();
		}

		IEnumerator CloseOptionsMenu()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.OptionsMenu.Close();
		}

		public void StartSwitchFromMainMenuToOptionsMenu()
		{
			StartCoroutine( SwitchFromMainMenuToOptionsMenu() );
		}

		/// <summary>
		/// In the code shown, the options menu is reached only from the main menu and returns to
		/// it.
		/// </summary>
		IEnumerator SwitchFromMainMenuToOptionsMenu()
		{
			yield return CloseMainMenu();
			yield return OpenOptionsMenu();
		}

		public void StartSwitchFromOptionsMenuToMainMenu()
		{
			StartCoroutine( SwitchFromOptionsMenuToMainMenu() );
		}

		IEnumerator SwitchFromOptionsMenuToMainMenu()
		{
			yield return CloseOptionsMenu();
			yield return OpenMainMenu();
		}

		/// <summary>
		/// Sets up a multiplayer run and prepares its first discipline directly, without going
		/// through StartGame, so currentDifficult and initParams.Difficulty are not set here.
		/// </summary>
		IEnumerator StartMultipLayerGame(List<BaseGameLogicMode.PlayerDescription> players, List<DisciplineData> currentDisciplineList)
		{
			MusicManager.Instance.StartIngameMusic();
			
			isSingleplayer = false;
			breakDownData = new BreakDownData();
			foreach (var player in players)
			{
				breakDownData.AddPlayer(player);
			}
			
			// Only the Description of each DisciplineData is kept.
			this.disciplineList.Clear();
			foreach ( var disciplineData in currentDisciplineList )
			{
				this.disciplineList.Add( disciplineData.Description );
			}

			initParams = new DisciplineDescription.DisciplinePreparationParams();
			initParams.Players.AddRange(players);

			yield return disciplineList[0].PrepareDiscipline(initParams);
			UIInputController.Instance.EnableEventSystem();
		}

		/// <summary>
		/// Enables or disables every action element map in the five listed categories, for each
		/// player that ReInput returns. Pause, loading and confirmation flows use it to stop
		/// gameplay controls. Categories not listed are left as they are.
		/// </summary>
		void SetInputMaps(bool state)
		{
			// Configure our Input Maps
			IList<Player> players = ReInput.players.GetPlayers( false );
			foreach ( Player player in players )
			{
				foreach ( ControllerMap map in player.controllers.maps.GetAllMapsInCategory( "AimingAndShooting" ) )
				{
					foreach ( ActionElementMap actionElementMap in map.AllMaps )
					{
						actionElementMap.enabled = state;
					}
				}

				foreach ( ControllerMap map in player.controllers.maps.GetAllMapsInCategory( "Default" ) )
				{
					foreach ( ActionElementMap actionElementMap in map.AllMaps )
					{
						actionElementMap.enabled = state;
					}
				}

				foreach ( ControllerMap map in player.controllers.maps.GetAllMapsInCategory( "Running" ) )
				{
					foreach ( ActionElementMap actionElementMap in map.AllMaps )
					{
						actionElementMap.enabled = state;
					}
				}

				foreach ( ControllerMap map in player.controllers.maps.GetAllMapsInCategory( "Weightlifting" ) )
				{
					foreach ( ActionElementMap actionElementMap in map.AllMaps )
					{
						actionElementMap.enabled = state;
					}
				}

				foreach ( ControllerMap map in player.controllers.maps.GetAllMapsInCategory( "Throwing" ) )
				{
					foreach ( ActionElementMap actionElementMap in map.AllMaps )
					{
						actionElementMap.enabled = state;
					}
				}
			}
		}

		/// <summary>
		/// Time scale in effect when the pause opened; ClosePauseRoutine and
		/// GoToMainMenuFromPauseRoutine put it back.
		/// </summary>
		float lastTimeScale;

		/// <summary>
		/// Freezes play (time scale 0, game sound effects muted, input maps off) and opens the
		/// pause menu that fits the run. A singleplayer run with one discipline gets the single
		/// competition menu, one with more disciplines the competition menu, and multiplayer the
		/// multiplayer menu. The menu's Open coroutine is started but not awaited.
		/// </summary>
		public void OpenPause( )
		{
			lastTimeScale = Time.timeScale;
			Time.timeScale = 0;
			AudioOptions.Instance.MuteGameSFX();
			SetInputMaps( false );
			
			if ( isSingleplayer )
			{
				if ( disciplineList.Count == 1 )
				{
					OpenPauseSingleCompetition();
				}
				else
				{
					OpenPauseCompetition();
				}
			}
			else
			{
				OpenPauseMultiplayer();
			}
		}
		
		private void OpenPauseMultiplayer()
		{
			StartCoroutine( UIController.Instance.PauseMenuMultiplayer.Open( breakDownData, disciplineList, currentDiscipline ) );
		}

		/// <summary>
		/// The single competition menu receives only its discipline and difficulty; the other two
		/// pause menus receive the full standings, the list and the current position.
		/// </summary>
		private void OpenPauseSingleCompetition()
		{
			StartCoroutine( UIController.Instance.PauseMenuSingleCompetition.Open( disciplineList[0], CurrentDifficult ) );
		}
		
		private void OpenPauseCompetition()
		{
			StartCoroutine( UIController.Instance.PauseMenuCompetition.Open( breakDownData, disciplineList, currentDiscipline ) );
		}
		
		/// <summary>
		/// UI input is enabled before the break-down opens.
		/// </summary>
		IEnumerator OpenBreakDown()
		{
			UIInputController.Instance.EnableEventSystem();
			yield return UIController.Instance.BreakDown.Open( breakDownData, disciplineList, currentDiscipline );
		}

		public void GoToMainMenuFromPause()
		{
			StartCoroutine( GoToMainMenuFromPauseRoutine() );
		}
		
		/// <summary>
		/// Pause-to-menu flow. Closing the pause restores time and input, then both are frozen
		/// again while a confirmation with mode-specific text is shown.
		/// </summary>
		IEnumerator GoToMainMenuFromPauseRoutine()
		{
			UIInputController.Instance.DisableEventSystem();
			yield return ClosePauseRoutine();
			UIInputController.Instance.EnableEventSystem();
			Time.timeScale = 0;
			SetInputMaps( false );
			
			bool wasSplitscreenOpen = false;
			
			if ( IsSingleplayer )
			{
				if ( disciplineList.Count != 1 )
				{
					yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu, 
						Terms.UI.Confirmation.Subtitle.Competition );
				}
				else
				{
					yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu,
						Terms.UI.Confirmation.Subtitle.UnsavedProgress );
				}
			}
			else
			{
				// In multiplayer, the split-screen UI is hidden during the confirmation and
				// reopened only if the player stays in the game.
				wasSplitscreenOpen = UIController.Instance.SplitScreen.IsOpen();
				UIController.Instance.SplitScreen.Close();
				yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu, Terms.UI.Confirmation.Subtitle.Multiplayer );
			}
			
			while ( UIController.Instance.ConfirmationWindow.IsOpen )
			{
				yield return null;
			}

			// lastTimeScale still holds the value saved by OpenPause, since ClosePauseRoutine only
			// reads it. A confirmed exit then sets the time scale to 1 before the discipline is
			// unloaded.
			Time.timeScale = lastTimeScale;
			SetInputMaps( true );
			
			if ( UIController.Instance.ConfirmationWindow.BackVal )
			{
				LoadingScreen.BeginLoading( "GoToMainMenuFromPauseRoutine" );
				yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
				Time.timeScale = 1;
				yield return BaseGameLogicMode.Instance.UnloadDiscipline();
				if ( IsSingleplayer && disciplineList.Count == 1 )
				{
					yield return CloseDifficultySelectionCompetition();
				}
                else
                {
					UIInputController.Instance.DisableEventSystem( );
                }
				yield return OpenMainMenu();
				LoadingScreen.FinishLoading( "GoToMainMenuFromPauseRoutine" );
				UIInputController.Instance.EnableEventSystem();
			}
			else
			{
				if ( !IsSingleplayer && wasSplitscreenOpen )
				{
					UIController.Instance.SplitScreen.ReOpen();
				}
				
				// Staying in the game reopens the pause menu, which saves the restored time scale
				// again and freezes play.
				OpenPause( );
			}
			
		}

		public void GotoMainMenuFromBreakDown()
		{
			StartCoroutine( GotoMainMenuFromBreakDownRoutine() );
		}
		
		/// <summary>
		/// Same confirmation flow as the pause exit, but starting from the break-down screen, so
		/// there is no discipline to unload. Declining reopens the break-down. The loading key only
		/// has to match between the BeginLoading and FinishLoading calls below.
		/// </summary>
		IEnumerator GotoMainMenuFromBreakDownRoutine( )
		{
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.BreakDown.Close();
			SetInputMaps( false );
					
			if ( IsSingleplayer )
			{
				if ( disciplineList.Count != 1 )
				{
					yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu, Terms.UI.Confirmation.Subtitle.Competition );
				}
				else
				{
					yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu, Terms.UI.Confirmation.Subtitle.UnsavedProgress );
				}
			}
			else
			{
				yield return OpenConfirmation( Terms.UI.Confirmation.Title.MainMenu, Terms.UI.Confirmation.Subtitle.Multiplayer );
			}
			
			while ( UIController.Instance.ConfirmationWindow.IsOpen )
			{
				yield return null;
			}

			SetInputMaps( true );
			
			if ( UIController.Instance.ConfirmationWindow.BackVal )
			{
				LoadingScreen.BeginLoading( "GoToMainMenuFromPauseRoutine" );
				yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
				
				if ( IsSingleplayer && disciplineList.Count == 1 )
				{
					yield return CloseDifficultySelectionCompetition();
				}
				
				yield return OpenMainMenu();
				LoadingScreen.FinishLoading( "GoToMainMenuFromPauseRoutine" );
				UIInputController.Instance.EnableEventSystem();
			}
			else
			{
				UIInputController.Instance.EnableEventSystem();
				yield return UIController.Instance.BreakDown.ReOpen( );
			}
		}

		public void CloseBreakDown()
		{
			StartCoroutine( CloseBreakDownRoutine() );
		}
		
		/// <summary>
		/// Moves on to the next discipline after the break-down, or ends the run. Example: with 3
		/// disciplines, closing after index 2 raises currentDiscipline to 3; 3 &lt; 3 + 1 holds, so
		/// the run ends.
		/// </summary>
		IEnumerator CloseBreakDownRoutine()
		{
			LoadingScreen.BeginLoading( "CloseBreakDown" );
			
			UIInputController.Instance.DisableEventSystem();
			yield return UIController.Instance.BreakDown.Close();
			// The increment happens after the break-down has closed and before the end check.
			currentDiscipline++;

			if ( disciplineList.Count < currentDiscipline + 1 )
			{
				if( isSingleplayer )
				{
					Profile.Profile profile = (Profile.Profile) ProfileManager.Instance.CurrentProfile;
					profile.LastBreakDownData = null;

					// The cup and level unlock apply only when the player in the first standings
					// row is human.
					if( !breakDownData.Rows[0].Player.IsComputer )
					{
						UnlockCupAchievement( CurrentDifficult );
						
						// The next difficulty is unlocked by enum arithmetic. Example: finishing
						// Difficult02 with Difficult02 unlocked raises the unlocked level to
						// Difficult03. A level already above CurrentDifficult + 1 is left as it
						// is.
						if( profile.CurrentUnlockedLevel < DifficultLevel.Difficult05
							&& profile.CurrentUnlockedLevel < CurrentDifficult + 1 )
						{
							profile.CurrentUnlockedLevel = CurrentDifficult + 1;
						}
					}
					
				}	
				
				// Every finished run is saved, then the cutscene takes over; CloseCutscene later
				// returns to the main menu.
				SaveGame( );
				yield return OpenCutscene();
				UIInputController.Instance.EnableEventSystem();
			}
			else
			{
				yield return StartGame( CurrentDifficult, initParams, isSingleplayer );
			}
			
			LoadingScreen.FinishLoading( "CloseBreakDown" );
		}

		/// <summary>
		/// Static, so game modes can call it without a reference, but it reads Instance. Any
		/// exception, including one from a missing Instance or profile, is logged and not rethrown.
		/// </summary>
		public static void CheckMasterAchievementUnlock( DisciplineResult disciplineResult, Achievement masterAchievement, BaseGameLogicMode gameLogicMode )
		{
			try
			{
				if ( Instance.IsSingleplayer )
				{
					BaseGameLogicMode.PlayerDescription playerDescription = gameLogicMode.PlayerStates[ 0 ].Description;
					// Rank 0 counts as first place, here and in
					// AllDifficultiesFinishedFirstHelper.
					if ( !playerDescription.IsComputer && disciplineResult.GetResultFor( playerDescription ).Rank == 0 )
					{
						var helper =
							new AllDifficultiesFinishedFirstHelper( Instance.CurrentlyRunningDisciplineVariant,
								(Profile.Profile) ProfileManager.Instance.CurrentProfile );

						if ( helper.IsFirstPlaceOnAllDifficulties )
						{
							Achievements.Instance.Unlock( masterAchievement );
						}
					}
				}
			}
			catch ( Exception ex )
			{
				Log.X( ex );
			}
		}

		/// <summary>
		/// Checks whether the current discipline has a first place on all five difficulties. The
		/// run just won counts as first without waiting for it to be written to the profile.
		/// </summary>
		class AllDifficultiesFinishedFirstHelper
		{
			private readonly Profile.Profile.DisciplineVariant newFirstRank;
			private readonly Profile.Profile profile;

			public AllDifficultiesFinishedFirstHelper( Profile.Profile.DisciplineVariant newFirstRank, Profile.Profile profile )
			{
				this.newFirstRank = newFirstRank;
				this.profile = profile;
			}

			/// <summary>
			/// Example: after a win on Difficult03, that level returns 0 and each other level
			/// returns its stored placement. A level never played returns the default int.MaxValue,
			/// which fails the check.
			/// </summary>
			private int GetRank( DifficultLevel level )
			{
				if ( level == newFirstRank.Difficulty )
				{
					return 0;
				}

				return profile.GetBestDisciplineResult( new Profile.Profile.DisciplineVariant
				{
					Difficulty = level,
					DisciplineName = newFirstRank.DisciplineName
				}, new Profile.Profile.DisciplineScore
				{
					Score = -1,
					Placement = int.MaxValue
				} ).Placement;
			}
			
			public bool IsFirstPlaceOnAllDifficulties
			{
				get
				{
					return GetRank( DifficultLevel.Difficult01 ) == 0
					       && GetRank( DifficultLevel.Difficult02 ) == 0
					       && GetRank( DifficultLevel.Difficult03 ) == 0
					       && GetRank( DifficultLevel.Difficult04 ) == 0
					       && GetRank( DifficultLevel.Difficult05 ) == 0;
				}
			}
		}

		/// <summary>
		/// Each difficulty maps to one cup achievement; any other value unlocks nothing.
		/// </summary>
		private void UnlockCupAchievement( DifficultLevel currentDifficultLevel )
		{
			switch ( currentDifficultLevel )
			{
				case DifficultLevel.Difficult01:
					Achievements.Instance.Unlock( CommonAchievementUnlocker.Instance.WoodCupWinner );
					break;
				case DifficultLevel.Difficult02:
					Achievements.Instance.Unlock( CommonAchievementUnlocker.Instance.IronCupWinner );
					break;
				case DifficultLevel.Difficult03:
					Achievements.Instance.Unlock( CommonAchievementUnlocker.Instance.BronzeCupWinner );
					break;
				case DifficultLevel.Difficult04:
					Achievements.Instance.Unlock( CommonAchievementUnlocker.Instance.SilverCupWinner );
					break;
				case DifficultLevel.Difficult05:
					Achievements.Instance.Unlock( CommonAchievementUnlocker.Instance.GoldCupWinner );
					break;
				default: break;
			}
		}

		/// <summary>
		/// The cutscene scene is optional; the cutscene UI opens with the final standings either
		/// way.
		/// </summary>
		IEnumerator OpenCutscene()
		{
			LoadingScreen.BeginLoading("OpenCutscene");
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();

			if( CutScene.IsValid )
			{
				yield return LoadSceneAsync( CutScene.ScenePath, LoadSceneMode.Additive );
			}
			
			yield return UIController.Instance.Cutscene.Open( breakDownData );
			LoadingScreen.FinishLoading("OpenCutscene");
		}

		public void StartCloseCutscene()
		{
			StartCoroutine( CloseCutscene() );
		}
		
		/// <summary>
		/// Reverses OpenCutscene: the UI closes first, then the scene is unloaded, then the main
		/// menu opens.
		/// </summary>
		IEnumerator CloseCutscene()
		{
			LoadingScreen.BeginLoading("CloseCutscene");
			yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
			yield return UIController.Instance.Cutscene.Close();
			
			if ( CutScene.IsValid )
			{
				Scene scene = SceneManager.GetSceneByPath( CutScene.ScenePath );
				yield return UnloadSceneAsync( scene );
			}

			yield return OpenMainMenu( );
			LoadingScreen.FinishLoading("CloseCutscene");
		}
		
		public void ClosePause()
		{
			StartCoroutine( ClosePauseRoutine() );
		}
		
		/// <summary>
		/// Closes the pause menu chosen by the same rules as OpenPause and waits one frame. It then
		/// turns input maps and game sound back on and restores the time scale saved in OpenPause.
		/// </summary>
		IEnumerator ClosePauseRoutine()
		{
			if ( isSingleplayer )
			{
				if ( disciplineList.Count == 1 )
				{
					yield return ClosePauseSingleCompetition();
				}
				else
				{
					yield return ClosePauseCompetition();
				}
			}
			else
			{
				yield return ClosePauseMultiplayer();
			}

			yield return null;
			
			SetInputMaps(true);
			AudioOptions.Instance.UnMuteGameSFX();
			Time.timeScale = lastTimeScale;
		}
		
		private IEnumerator ClosePauseSingleCompetition()
		{
			yield return UIController.Instance.PauseMenuSingleCompetition.Close();
		}
		
		private IEnumerator ClosePauseCompetition()
		{
			yield return UIController.Instance.PauseMenuCompetition.Close();
		}
		
		private IEnumerator ClosePauseMultiplayer()
		{
			yield return UIController.Instance.PauseMenuMultiplayer.Close();
		}
		
		/// <summary>
		/// The new profile is installed as current before Initialize runs. Slot 0 is loaded here,
		/// and SaveGameRoutine saves the same slot.
		/// </summary>
		IEnumerator InitProfileManager( )
		{
			ProfileManager.CreateInstance( );
			PlayerProfile = new Profile.Profile();

			ProfileManager.Instance.CurrentProfile = PlayerProfile;
			yield return null;
			yield return null;

			yield return ProfileManager.Instance.Initialize( );
			yield return null;

			Debug.Log( "LoadProfile(0)" );
			
			yield return ProfileManager.Instance.BeginToLoadProfile( 0 );
		}

		/// <summary>
		/// The save coroutine runs on this component, and callers do not wait for it to finish.
		/// </summary>
		public void SaveGame()
		{
			StartCoroutine( SaveGameRoutine() );
		}

		IEnumerator SaveGameRoutine()
		{
			yield return ProfileManager.Instance.EnsureProfileSaved( 0 );
		}

		/// <summary>
		/// Two frames after OpenSwitchControllerOverlay removed it, the disconnect handler is
		/// attached again and the guard is cleared. Disconnects within that gap are not handled.
		/// Within this class, the handler is attached only here.
		/// </summary>
		private IEnumerator ReAddDisconnectListener()
		{
			yield return null;
			yield return null;
			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
			isSwitchOverlayOpen = false;
		}

		private void OnControllerDisconnected( ControllerStatusChangedEventArgs args )
		{
			OpenSwitchControllerOverlay();
		}

		/// <summary>
		/// Counts the human players in the current run; returns 0 whenever initParams is null, as
		/// it is while the main menu is open.
		/// </summary>
		public int GetPlayerCount()
		{
			int k = 0;

			if ( initParams != null && initParams.Players != null )
			{
				foreach ( var t in initParams.Players )
				{
					if ( !t.IsComputer )
						k++;
				}

			}

			return k;
		}
		
		/// <summary>
		/// While isSwitchOverlayOpen is set, calls return at once. Removing the disconnect handler
		/// until the two-frame re-add keeps further disconnect events from calling back in during
		/// that window.
		/// </summary>
		public bool OpenSwitchControllerOverlay()
		{
			if ( isSwitchOverlayOpen )
			{
				// dont open the overlay twice
				return true;
			}
			
			isSwitchOverlayOpen = true;
			
			ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;

			StartCoroutine( ReAddDisconnectListener() );
			return true;
		}
	}
}
