/*
 * Each frame, checks every player that the UI input module currently listens to for a chosen
 * Rewired action. On the first match it sends a submit event to the target button, as if the
 * button had been submitted through UI navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SportGamesCollection.UI
{
	#region using

	using RewiredExt;

	#endregion

	public class SimulateButtonClickFromInputAction : MonoBehaviour
	{
		#region Fields

		[Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
		public int ButtonClickAction;

		public Button TargetButton;

		public bool NegativeButtonDown;

		public bool UseRepeating;

		#endregion

		#region Instance methods

		public void Update()
		{
			foreach (var playerId in UIInputController.Instance.CurrentEventSystem.CurrentlyUsedPlayerIds)
			{
				var player = Rewired.ReInput.players.GetPlayer(playerId);
				if (IsButtonDown(player))
				{
					var data = new PointerEventData(EventSystem.current);
					ExecuteEvents.Execute(TargetButton.gameObject, data, ExecuteEvents.submitHandler);
					// Stops after the first match, so two players pressing in the same frame
					// submit only once.
					break;
				}
			}
		}

		private bool IsButtonDown(Rewired.Player player)
		{
			if (UseRepeating)
			{
				// NegativeButtonDown switches to the negative side of the action, e.g. the left
				// half of an axis.
				return !NegativeButtonDown && player.GetButtonRepeating(ButtonClickAction) ||
				       NegativeButtonDown && player.GetNegativeButtonRepeating(ButtonClickAction);
			}

			return !NegativeButtonDown && player.GetButtonDown(ButtonClickAction) ||
			       NegativeButtonDown && player.GetNegativeButtonDown(ButtonClickAction);
		}

		#endregion
	}
}
