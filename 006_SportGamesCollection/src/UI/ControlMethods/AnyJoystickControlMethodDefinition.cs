/*
 * Matches any Rewired controller of joystick type, whatever its hardware model.
 */
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	[CreateAssetMenu(menuName = "Game/UI/Control method definition/Any joystick")]
	public class AnyJoystickControlMethodDefinition : ControlMethodDefinition
	{
		public override bool Matches(Controller hardware)
		{
			return hardware.type == ControllerType.Joystick;
		}
	}
}
