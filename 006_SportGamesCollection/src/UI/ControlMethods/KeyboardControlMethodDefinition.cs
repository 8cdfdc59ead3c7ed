/*
 * Matches controllers whose Rewired type is keyboard, whichever keyboard it is.
 */
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	[CreateAssetMenu(menuName = "Game/UI/Control method definition/Keyboard hardware")]
	public class KeyboardControlMethodDefinition : ControlMethodDefinition
	{
		public override bool Matches(Controller hardware)
		{
			return hardware.type == ControllerType.Keyboard;
		}
	}
}
