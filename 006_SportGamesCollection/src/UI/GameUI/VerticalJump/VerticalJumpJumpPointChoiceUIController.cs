/*
 * Fires the jump-point prompt's Enable, Press and Disable animator triggers; the canvas stays
 * active and only the animator controls what is visible.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	public class VerticalJumpJumpPointChoiceUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;

		private Animator animator;

		private void Awake()
		{
			// Activated before the lookup because GetComponentInChildren without arguments skips
			// inactive objects.
			CanvasRoot.SetActive( true);
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void Show()
		{
			animator.SetTrigger( "Enable");
		}

		public void Press()
		{
			animator.SetTrigger( "Press");
		}
		
		public void Hide()
		{
			animator.SetTrigger( "Disable");
		}
	}
}
