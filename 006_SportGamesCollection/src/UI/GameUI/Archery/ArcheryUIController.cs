/*
 * Presents the archery discipline by reacting to events that GameLogicModeArchery raises. Each
 * handler receives a callback from the logic and starts a coroutine, and only calls that callback
 * once its fades, camera switches and UI are done, so the logic waits on the presentation. A
 * player's set runs as BeginSetForPlayer, then one BeginArrowForPlayer per arrow, then
 * CompletedSetForPlayer; SetCompleted shows the standings and AllSetsCompleted shows the final
 * breakdown and finishes the discipline. InitPlayer builds the Athletes array with team materials.
 * BreakdownDataModel ranks players by total points for the breakdown UI.
 */
using VALTERO.Achievements;
using static SportGamesCollection.Character.CharacterTypeB;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SportGamesCollection.UI.GameUI.Archery
{
    public class ArcheryUIController : DisciplineUIController
    {
        private GameLogicModeArchery archeryLogic;
        /// <summary>
        /// Rewired action name polled in ShootArrowCoroutine before aiming starts.
        /// </summary>
        public string FireActionName;
        public GameObject FrontCamera;
        public GameObject ShoulderCamera;
        /// <summary>
        /// Every windsock animator receives the same "Strengths" value from SetWindsockStrength.
        /// </summary>
        public Animator[] WindSockAnimators;
        public ArcheryStartInformationUIController StartInformationUI;
        public ArcheryAimingUIController AimingUI;
        public ArcheryScoringUIController ScoringUI;
        public ArcheryBreakdownUIController BreakdownUI;
        public ArcheryGeneralUIController GeneralUI;
        /// <summary>
        /// Indexed by player index, matching archeryLogic.PlayerStates. Filled by InitPlayer and
        /// switched on and off per set.
        /// </summary>
        public GameObject[] Athletes;
        public GameObject AthleteAnchor;

        void SetWindsockStrength(float angle, float strength)
        {
            // The angle is folded into -180..180, mapped to 0..1, then to -1..1, and scaled by
            // strength/10. For example, angle 270 gives DeltaAngle -90, InverseLerp 0.25 and Lerp
            // -0.5, so strength 10 gives -0.5. Angle 90 with strength 5 gives 0.5 × 0.5 = 0.25.
            // Angle 0 always gives 0.
            float strengthNorm = Mathf.Lerp(-1, 1, Mathf.InverseLerp(-180, 180, Mathf.DeltaAngle(0.0f, angle))) * strength / 10;
            for (int i = 0; i < WindSockAnimators.Length; i++)
            {
                WindSockAnimators[i].SetFloat("Strengths", strengthNorm);
            }
        }
        private void Start()
        {
            // Rejects any game logic that is not archery, since every handler below casts to
            // GameLogicModeArchery.
            if (!(BaseGameLogicMode.Instance is GameLogicModeArchery))
            {
                throw new Exception($"ArcheryUIController can not be responsible for a non-archery game logic {BaseGameLogicMode.Instance.GetType()}!");
            }

            // Destroy is given the GameObject of each child Transform.
            for (int i=0;i< AthleteAnchor.transform.childCount;i++)
            {
                Destroy(AthleteAnchor.transform.GetChild(i).gameObject);
            }

            archeryLogic = (BaseGameLogicMode.Instance as GameLogicModeArchery);
            // Subscribes to the five logic events; each handler only starts a coroutine and
            // returns immediately.
            archeryLogic.BeginSetForPlayer.AddListener(OnBeginSetForPlayer);
            archeryLogic.CompletedSetForPlayer.AddListener(OnCompletedSetForPlayer);
            archeryLogic.BeginArrowForPlayer.AddListener(OnBeginArrowForPlayer);
            archeryLogic.SetCompleted.AddListener(OnSetCompleted);
            archeryLogic.AllSetsCompleted.AddListener(OnAllSetsCompleted);

            // The front camera is the overview view; the shoulder camera is only active during a
            // player's set.
            FrontCamera.SetActive(true);
            ShoulderCamera.SetActive(false);
            
            StartCoroutine(Introduction());
        }


        private void OnCompletedSetForPlayer(Action @continue, int playerIndex)
        {
            StartCoroutine(CompletedSetForPlayerCoroutine(playerIndex, @continue));
        }
        /// <summary>
        /// Ends a player's set: after a pause it fades out, restores the front camera, hides the
        /// athlete and arrows, releases the player's input and resumes the logic, then fades back
        /// in.
        /// </summary>
        private IEnumerator CompletedSetForPlayerCoroutine(int playerIndex, Action @continue)
        {
            var character = Athletes[playerIndex];
            // Scaled time, so this pause does not run down while the game is paused.
            yield return new WaitForSeconds(3.0f);

            yield return ScreenFader.WaitForFadeOut("Fade");
            
            FrontCamera.SetActive(true);
            ShoulderCamera.SetActive(false);

            // The athlete is hidden while the screen is black, so the change is not visible.
            character.SetActive(false);
            AimingUI.HideAllArrows();
            // One frame passes after these changes before input is popped and the logic resumes.
            yield return null;
            
            // Pops the single-player input pushed in BeginSetForPlayerCoroutine.
            UIInputController.Instance.PopMainPlayer();
            // The logic resumes while the screen is still faded out; the fade-in only starts
            // afterwards.
            @continue();

            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        private void OnAllSetsCompleted(Action @continue)
        {
            StartCoroutine(BreakdownCoroutine(@continue));
        }

        IEnumerator BreakdownCoroutine(Action @continue)
        {
            // Pause stays blocked until the final breakdown UI has finished.
            IsPauseBlocked = true;
            BreakdownDataModel breakDown = new BreakdownDataModel(archeryLogic);

            var achievementThreshold = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_ArcheryRecordPoints;
            // The IsSingleplayer check is part of the loop condition, so in multiplayer no
            // achievement is checked at all. Computer players are skipped.
            for (int i = 0; i < archeryLogic.PlayerStates.Length && PersistentApplicationManager.Instance.IsSingleplayer; i++)
            {
                if (archeryLogic.PlayerStates[i].Description.IsComputer)
                {
                    continue;
                }
                var currentPlayer = (archeryLogic.PlayerStates[i] as GameLogicModeArchery.ArcheryPlayerState);
                int numberOfPointsOfController = 0;
                // Sums the points of every set. For example, sets worth 28, 30 and 29 give 87,
                // which unlocks the achievement when the threshold is 87 or lower, because the
                // comparison is inclusive.
                for (int j = 0; j < currentPlayer.sets.Length; j++)
                {
                    numberOfPointsOfController += currentPlayer.sets[j].PointSum;
                }

                if (numberOfPointsOfController >= achievementThreshold)
                {
                    var recordAchievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_ArcheryRecord;
                    Achievements.Instance.Unlock(recordAchievement);
                }
            }

            // Waits until the breakdown UI completes before pause is allowed again and input is
            // popped.
            yield return BreakdownUI.Show(breakDown);
            IsPauseBlocked = false;

            // Matches the push Introduction made for the first player.
            // CompletedSetForPlayerCoroutine pops each set's own push.
            UIInputController.Instance.PopMainPlayer();

            var sortedPlayerList = new System.Collections.Generic.List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < breakDown.PlayerCount; i++)
                sortedPlayerList.Add(breakDown.GetPlayer(i).Description);

            // The result comes from BreakdownDataModel.GetResult, which ranks players by total
            // points with high being best.
            FinishDiscipline(breakDown.GetResult());
        }

        private void OnSetCompleted(Action @continue)
        {
            StartCoroutine(ScoringCoroutine(@continue));
        }

        /// <summary>
        /// Shows the standings between sets, with pause blocked, and only then lets the logic
        /// continue.
        /// </summary>
        IEnumerator ScoringCoroutine(Action @continue)
        {
            IsPauseBlocked = true;

            // Realtime wait, so this one-second delay also passes while timeScale is 0.
            yield return new WaitForSecondsRealtime(1.0f);

            yield return BreakdownUI.Show(new BreakdownDataModel(archeryLogic));
            IsPauseBlocked = false;
            @continue();
        }



        private void OnBeginArrowForPlayer(Action<GameLogicModeArchery.ArrowResult> finishedCallback, int playerIndex)
        {
            StartCoroutine(ShootArrowCoroutine(finishedCallback, playerIndex));
        }
        private IEnumerator ShootArrowCoroutine(Action<GameLogicModeArchery.ArrowResult> finishedCallback, int playerIndex)
        {
            GameObject character = Athletes[playerIndex];
            // Switching the character off and on again runs its OnDisable/OnEnable, restarting its
            // components for each new arrow.
            character.SetActive(false);
            character.SetActive(true);

            // Pause is allowed again for aiming; BeginSetForPlayerCoroutine blocked it during the
            // set transition.
            IsPauseBlocked = false;
            var aps = (archeryLogic.PlayerStates[playerIndex] as GameLogicModeArchery.ArcheryPlayerState);
            // Each arrow gets a fresh random wind, with direction from 0 to 360 and speed from 0
            // to 10, and a time value of 10. ArrowNumber is the shot index within the current set.
            ArcheryAimingUIController.ShotConfig shotConfig = new ArcheryAimingUIController.ShotConfig()
            {
                RewiredPlayerIndex = aps.Description.ControllingReWiredPlayerId,
                Time = 10,
                WindDirection = UnityEngine.Random.Range(0.0f, 360.0f),
                WindSpeed = UnityEngine.Random.Range(0.0f, 10.0f),
                ArrowNumber = aps.sets[aps.setIndex].shotIndex,
            };

            // The same wind values drive both the windsocks and the conditions display, so the two
            // match.
            SetWindsockStrength(shotConfig.WindDirection, shotConfig.WindSpeed);

            
            GeneralUI.UpdateConditions(shotConfig.WindSpeed, shotConfig.WindDirection);
            GeneralUI.UpdateData(aps.setIndex, archeryLogic.NumberOfSets, aps.sets[aps.setIndex].shotPoints);

            SetPlayer1UIIcons();
            // Waits for the two-second information card before the fire prompt is shown.
            yield return StartInformationUI.Show(aps.setIndex, archeryLogic.NumberOfSets, aps.sets[aps.setIndex].shotIndex, archeryLogic.NumberOfArrows, aps.Description);
            GeneralUI.TriggerEnable();
            // activePlayer is assigned in BeginSetForPlayerCoroutine, so a set must have begun
            // before any arrow is shot.
            while (!activePlayer.GetButtonDown(FireActionName))
            {
                yield return null;
            }
            // Lets a frame pass, so the fire press that ended the loop is a frame old when
            // AimingUI starts reading input.
            yield return null;
            GeneralUI.TriggerButtonPress();
            // An empty result that AimingUI.Show fills in and that is then handed back to the
            // logic.
            GameLogicModeArchery.ArrowResult result  = new GameLogicModeArchery.ArrowResult();
            yield return AimingUI.Show(aps, shotConfig, result, character);
            GeneralUI.TriggerDisablePanelSets();
            finishedCallback(result);
        }

        private void OnBeginSetForPlayer(Action finishedCallback, int playerIndex)
        {
            StartCoroutine(BeginSetForPlayerCoroutine(finishedCallback, playerIndex));
        }
        /// <summary>
        /// Starts a player's set: while the screen is faded out it switches to the shoulder camera,
        /// binds input to that player and places their athlete at the anchor, then fades in and
        /// resumes the logic.
        /// </summary>
        private IEnumerator BeginSetForPlayerCoroutine(Action finishedCallback, int playerIndex)
        {

            IsPauseBlocked = true;
            yield return ScreenFader.WaitForFadeOut("Fade");

            FrontCamera.SetActive(false);
            ShoulderCamera.SetActive(true);
            AimingUI.HideAllArrows();

            // Resolves the Rewired player from the controlling id; ShootArrowCoroutine polls this
            // player for the fire button.
            activePlayer = Rewired.ReInput.players.GetPlayer(archeryLogic.PlayerStates[playerIndex].Description.ControllingReWiredPlayerId);

            SetActivePlayerUIIcons(playerIndex);
            // Restricts UI input to this player until CompletedSetForPlayerCoroutine pops it.
            UIInputController.Instance.PushSinglePlayer(activePlayer.id);

            GameObject character = Athletes[playerIndex];

            // Reparents the athlete and zeroes its local position and rotation, so it stands
            // exactly at the anchor whatever its earlier transform was.
            character.transform.SetParent(AthleteAnchor.transform);
            character.transform.localPosition = UnityEngine.Vector3.zero;
            character.transform.localRotation = UnityEngine.Quaternion.identity;
            character.SetActive(true);
            yield return null;

            yield return ScreenFader.WaitForFadeIn("Fade");
            finishedCallback();
        }

        protected override void InitPlayer()
        {
            // One athlete per player state, in the same order.
            Athletes = new GameObject[archeryLogic.PlayerStates.Length];
            for (int i = 0; i < archeryLogic.PlayerStates.Length; i++)
            {
                DisciplineAthletes athleteDescription = new DisciplineAthletes();
                UnityEngine.Debug.Log(archeryLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes);
                // Scans the character's athletes list; the last entry whose Discipline is an
                // ArcheryDescription is kept.
                for (int j = 0; j < archeryLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes.Length; j++)
                {
                    if (archeryLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j].Discipline is ArcheryDescription)
                    {
                        athleteDescription = archeryLogic.PlayerStates[i].Description.Character.ListOfDisciplineAthletes[j];
                    }
                }
                
                GameObject character = Instantiate(athleteDescription.AthletePrefab, AthleteAnchor.transform);
                Athletes[i] = character;

                Material currentTeamMaterial;
                
                // Team1, Team2 and Team3 map to their own materials; any other flag falls back to
                // Team4.
                switch (archeryLogic.PlayerStates[i].Description.Flag)
                {
                    case TeamFlag.Team1:
                        currentTeamMaterial = Team1;
                        break;
                    case TeamFlag.Team2:
                        currentTeamMaterial = Team2;
                        break;

                    case TeamFlag.Team3:
                        currentTeamMaterial = Team3;
                        break;

                    default:
                        currentTeamMaterial = Team4;
                        break;
                }

                SkinnedMeshRenderer meshRenderer = character.GetComponentInChildren<SkinnedMeshRenderer>();
                if (meshRenderer != null)
                {
                    // materials returns an array copy, so slot 0 is replaced in that copy and the
                    // array is assigned back. Only the first SkinnedMeshRenderer found in the
                    // children is recoloured.
                    Material[] materials = meshRenderer.materials;
                    materials[0] = currentTeamMaterial;
                    meshRenderer.materials = materials;
                }
                    
                
            }
            // All athletes start hidden; BeginSetForPlayerCoroutine shows one at a time.
            for (int j = 0; j < Athletes.Length; j++)
            {
                Athletes[j].SetActive(false);
            }
        }

        /// <summary>
        /// Snapshot of the players ordered by total points, built when the model is constructed;
        /// later point changes do not reorder it.
        /// </summary>
        private class BreakdownDataModel : ArcheryBreakdownUIController.IDataModel
        {
            private readonly GameLogicModeArchery archeryLogic;
            private readonly GameLogicModeArchery.ArcheryPlayerState[] sortedPlayers;

            public BreakdownDataModel(GameLogicModeArchery archeryLogic)
            {
                this.archeryLogic = archeryLogic;

                sortedPlayers = new GameLogicModeArchery.ArcheryPlayerState[archeryLogic.PlayerStates.Length];
                // Copies the array so the sort does not reorder the logic's own PlayerStates.
                Array.Copy(archeryLogic.PlayerStates, sortedPlayers, sortedPlayers.Length);

                // Totals are stored negated, so Array.Sort's ascending order puts the highest
                // score first. For example, totals 50, 72 and 61 become keys -50, -72 and -61,
                // giving the order 72, 61, 50. Array.Sort is not stable, so tied players may come
                // out in either order.
                int[] negativePoints = new int[sortedPlayers.Length];
                for (int i = 0; i < sortedPlayers.Length; i++)
                {
                    for (int j = 0; j < sortedPlayers[i].sets.Length; j++)
                    {
                        negativePoints[i] -= sortedPlayers[i].sets[j].PointSum;
                    }
                }

                Array.Sort(negativePoints, sortedPlayers);
            }

            public int PlayerCount => sortedPlayers.Length;

            public int MaximumRoundCount => archeryLogic.NumberOfSets;

            /// <summary>
            /// Taken from the top-ranked player's set index, converted to a 1-based count.
            /// </summary>
            public int CurrentRoundCount => sortedPlayers[0].setIndex + 1;

            public int GetRank(int index)
            {
                // Builds a fresh DisciplineResult on every call and turns its zero-based rank into
                // a 1-based one.
                return GetResult().GetResultFor(sortedPlayers[index].Description).Rank + 1;
            }

            public string GetPlayerName(int index)
            {
                return sortedPlayers[index].Description.Name;
            }

            public int GetPlayerPoints(int index, int round)
            {
                return sortedPlayers[index].sets[round].PointSum;
            }

            public int GetPlayerColor(int index)
            {
                return sortedPlayers[index].Description.Flag;
            }
            public int GetPlayerTeam(int index)
            {
                return sortedPlayers[index].Description.Icon;
            }

            public BaseGameLogicMode.PlayerState GetPlayer(int index)
            {
                return sortedPlayers[index];
            }

            /// <summary>
            /// Adds each player's sum over all sets, using the sorted order, with HighIsBest
            /// ordering.
            /// </summary>
            public DisciplineResult GetResult()
            {
                DisciplineResult disciplineResult = new DisciplineResult(DisciplineResult.DisciplineResultSortType.HighIsBest);

                for (int i = 0; i < sortedPlayers.Length; i++)
                {
                    int totalPoints = 0;
                    for (int j = 0; j < sortedPlayers[i].sets.Length; j++)
                    {
                        totalPoints += GetPlayerPoints(i, j);
                    }
                    
                    disciplineResult.AddPlayerScore(sortedPlayers[i].Description, totalPoints, false);
                }
                
                return disciplineResult;
            }
        }
    }
}
