/*
 * Matches a controller when any included definition matches it, checked in array order; an empty
 * array matches nothing.
 */
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	[CreateAssetMenu(menuName = "Game/UI/Control method definition/Combined definition")]
	public class CombinedControlMethodDefinition : ControlMethodDefinition
	{
		public ControlMethodDefinition[] Included;

		public override bool Matches(Controller hardware)
		{
			ControlMethodDefinition[] included = Included;
			foreach (ControlMethodDefinition controlMethodDefinition in included)
			{
				if (controlMethodDefinition.Matches(hardware))
				{
					return true;
				}
			}
			return false;
		}
	}
}
