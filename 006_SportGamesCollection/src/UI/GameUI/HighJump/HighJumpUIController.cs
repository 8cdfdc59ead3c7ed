/*
 * Connects the high jump game logic to its UI screens. Start checks that the active logic is high
 * jump, subscribes to its three events and runs the introduction. For each attempt, input is
 * handed to the jumping player and the jumping UI fills in a result that goes back to the logic.
 * After each round for all players, a breakdown screen is shown. After the last attempt, the same
 * breakdown is shown and the discipline is finished. InitPlayer creates one hidden athlete per
 * player and passes the array to the jumping UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.VerticalJump;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.UI.GameUI.HighJump
{
    public class HighJumpUIController : VerticalJumpBaseUIController
    {
        
        private GameLogicModeHighJump highJumpLogic;

        public HighJumpJumpingUIController JumpingUI;
        public VerticalJumpBreakdownUIController BreakdownUI;
        public VerticalJumpStartInformationUIController StartInformationUI;

        public GameObject AthleteAnchor;
        
        private GameObject[] athletes;

        protected override void Start()
        {
            base.Start();

            
            // This type check comes before the cast below, so the `as` cast cannot yield null
            // here.
            if (!(BaseGameLogicMode.Instance is GameLogicModeHighJump))
            {
                throw new Exception(string.Format("HighJumpUIController can not be responsible for a non-highjump game logic {0}!", BaseGameLogicMode.Instance.GetType()));
            }
            
            highJumpLogic = BaseGameLogicMode.Instance as GameLogicModeHighJump;
            // Each handler receives a callback and calls it only after its own UI coroutine ends,
            // so control returns to the logic only when the screen sequence is done.
            highJumpLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            highJumpLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            highJumpLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);

            StartCoroutine(Introduction());

        }

        private void OnAllAttemptsFinished(Action continueCallback)
        {
            StartCoroutine(BreakdownCoroutine(continueCallback));
        }

        IEnumerator BreakdownCoroutine(Action continueCallback)
        {
            // Pausing stays blocked for as long as the breakdown's Show enumerator runs, and is
            // released once it completes.
            IsPauseBlocked = true;
            
            VerticalJumpBaseUIController.BreakdownDataModel breakDown =
                new BreakdownDataModel(highJumpLogic);
            
            
            yield return BreakdownUI.Show(breakDown);


            IsPauseBlocked = false;
            
            // This pops the input owner that Introduction pushed for the first player, so the menus
            // after the discipline return to shared input; each attempt pops its own push.
            UIInputController.Instance.PopMainPlayer();
            
            List<BaseGameLogicMode.PlayerDescription> sortedPlayerList =
                new List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; i++)
            {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }
            // The result is taken from the same breakdown model that was just displayed.
            FinishDiscipline(breakDown.GetResult());
        }

        private void OnBeginAttemptForPlayer(Action<GameLogicModeVerticalJump.JumpResult> continueCallback, int playerIndex)
        {
            StartCoroutine(AttemptForPlayerCoroutine(continueCallback, playerIndex));
        }

        IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeVerticalJump.JumpResult> continueCallback, int playerIndex)
        {
            
            // Maps the player's controlling id to a Rewired player, whose id then becomes the sole
            // input owner for this attempt.
            activePlayer = ReInput.players.GetPlayer(verticalJumpLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);
            SetActivePlayerUIIcons(playerIndex);
            // This push is paired with the PopMainPlayer after JumpingUI.Show, so each attempt
            // leaves the input stack as it found it.
            UIInputController.Instance.PushSinglePlayer(activePlayer.id);


            GameLogicModeVerticalJump.VerticalJumpPlayerState jtps = highJumpLogic.PlayerStates[playerIndex] as GameLogicModeVerticalJump.VerticalJumpPlayerState;
            
            // The start information is started but not yielded, so it runs alongside the jumping
            // UI instead of before it.
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, highJumpLogic.NumberOfAttempts, jtps.Description));
            
            // The height starts at 100. The same instance goes to JumpingUI.Show and then to
            // continueCallback, so the logic receives whatever value it holds after Show finishes.
            GameLogicModeVerticalJump.JumpResult result = new GameLogicModeVerticalJump.JumpResult()
            {
                HeightInCentimeters = 100
            };
            
            yield return JumpingUI.Show(highJumpLogic, jtps, result, this);

            UIInputController.Instance.PopMainPlayer();
            
            continueCallback(result);
        }
        
        private void OnAfterAttemptForAllPlayers(Action callback)
        {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
        {
            
            IsPauseBlocked = true;
            
            yield return BreakdownUI.Show(
                new BreakdownDataModel(highJumpLogic));
            

            IsPauseBlocked = false;
            callback();
        }
        
        protected override void InitPlayer()
        {
            athletes = new GameObject[highJumpLogic.PlayerStates.Length];

            for (int i = 0; i < highJumpLogic.PlayerStates.Length; i++)
            {

                CharacterTypeB.DisciplineAthletes discHighjump = new CharacterTypeB.DisciplineAthletes();

                // Scans the character's per-discipline athletes for the high jump entry. If
                // several match, the last one wins.
                for (int j = 0; j < highJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++)
                {
                    if (highJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is HighJumpDescription)
                    {
                        discHighjump = highJumpLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                    }
                }
                
                
                GameObject athlete = Instantiate(discHighjump.AthletePrefab, AthleteAnchor.transform);

                athletes[i] = athlete;

                Material teamMaterial;
                // Flags Team1 to Team3 get their own material; any other flag falls through to
                // Team4.
                switch (highJumpLogic.PlayerStates[i].Description.Flag)
                {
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


                SkinnedMeshRenderer renderer = athlete.GetComponentInChildren<SkinnedMeshRenderer>();
                if (renderer != null)
                {
                    // Unity's materials getter returns an array copy, so the edited array must be
                    // assigned back for the team material to apply to slot 0.
                    Material[] array = renderer.materials;
                    array[0] = teamMaterial;
                    renderer.materials = array;
                }
                
            }

            // Every athlete is deactivated right after creation, before the array is handed to
            // JumpingUI.
            for (int i = 0; i < athletes.Length; i++)
            {
                athletes[i].SetActive(false);
            }

            JumpingUI.Athletes = athletes;
        }

    }
}
