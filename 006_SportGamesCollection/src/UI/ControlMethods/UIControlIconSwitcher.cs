/*
 * Shows the icon root whose control method matches the most recently used controller, hides the
 * others, and moves the UI selection along when an icon was selected. Once Rewired is ready,
 * ConnectEvents picks an initial controller and subscribes to every player's
 * last-active-controller event. Events pass through OnLastActiveControllerChanged into
 * OnLastActiveControllerIntern, which filters by PlayerId before ChangeController applies the
 * icons. Setting PlayerId repeats the initial lookup. The ignoreEvents flag drops events while
 * subscriptions are being added.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SportGamesCollection.UI.ControlMethods
{
	public class UIControlIconSwitcher : MonoBehaviour
	{
		[System.Serializable]
		public struct ControlMapping
		{
			public ControlMethodDefinition ControlMethod;

			public GameObject Root;
		}

		public ControlMapping[] Mappings;

		/// <summary>
		/// -1 means no player filter; the lookup then reads the system player's controller.
		/// </summary>
		public int playerId = -1;

		/// <summary>
		/// Controller whose icons were last applied, so repeated events for it do nothing.
		/// </summary>
		private Controller currentlyShownController;

		private bool ignoreEvents;

		private const int systemPlayerId = RewiredConsts.Player.System;

		public int PlayerId
		{
			get
			{
				return playerId;
			}
			set
			{
				playerId = value;
				FetchAndSetBestPossibleActiveController();
			}
		}

		private void FetchAndSetBestPossibleActiveController()
		{
			Controller controller = null;
			Player systemPlayer = ReInput.players.GetSystemPlayer();
			if ((EventSystem.current != null) && (EventSystem.current.currentInputModule != null))
			{
				// With an event system present, prefers the last active controller of the chosen
				// player, or of the system player when PlayerId is -1.
				systemPlayer = ReInput.players.GetPlayer((PlayerId == -1) ? systemPlayerId : PlayerId);
				if (controller == null)
				{
					controller = systemPlayer.controllers.GetLastActiveController();
				}
			}
			// Falls back to the globally last active controller, then to the first player in
			// AllPlayers order that has one.
			if (controller == null)
			{
				controller = ReInput.controllers.GetLastActiveController();
			}
			for (int i = 0; (i < ReInput.players.AllPlayers.Count) && (controller == null); i++)
			{
				Player player = ReInput.players.AllPlayers[i];
				Controller lastActiveController = player.controllers.GetLastActiveController();
				if (lastActiveController != null)
				{
					controller = lastActiveController;
				}
			}
			// The player passed here is later compared against PlayerId, so a mismatch stops the
			// update.
			OnLastActiveControllerChangedManuel(systemPlayer, controller);
		}

		private void OnEnable()
		{
			// Clears ignoreEvents, which a ConnectEvents run cut short could have left true.
			ignoreEvents = false;
			StartCoroutine(ConnectEvents());
		}

		private IEnumerator ConnectEvents()
		{
			while (!ReInput.isReady)
			{
				yield return null;
			}
			// Waits one frame after Rewired becomes ready before the initial lookup.
			yield return null;
			FetchAndSetBestPossibleActiveController();
			yield return null;
			// From here until one frame after subscribing, incoming events are dropped and logged
			// as errors.
			ignoreEvents = true;
			foreach (Player allPlayer in ReInput.players.AllPlayers)
			{
				allPlayer.controllers.AddLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
			}
			yield return null;
			ignoreEvents = false;
		}

		private void OnDisable()
		{
			if (!ReInput.isReady)
			{
				return;
			}
			foreach (Player allPlayer in ReInput.players.AllPlayers)
			{
				allPlayer.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
			}
		}

		private IEnumerator WaitForDefaultLayout()
		{
			yield return null;
			// Runs the lookup after one frame only if no icons have been applied yet.
			if (currentlyShownController == null)
			{
				FetchAndSetBestPossibleActiveController();
			}
		}

		private void OnLastActiveControllerIntern(ref Controller controller, Player player)
		{
			if (ignoreEvents)
			{
				return;
			}
			if (controller == null)
			{
				return;
			}
			if (EventSystem.current == null)
			{
				return;
			}
			// With a specific PlayerId, controllers of any other player are logged and ignored.
			if (PlayerId != -1)
			{
				if (PlayerId != player.id)
				{
					Debug.LogFormat("Player #{0} is not allowed to control UI", player.name);
					return;
				}
			}
			ChangeController(controller);
		}

		private void OnLastActiveControllerChanged(Player player, Controller controller)
		{
			if (ignoreEvents)
			{
				Debug.LogError("OnLastActiveControllerChanged ignore");
				return;
			}
			if (controller == null)
			{
				Debug.LogError("OnLastActiveControllerChanged controller null");
				return;
			}
			if (EventSystem.current == null)
			{
				return;
			}
			OnLastActiveControllerIntern(ref controller, player);
		}

		private void OnLastActiveControllerChangedManuel(Player player, Controller controller)
		{
			if (ignoreEvents)
			{
				return;
			}
			if (controller == null)
			{
				return;
			}
			if (EventSystem.current == null)
			{
				return;
			}
			if (controller != null)
			{
				Debug.LogFormat("Manuel Player #{0} changed controller to {1}", player.name, controller.hardwareName);
			}
			OnLastActiveControllerIntern(ref controller, player);
		}

		private void DisableAll()
		{
			ControlMapping[] mappings = Mappings;
			for (int i = 0; i < mappings.Length; i++)
			{
				ControlMapping controlMapping = mappings[i];
				if (controlMapping.Root != null)
				{
					controlMapping.Root.SetActive(false);
				}
			}
		}

		private void ChangeController(Controller controller)
		{
			// Only a different controller object triggers a rebuild, even when it is of the same
			// type as the current one.
			if (controller != null && controller != currentlyShownController)
			{
				OnControllerTypeChanged(controller);
			}
		}

		private void OnControllerTypeChanged(Controller controller)
		{
			DisableAll();
			GameObject root = null;
			ControlMapping[] mappings = Mappings;
			for (int i = 0; i < mappings.Length; i++)
			{
				ControlMapping controlMapping = mappings[i];
				// The first matching mapping wins, so more specific definitions must come earlier;
				// with no match every root stays hidden.
				if (controlMapping.ControlMethod.Matches(controller))
				{
					root = controlMapping.Root;
					break;
				}
			}
			Switch(root);
			currentlyShownController = controller;
		}

		private bool IsAnyOfIcons(GameObject obj)
		{
			ControlMapping[] mappings = Mappings;
			foreach (ControlMapping controlMapping in mappings)
			{
				if (obj == controlMapping.Root)
				{
					return true;
				}
			}
			return false;
		}

		private void Switch(GameObject to)
		{
			DisableAll();
			// Checked before activating the new root: the selection follows only when the selected
			// object was one of the icon roots.
			bool shouldSwitchCurrentlySelectedIcon = EventSystem.current != null && IsAnyOfIcons(EventSystem.current.currentSelectedGameObject);
			if (to != null)
			{
				to.SetActive(true);
			}
			if (shouldSwitchCurrentlySelectedIcon)
			{
				// Passes to even when it is null, which clears the selection if no mapping
				// matched.
				EventSystem.current.SetSelectedGameObject(to);
			}
		}
	}
}
