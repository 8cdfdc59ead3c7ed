/*
 * Selects its target in two cases. The first is two frames after being enabled, when
 * AutoSelectActive is set. The second is whenever the last active controller becomes a joystick
 * while nothing active is selected. It subscribes to Rewired controller changes in OnEnable and
 * unsubscribes in OnDisable.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SportGamesCollection.UI
{
	public class AutoSelectTarget : SelectionTarget
	{
		[Tooltip("If checked, does select the target when this object is enabled, otherwise it's only enabled when the input method changes to joystick")]
		public bool AutoSelectActive = true;

		private void OnEnable()
		{
			ReInput.controllers.AddLastActiveControllerChangedDelegate(OnActiveControllerChangedToJoystick);
			if (AutoSelectActive)
			{
				StartCoroutine(AsyncSelect());
			}
		}

		private void OnDisable()
		{
			if (ReInput.isReady)
			{
				ReInput.controllers.RemoveLastActiveControllerChangedDelegate(OnActiveControllerChangedToJoystick);
			}
		}

		private void OnActiveControllerChangedToJoystick(Controller controller)
		{
			// Keeps an existing active selection, so switching to a joystick only selects the
			// target when the selection is empty or belongs to an inactive object.
			if (controller.type == ControllerType.Joystick && !(EventSystem.current == null) && ((EventSystem.current.currentSelectedGameObject == null) || !EventSystem.current.currentSelectedGameObject.activeInHierarchy))
			{
				SelectTarget();
			}
		}

		private IEnumerator AsyncSelect()
		{
			// Defers the selection by two frames rather than selecting during OnEnable.
			yield return null;
			yield return null;
			SelectTarget();
		}
	}
}
