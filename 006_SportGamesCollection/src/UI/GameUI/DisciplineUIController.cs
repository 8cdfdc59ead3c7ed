/*
 * Shared base for discipline UIs. Introduction, a coroutine for subclasses, waits for the game
 * logic and calls the InitPlayer hook. It binds UI input and pause to the first player when that
 * player is human, shows the start screen with pause blocked, and then begins the game. Update
 * opens the pause menu on a UIPause press when pause is allowed.
 */
using UnityEngine;
using Rewired;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.ControlMethods;
using SportGamesCollection.UI.GameUI.Common;

namespace SportGamesCollection.UI.GameUI
{
	public class DisciplineUIController : MonoBehaviour
	{
		public CommonGameStartUIController GameStartUI;

		public Material Team1;
		public Material Team2;
		public Material Team3;
		public Material Team4;
		
		protected Player activePlayer;
		
		public UIControlIconSwitcherSetter ActivePlayerUIIcons;
		public UIControlIconSwitcherSetter Player1UIIcons;

		private bool isPauseBlocked = false;
		
		public bool IsPauseBlocked {
			get {
				return isPauseBlocked;
			}
			set {
				isPauseBlocked = value;
			}
			}
		
		protected System.Collections.IEnumerator Introduction()
		{
			while (!BaseGameLogicMode.Instance.IsInitialized)
				yield return null;

			InitPlayer();
			
			bool isFirstPlayerHuman = !BaseGameLogicMode.Instance.PlayerStates[0].Description.IsComputer;
			if (isFirstPlayerHuman) {
				activePlayer = ReInput.players.GetPlayer(BaseGameLogicMode.Instance.PlayerStates[0].Description.ControllingReWiredPlayerId);
				UIInputController.Instance.PushSinglePlayer(activePlayer.id);
			}
			
			// Pause stays blocked until the start screen has closed.
			isPauseBlocked = true;
			
			SetPlayer1UIIcons();

			var cr = StartCoroutine(GameStartUI.Show());

			if (isFirstPlayerHuman) {
				yield return cr;
			}
			else {
				// With a computer as first player nobody presses continue, so it is pressed after
				// three seconds.
				yield return new WaitForSeconds(3.0f);
				GameStartUI.ContinueButtonPressed();
				yield return cr;
			}

			isPauseBlocked = false;
			
			BaseGameLogicMode.Instance.BeginGame();
		}

		protected void FinishDiscipline(DisciplineResult result)
		{
			BaseGameLogicMode.Instance.FinishDiscipline(result);
		}

		private void Update()
		{
			// activePlayer is only set for a human first player, so otherwise this never opens
			// pause; a zero timeScale or a running fade also blocks it.
			if (activePlayer != null && !isPauseBlocked && !ScreenFader.IsFading && Time.timeScale != 0 && activePlayer.GetButtonSinglePressDown("UIPause")) {
				PersistentApplicationManager.Instance.OpenPause();
			}
		}

		protected virtual void InitPlayer() { }

		protected void SetPlayer1UIIcons() {
			if (Player1UIIcons) {
				Player1UIIcons.SetPlayer(BaseGameLogicMode.Instance.PlayerStates[0].Description.ControllingReWiredPlayerId);
			}
		}

		protected void SetActivePlayerUIIcons(int playerIndex) {
			if (ActivePlayerUIIcons) {
				ActivePlayerUIIcons.SetPlayer(BaseGameLogicMode.Instance.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
			}
		}
		
	}
}
