/*
 * Connects the luge game mode to the UI. On Start it checks the mode type, clears placeholder
 * athletes, subscribes to the attempt, per-round and completion events, and starts the
 * introduction. For each attempt it fades, shows the start information and hands the player state
 * and a new RunResult to LugeRunningUIController. It then returns the filled result through the
 * mode's continuation. InitPlayer builds one athlete per player from the character's luge prefab,
 * applies the team materials and passes the inactive array to the running controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static SportGamesCollection.Character.CharacterTypeB;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.IcedTrackDriving;
using VALTERO.Achievements;
using VALTERO.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

#pragma warning disable 618

namespace SportGamesCollection.UI.GameUI.Luge
{
    public class LugeUIController : DisciplineUIController
    {
        private GameLogicModeLuge lugeLogic;

        /// <summary>
        /// Sled materials, chosen by the player's team flag in InitPlayer.
        /// </summary>
        public Material Team1Luge;
        public Material Team2Luge;
        public Material Team3Luge;
        public Material Team4Luge;

        /// <summary>
        /// Plays each single run; it also receives the Athletes array built in InitPlayer.
        /// </summary>
        public LugeRunningUIController ThrowingUI;
        public IcedTrackDrivingStartInformationUIController StartInformationUI;
        public IcedTrackDrivingBreakdownUIController BreakdownUI;
        public IcedTrackDrivingIntermediateResultUICanvas IntermediateResultUI;
        public GameObject[] Athletes;
        public GameObject AthleteAnchor;

        void Start()
        {
            // Any other game mode stops the controller here, before any event is subscribed.
            if (!(BaseGameLogicMode.Instance is GameLogicModeLuge))
            {
                throw new Exception(string.Format("LugeUIController can not be responsible for a non-archery game logic {0}!", BaseGameLogicMode.Instance.GetType()));
            }

            // Destroy runs at the end of the frame, so childCount stays stable while this loop
            // runs.
            for (int j = 0; j < AthleteAnchor.transform.childCount; j++)
            {
                Destroy(AthleteAnchor.transform.GetChild(j).gameObject);
            }

            lugeLogic = BaseGameLogicMode.Instance as GameLogicModeLuge;
            // Each handler starts a coroutine and calls the mode's callback only when its UI
            // sequence has finished.
            lugeLogic.ExecuteAttemptForPlayer.AddListener(OnBeginAttemptForPlayer);
            lugeLogic.AllAttemptsCompleted.AddListener(OnAllAttemptsFinished);
            lugeLogic.AfterAttemptForAllPlayers.AddListener(OnAfterAttemptForAllPlayers);
            StartCoroutine(Introduction());
        }

        // after all attempts were completed
        private void OnAllAttemptsFinished(Action @continue)
        {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        private IEnumerator BreakdownCoroutine(Action @continue)
        {
            // Blocks pausing while the breakdown is shown, and lifts the block before the
            // discipline finishes.
            IsPauseBlocked = true;

            IcedTrackDrivingBreakdownDataModel breakDown = new IcedTrackDrivingBreakdownDataModel(lugeLogic);
            var sortedPlayerList = new List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; ++i)
            {
                sortedPlayerList.Add(breakDown.GetPlayerDescription(i));
            }

            var disciplineResult = breakDown.GetResult();
            // The master achievement is checked against the final result before the breakdown
            // screen is shown.
            PersistentApplicationManager.CheckMasterAchievementUnlock(
                disciplineResult, 
                (CommonAchievementUnlocker.Instance as WGAchievementUnlocker).WG_LugeMaster, 
                lugeLogic
            );

            yield return BreakdownUI.Show(breakDown);

            IsPauseBlocked = false;
            UIInputController.Instance.PopMainPlayer();

            // Runs only after the breakdown UI has finished and the main player has been popped.
            FinishDiscipline(disciplineResult);
        }

        private void OnBeginAttemptForPlayer(Action<GameLogicModeIcedTrackDriving.RunResult> @continue, int playerIndex,
            GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestTime)
        {
            StartCoroutine(AttemptForPlayerCoroutine(@continue, playerIndex, bestTime));
        }

        private IEnumerator AttemptForPlayerCoroutine(Action<GameLogicModeIcedTrackDriving.RunResult> @continue,
            int playerIndex, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestTime)
        {
            GameLogicModeIcedTrackDriving.IcedTrackPlayerState jtps =
                lugeLogic.PlayerStates[playerIndex] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState;

            ScreenFader.BeginFade("Start");
            yield return ScreenFader.WaitForScreenFade();

            // Started without waiting, so the start information runs alongside the run that
            // follows.
            StartCoroutine(StartInformationUI.Show(jtps.attemptIndex, lugeLogic.NumberOfAttempts, jtps.Description));

            // Sized to the sector count, so OnTriggerEntered can store a time at each sector
            // index.
            GameLogicModeIcedTrackDriving.RunResult result =
                new GameLogicModeIcedTrackDriving.RunResult(lugeLogic.Sectors.Sectors.Count);
            // ShowImplementation overwrites this with the player time, or with 0 after a crash.
            result.TimeInSeconds = 100; // debug

            ScreenFader.EndFade("Start");

            // The result is handed back only after the whole run, including its fades, has
            // finished.
            yield return ThrowingUI.Show(lugeLogic, jtps, result, bestTime);
            
            @continue(result);
        }

        private void OnAfterAttemptForAllPlayers(Action callback)
        {
            StartCoroutine(OnAfterAttemptForAllPlayersCoroutine(callback));
        }

        private IEnumerator OnAfterAttemptForAllPlayersCoroutine(Action callback)
        {
            IsPauseBlocked = true;

            GameLogicModeIcedTrackDriving.IcedTrackPlayerState playerState =(GameLogicModeIcedTrackDriving.IcedTrackPlayerState) lugeLogic.PlayerStates[0];
            // Skip intermediate result sequence if it is a single player game and he has reached his first attempt
            if (!PersistentApplicationManager.Instance.IsSingleplayer || playerState.attempts[0].TotalTime != 0 ||
                playerState.attemptIndex != 1)
            {
                yield return IntermediateResultUI.Show(new IcedTrackDrivingBreakdownDataModel(lugeLogic));
            }

            IsPauseBlocked = false;

            // Pausing is unblocked before control returns to the game mode.
            callback();
        }

        protected override void InitPlayer()
        {
            // Destroys athletes from an earlier setup so that none are left behind.
            for (int i = 0; i < Athletes.Length; i++)
            {
                if (Athletes[i] != null)
                {
                    Destroy(Athletes[i]);
                }
            }

            Athletes = new GameObject[lugeLogic.PlayerStates.Length];
            for (int i = 0; i < lugeLogic.PlayerStates.Length; i++)
            {
                DisciplineAthletes da = new DisciplineAthletes();
                // Takes the character's entry whose discipline is the luge; if there are several,
                // the last one wins.
                for (int j = 0; j < lugeLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++)
                {
                    if (lugeLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is LugeDescription)
                    {
                        da = lugeLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                    }
                }
                
                GameObject athlete = Instantiate(da.AthletePrefab, AthleteAnchor.transform);
                Athletes[i] = athlete;
                
                Material team;
                Material luge;
                // Team1 to Team3 get their own materials, and any other flag uses the Team4 set.
                switch (lugeLogic.PlayerStates[i].Description.Flag)
                {
                    case TeamFlag.Team1:
                        team = Team1;
                        luge = Team1Luge;
                        break;
                    case TeamFlag.Team2:
                        team = Team2;
                        luge = Team2Luge;
                        break;
                    case TeamFlag.Team3:
                        team = Team3;
                        luge = Team3Luge;
                        break;
                    default:
                        team = Team4;
                        luge = Team4Luge;
                        break;
                }

                // Gives the luge its sled material, team material and player state.
                athlete.GetComponent<GameLogic.Luge.Luge>().Init(luge, team, lugeLogic.PlayerStates[i] as GameLogicModeIcedTrackDriving.IcedTrackPlayerState);
            }

            for (int i = 0; i < Athletes.Length; i++)
            {
                // All athletes start inactive; ShowImplementation activates only the athlete of
                // the current player.
                Athletes[i].SetActive(false);
            }

            // The running controller indexes this array by player.Index, so its order must follow
            // PlayerStates.
            ThrowingUI.Athletes = Athletes;
        }
    }
}
