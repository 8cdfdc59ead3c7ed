/*
 * Base asset for rules that test whether a controller fits.
 */
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.ControlMethods
{
	public abstract class ControlMethodDefinition : ScriptableObject
	{
		public abstract bool Matches(Controller hardware);
	}
}
