/*
 * Shows a prompt icon for the controller type last used by a player the UI input module listens
 * to: keyboard and mouse share one icon, and joysticks use another. Awake starts on the joystick
 * icon and then asks Rewired for the last active controller. OnEnable subscribes to every player's
 * last-active-controller event and repeats that query; OnDisable unsubscribes. Icons are redrawn
 * only when the reported type differs from the one shown, and if an icon held the UI selection,
 * the selection moves to the newly shown icon.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace SportGamesCollection.UI
{
	#region using

	using JetBrains.Annotations;
	using RewiredExt;

	#endregion

	[Obsolete("Please use UIControlIconSwitcher for better control method support", false)]
	public class UIControlIconSwitcherObsolete : MonoBehaviour
	{
		#region Fields

		public GameObject PCMouseIcon;

		public GameObject PCJoystickIcon;

		public GameObject PS4Icon;

		public GameObject XBOXOneIcon;

		public GameObject SwitchIcon;

		/// <summary>
		/// Holds the type last drawn; Awake replaces the initial Custom with Joystick before any
		/// controller query runs.
		/// </summary>
		private ControllerType currentlyShownController = ControllerType.Custom;

		#endregion

		#region Instance methods

		private void Awake()
		{
			DisableAll();
			// Joystick is the default, and it stays shown if the query finds no controller,
			// because ChangeController ignores null.
			OnControllerTypeChanged(ControllerType.Joystick);
			FetchAndSetBestPossibleActiveController();
		}

		private void FetchAndSetBestPossibleActiveController()
		{
			if (EventSystem.current != null)
			{
				var module = EventSystem.current.currentInputModule as RewiredStandaloneInputModuleExtended;
				var playerId = module.CurrentlyUsedPlayerIds[0];
				var player = ReInput.players.GetPlayer(playerId);
				OnLastActiveControllerChanged(player, player.controllers.GetLastActiveController());
			}
			else
			{
				OnLastActiveControllerChanged(ReInput.players.GetSystemPlayer(),
					ReInput.players.GetSystemPlayer().controllers.GetLastActiveController());
			}
		}

		private void OnEnable()
		{
			foreach (var player in ReInput.players.AllPlayers)
			{
				player.controllers.AddLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
			}

			FetchAndSetBestPossibleActiveController();
		}

		private void OnDisable()
		{
			if (!ReInput.isReady) return;

			foreach (var player in ReInput.players.AllPlayers)
			{
				player.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
			}
		}

		private void OnLastActiveControllerChanged(Rewired.Player player, Rewired.Controller controller)
		{
			if (EventSystem.current == null) return;

			var module = EventSystem.current.currentInputModule as RewiredStandaloneInputModuleExtended;
			// IndexOf returns -1 for an id that is not in the module's current list, so events
			// from other players are dropped.
			if (Array.IndexOf(module.CurrentlyUsedPlayerIds, player.id) == -1) return;

			ChangeController(controller);
		}

		private void DisableAll()
		{
			if (PCMouseIcon) PCMouseIcon.SetActive(false);
			if (PCJoystickIcon) PCJoystickIcon.SetActive(false);
			if (PS4Icon) PS4Icon.SetActive(false);
			if (SwitchIcon) SwitchIcon.SetActive(false);
			if (XBOXOneIcon) XBOXOneIcon.SetActive(false);
		}

		private void ChangeController(Controller controller)
		{
			if (controller == null) return;

			var type = controller.type;
			if (type != currentlyShownController) OnControllerTypeChanged(type);
		}

		private void OnControllerTypeChanged(ControllerType type)
		{
			DisableAll();
			switch (type)
			{
				case ControllerType.Keyboard:
				case ControllerType.Mouse:
					Switch(PCMouseIcon);
					break;
				case ControllerType.Joystick:
					Switch(PCJoystickIcon);
					break;
				default:
					// Don't handle CustomController type
					break;
			}

			// The type is recorded even when it has no icon, so after a Custom controller all
			// icons stay hidden until a different type arrives.
			currentlyShownController = type;
		}

		private bool IsAnyOfIcons([CanBeNull] GameObject obj)
		{
			return obj == PCMouseIcon
			       || obj == PCJoystickIcon
			       || obj == PS4Icon
			       || obj == XBOXOneIcon
			       || obj == SwitchIcon;
		}

		private void Switch(GameObject to)
		{
			DisableAll();

			// Checked after DisableAll, which deactivates the icons but does not deselect them, so
			// an old icon that is still selected counts.
			var shouldSwitchCurrentlySelectedIcon = EventSystem.current != null
			                                        && IsAnyOfIcons(EventSystem.current.currentSelectedGameObject);

			if (to != null) to.SetActive(true);

			if (shouldSwitchCurrentlySelectedIcon)
			{
				// Moves the selection onto the new icon; a null target clears the selection.
				EventSystem.current.SetSelectedGameObject(to);
			}
		}

		#endregion
	}
}
