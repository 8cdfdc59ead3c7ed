/*
 * Matches controllers whose Rewired type is mouse, whichever mouse it is.
 */
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	[CreateAssetMenu(menuName = "Game/UI/Control method definition/Mouse hardware")]
	public class MouseControlMethodDefinition : ControlMethodDefinition
	{
		public override bool Matches(Controller hardware)
		{
			return hardware.type == ControllerType.Mouse;
		}
	}
}
