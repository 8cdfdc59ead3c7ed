/*
 * Stores a HitMovingTarget configuration as an asset that can be created in the editor.
 */
using UnityEngine;

namespace SportGamesCollection.PuzzleLogic
{
	[CreateAssetMenu(menuName = "Sport Games Collection/Puzzle Logic/Hit Moving Target Config")]
	public class HitMovingTargetConfig : ScriptableObject
	{
		public HitMovingTarget.Configuration Config;
	}
}
