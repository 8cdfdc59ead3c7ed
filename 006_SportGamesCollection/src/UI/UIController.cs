/*
 * Two scene singletons for the UI, each published as Instance only between its OnEnable and
 * OnDisable. UIController instantiates configured prefabs under the in-game, menu and out-of-game
 * roots and holds references to the menu controllers. UIInputController turns the Rewired UI input
 * module and the players' UI maps on or off through a request counter. It also keeps a stack of
 * the module's player settings, so PushSinglePlayer can limit UI input to one player until
 * PopMainPlayer restores the saved settings.
 */
using System.Collections.Generic;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.Menus;
using UnityEngine;

namespace SportGamesCollection.UI
{
	public class UIController : MonoBehaviour
	{
		#region Fields

		public Transform InGameRoot;
		public Transform MenuRoot;
		public Transform OutOfGameRoot;

		public MainMenuController MainMenu;
		public DisciplineSelectionSingleCompetitionController DisciplineSelectionSingleCompetition;
		public DifficultySelectionCompetitionController DifficultySelectionCompetition;
		public CharacterTeamSelectionSinglePlayerController CharacterTeamSelectionSinglePlayer;
		public CharacterTeamSelectionMultiplayerController CharacterTeamSelectionMultiplayer;
		public DisciplineSelectionMultiplayerController DisciplineSelectionMultiplayer;
		public DifficultySelectionSingleCompetitionController DifficultySelectionSingleCompetition;
		public MenuBackgroundController MenuBackground;
		public OptionsMenuController OptionsMenu;
		public PauseMenuSingleCompetitionController PauseMenuSingleCompetition;
		public PauseMenuMultiplayerController PauseMenuMultiplayer;
		public PauseMenuCompetitionController PauseMenuCompetition;
		public BreakDownController BreakDown;
		public ConfirmationWindowController ConfirmationWindow;
		public CutsceneController Cutscene;
		public SplitScreenController SplitScreen;

		public List<GameObject> ToLoadInGame = new();

		public List<GameObject> ToLoadMenu = new();
		public List<GameObject> ToLoadOutOfGame = new();

		public static UIController Instance;

		#endregion

		#region Instance methods

		private void OnEnable()
		{
			Instance = this;
		}

		private void OnDisable()
		{
			Instance = null;
		}

		private void Awake()
		{
			// Each listed prefab is instantiated once per Awake, in list order, as a child of its
			// root.
			foreach (var ui in ToLoadInGame)
				Instantiate(ui, InGameRoot);

			foreach (var ui in ToLoadMenu)
				Instantiate(ui, MenuRoot);

			foreach (var ui in ToLoadOutOfGame)
				Instantiate(ui, OutOfGameRoot);
		}

		#endregion
	}

	public class UIInputController : MonoBehaviour
	{
		public RewiredExt.RewiredStandaloneInputModuleExtended CurrentEventSystem;
		public static UIInputController Instance;

		/// <summary>
		/// Counter which activates the Event System as long one part wants it to be active. Multiple parts can
		/// request it, and only when all parts are disabled, the event system will be set to false.
		/// </summary>
		private int eventSystemActivationCount;

		private Stack<RewiredAllowedInputState> rewiredAllowedInputStatesStack =
			new Stack<RewiredAllowedInputState>();

		/// <summary>
		/// Read-only view of the saved states, enumerated from the most recently pushed one.
		/// </summary>
		public IEnumerable<RewiredAllowedInputState> AllowedInputStateStack => rewiredAllowedInputStatesStack;

		/// <summary>
		/// Records rewired inputs used by the EventSystem.
		/// Allows to push new configurations and to restore them later.
		/// </summary>
		public struct RewiredAllowedInputState
		{
			public int[] PlayerIds;

			public bool UseRewiredSystemPlayer;

			public bool UseAllRewiredGamePlayers;

			public bool UsePlayingPlayersOnly;
		}

		private void OnEnable()
		{
			// Seeds the count from the module's current state: 1 if it is already processing, 0
			// otherwise. Re-enabling this component therefore discards any requests still
			// outstanding.
			eventSystemActivationCount = CurrentEventSystem.ProcessEnabled ? 1 : 0;
			Instance = this;
		}

		private void OnDisable()
		{
			Instance = null;
		}

		public void EnableEventSystem()
		{
			eventSystemActivationCount++;
			ConditionallyActivateEventSystem();
		}

		private void ConditionallyActivateEventSystem()
		{
			// Any positive count turns input on. For example, two Enable calls and one Disable
			// leave a count of 1, so input stays on. A count at or below zero, including one
			// pushed negative by extra Disable calls, turns the module and the UI maps off.
			CurrentEventSystem.ProcessEnabled = eventSystemActivationCount > 0;

			// GetPlayers(false) excludes the system player, so only game players' UI maps are
			// toggled.
			var players = Rewired.ReInput.players.GetPlayers(false);

			foreach (var p in players)
			foreach (var map in p.controllers.maps.GetAllMapsInCategory("UI"))
			foreach (var actionMap in map.AllMaps) actionMap.enabled = eventSystemActivationCount > 0;
		}

		public void DisableEventSystem()
		{
			eventSystemActivationCount--;
			ConditionallyActivateEventSystem();
		}

		public void PushSinglePlayer(int rewiredPlayerId)
		{
			var system = CurrentEventSystem;
			var inputState = new RewiredAllowedInputState
			{
				PlayerIds = system.RewiredPlayerIds,
				UseRewiredSystemPlayer = system.UseRewiredSystemPlayer,
				UseAllRewiredGamePlayers = system.UseAllRewiredGamePlayers,
				UsePlayingPlayersOnly = system.UsePlayingPlayersOnly
			};
			// Pushes nest: push A, then push B, then pop restores A's single-player state, and a
			// second pop restores the original settings.
			rewiredAllowedInputStatesStack.Push(inputState);

			// Limits UI input to exactly the given player, with the system player, all-players and
			// playing-only modes switched off.
			ApplyInputState(new RewiredAllowedInputState
			{
				UseRewiredSystemPlayer = false,
				PlayerIds = new int[] {rewiredPlayerId},
				UsePlayingPlayersOnly = false,
				UseAllRewiredGamePlayers = false
			});
		}

		private void ApplyInputState(RewiredAllowedInputState state)
		{
			var system = CurrentEventSystem;
			system.RewiredPlayerIds = state.PlayerIds;
			system.UseAllRewiredGamePlayers = state.UseAllRewiredGamePlayers;
			system.UseRewiredSystemPlayer = state.UseRewiredSystemPlayer;
			system.UsePlayingPlayersOnly = state.UsePlayingPlayersOnly;
		}

		public void PopMainPlayer()
		{
			// Stack.Pop throws InvalidOperationException on an empty stack, so each call must
			// follow a matching PushSinglePlayer.
			ApplyInputState(rewiredAllowedInputStatesStack.Pop());
		}
	}
}
