/*
 * Plays a rating comment by firing the animator's Enable trigger.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Common
{
	public class RatingCommentUIController : MonoBehaviour
	{
		public Animator Animator;

		public void Show()
		{
			Animator.SetTrigger("Enable");
		}
	}
}
