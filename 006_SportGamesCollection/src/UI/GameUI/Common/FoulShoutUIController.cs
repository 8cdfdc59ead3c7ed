/*
 * Adds nothing to RatingCommentUIController; a separate component type for foul shouts.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Common
{
	public class FoulShoutUIController : RatingCommentUIController
	{
	}
}
