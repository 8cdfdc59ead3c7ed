/*
 * Public method, also callable from the Inspector context menu, that calls
 * PersistentApplicationManager.StartGameMenu.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SportGamesCollection.UI
{
	public class StartGameOnSplashScreen : MonoBehaviour
	{
		#region Instance methods

		[ContextMenu("StartGameNow")]
		public void StartGameNow()
		{
			PersistentApplicationManager.Instance.StartGameMenu();
		}

		#endregion
	}
}
