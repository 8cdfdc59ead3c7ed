/*
 * Matches only joysticks whose hardware type GUID equals that of a listed map; any controller that
 * is not a Joystick fails the cast and never matches.
 */
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	[CreateAssetMenu(menuName = "Game/UI/Control method definition/Joystick hardware")]
	public class JoystickHardwareControlMethodDefinition : ControlMethodDefinition
	{
		public HardwareJoystickMap[] Joysticks;

		public override bool Matches(Controller hardware)
		{
			Joystick joystick = hardware as Joystick;
			if (joystick == null)
			{
				return false;
			}
			for (int i = 0; i < Joysticks.Length; i++)
			{
				if (Joysticks[i].Guid == joystick.hardwareTypeGuid)
				{
					return true;
				}
			}
			return false;
		}
	}
}
