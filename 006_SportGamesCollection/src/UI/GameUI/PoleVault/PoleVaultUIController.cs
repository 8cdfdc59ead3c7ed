/*
 * Connects the pole vault game logic to its UI. Start checks that the active mode is pole vault,
 * subscribes to its attempt, per-round and final events, and starts the introduction. Each handler
 * runs a coroutine and calls the logic's continuation only when the UI is done, so the logic waits
 * on the UI. InitPlayer builds one hidden, team-colored athlete per player state and hands the
 * array to JumpingUI, which shows an athlete by player index during an attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Rewired.Integration.UnityUI;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.VerticalJump;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace SportGamesCollection.UI.GameUI.PoleVault {
    public class PoleVaultUIController : VerticalJumpBaseUIController {
        private GameLogicModePoleVault poleVaultLogic;

        public PoleVaultJumpingUIController JumpingUI;

        public VerticalJumpBreakdownUIController BreakdownUI;
        public VerticalJumpStartInformationUIController StartInformationUI;

        public GameObject AthleteAnchor;
        private GameObject[] athletes;

        #region message flow

        protected override void Start() {
            base.Start(); // !!! needs to be called before accessing any components!!!

            BaseGameLogicMode bglm = BaseGameLogicMode.Instance;
            GameLogicModePoleVault vjl = bglm as GameLogicModePoleVault;
            // Any other game mode throws, because the handlers below rely on pole vault data.
            if (vjl == null) {
                throw new Exception(String.Format("PoleVaultUIController can not be responsible for a non-polevault game logic {0}!",
                    bglm.GetType()));
            }

            poleVaultLogic = vjl;
            // The logic starts each player's attempt, the breakdown between rounds and the final
            // breakdown through these events.
            poleVaultLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            poleVaultLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            poleVaultLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);

            StartCoroutine(Introduction());
        }

        void OnAllAttemptsFinished(Action @continue) {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        /// <summary>
        /// Shows the final breakdown, releases the main-player input focus and ends the discipline
        /// with the breakdown's result.
        /// </summary>
        IEnumerator BreakdownCoroutine(Action @continue) {
            IsPauseBlocked = true;
            BreakdownDataModel breakDown = new BreakdownDataModel(poleVaultLogic);
            yield return BreakdownUI.Show(breakDown);
            IsPauseBlocked = false;

            UIInputController.Instance.PopMainPlayer();

            List<GameLogicModeVerticalJump.PlayerDescription> sortedPlayerList = new List<GameLogicModeVerticalJump.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; i++)
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            FinishDiscipline(breakDown.GetResult());
        }

        void OnBeginAttemptForPlayer(Action<GameLogicModeVerticalJump.JumpResult> continuation, int playerIndex) {
            StartCoroutine(AttemptForPlayerCoroutine(continuation, playerIndex));
        }

        IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeVerticalJump.JumpResult> @continue, int playerIndex) {
            // Only the attempting player's Rewired controller drives the UI during the attempt.
            activePlayer = ReInput.players.GetPlayer(verticalJumpLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);

            SetActivePlayerUIIcons(playerIndex);

            // Input focus is pushed for the attempting player here and popped once the jump
            // finishes.
            UIInputController.Instance.PushSinglePlayer(activePlayer.id);

            var jtps = poleVaultLogic.PlayerStates[playerIndex] as GameLogicModeVerticalJump.VerticalJumpPlayerState;

            // Started without yielding, so the start information plays alongside the jump rather
            // than before it.
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, this.poleVaultLogic.NumberOfAttempts,
                poleVaultLogic.PlayerStates[playerIndex].Description));

            GameLogicModeVerticalJump.JumpResult result = new GameLogicModeVerticalJump.JumpResult();
            // JumpingUI.Show overwrites this value on every outcome before it is handed back.
            result.HeightInCentimeters = 100;

            yield return JumpingUI.Show(poleVaultLogic, jtps, result, this);
            UIInputController.Instance.PopMainPlayer();

            // Returns the attempt result to the game logic, which resumes its attempt sequence.
            @continue(result);
        }


        void OnAfterAttemptForAllPlayers(Action callback) {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        /// <summary>
        /// Shows the standings between rounds, with pause blocked until the player dismisses them.
        /// </summary>
        IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback) {
            IsPauseBlocked = true;
            yield return BreakdownUI.Show(new BreakdownDataModel(poleVaultLogic));
            IsPauseBlocked = false;
            callback();
        }

        #endregion

        /// <summary>
        /// Picks each player's pole vault athlete from their character's discipline list. Later
        /// matching entries overwrite earlier ones, so the last match is used.
        /// </summary>
        protected override void InitPlayer() {
            athletes = new GameObject[poleVaultLogic.PlayerStates.Length];
            for (int i = 0; i < poleVaultLogic.PlayerStates.Length; i++) {
                Character.CharacterTypeB.DisciplineAthletes athleteDescription;
                athleteDescription = new Character.CharacterTypeB
                    .DisciplineAthletes();
                for (int j = 0; j < poleVaultLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length;
                    j++) {
                    if (poleVaultLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is
                        Discipline.PoleVaultDescription)
                        athleteDescription = poleVaultLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                }
                GameObject GO = Instantiate(athleteDescription.AthletePrefab, AthleteAnchor.transform);
                athletes[i] = GO;

                Material teamMaterial;

                // Any flag other than Team1 to Team3 falls back to Team4.
                switch (poleVaultLogic.PlayerStates[i].Description.Flag) {
                    case TeamFlag.Team1:
                        teamMaterial = Team1;
                        break;
                    case TeamFlag.Team2:
                        teamMaterial = Team2;
                        break;
                    case TeamFlag.Team3:
                        teamMaterial = Team3;
                        break;
                    default:
                        teamMaterial = Team4;
                        break;
                }

                SkinnedMeshRenderer skin = GO.GetComponentInChildren<SkinnedMeshRenderer>();
                if (skin != null) {
                    // Unity's materials getter returns a copy of the array, so the edited array
                    // must be assigned back.
                    Material[] temp = skin.materials;
                    temp[0] = teamMaterial;
                    skin.materials = temp;
                }
            }
            // The athletes stay hidden until JumpingUI.Show activates the one for the current
            // attempt.
            for (int i = 0; i < athletes.Length; i++)
                athletes[i].SetActive(false);
            JumpingUI.Athletes = athletes;
        }
    }
}
