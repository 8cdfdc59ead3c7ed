/*
 * Shows one of three split-screen overlays by player count under a shared root. It registers
 * itself with UIController.Instance, polling each frame until that exists. ReOpen repeats the last
 * Open count; counts other than 2 to 4 show the root with no overlay.
 */
using System.Collections;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI
{
	public class SplitScreenController : MonoBehaviour
	{
		public GameObject Root;

		public GameObject Screen2Player;
		public GameObject Screen3Player;
		public GameObject Screen4Player;

		private int lastPlayerCount;

		void OnEnable()
		{
			StartCoroutine(ConnectToUIController());
		}

		IEnumerator ConnectToUIController()
		{
			while (UIController.Instance == null)
			{
				yield return null;
			}

			UIController.Instance.SplitScreen = this;
		}

		public void Open(int playerCount)
		{
			lastPlayerCount = playerCount;

			// Every overlay is hidden first, so switching counts never leaves two of them active.
			Screen2Player.SetActive(false);
			Screen3Player.SetActive(false);
			Screen4Player.SetActive(false);

			switch (playerCount)
			{
				case 2: Screen2Player.SetActive(true); break;
				case 3: Screen3Player.SetActive(true); break;
				case 4: Screen4Player.SetActive(true); break;
			}

			Root.SetActive(true);
		}

		public void ReOpen()
		{
			Open(lastPlayerCount);
		}

		public void Close()
		{
			Root.SetActive(false);

			Screen2Player.SetActive(false);
			Screen3Player.SetActive(false);
			Screen4Player.SetActive(false);
		}

		public bool IsOpen()
		{
			// activeSelf reflects only Root's own flag, not whether its parents are active.
			return Root.activeSelf;
		}
	}
}
