/*
 * Plays one pole vault attempt as a single coroutine that returns a cleared or failed height. The
 * player picks a bar height, mashes a button through the run-up, presses once to jump off, then
 * releases the pole during a slow-motion window. Show moves AthleteCarriage along InrunLane by a
 * running distance d shared by every phase, and switches cameras, animators and UI panels as each
 * phase ends. Run-up speed comes from a ButtonSmashing puzzle feeding the nested
 * VelocityComputator. Athletes must be filled before Show runs, and lastJumpOffPoint is kept only
 * so the editor gizmo can mark the last jump-off.
 */
using System;
using System.Collections;
using Cinemachine;
using Rewired;
using Rewired.Integration.UnityUI;
using SportGamesCollection.Audio;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.RewiredConsts;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.HighJump;
using SportGamesCollection.UI.GameUI.VerticalJump;
using UnityEngine;
using UnityEngine.Serialization;
using Action = SportGamesCollection.RewiredConsts.Action;
using Time = UnityEngine.Time;
using VALTERO.Logging;

namespace SportGamesCollection.UI.GameUI.PoleVault {
    public class PoleVaultJumpingUIController : MonoBehaviour {
        private static ILogContext Log = new LogContext(nameof(PoleVaultJumpingUIController));

        public CinemachineVirtualCamera IdleCamera;
        public CinemachineVirtualCamera CharacterRunupCamera;
        public CinemachineVirtualCamera TensionCamera;
        public CinemachineVirtualCamera JumpCamera;
        public VerticalJumpInrunUIController InrunUI;
        public VerticalJumpJumpPointChoiceUIController JumpPointChoiceUI;
        public VerticalJumpGeneralUIController GeneralUI;
        public VerticalJumpChooseHeightUIController ChooseHeightUI;
        public FoulShoutUIController FoulShoutUI;
        public RatingCommentUIController RatingCommentPerfect;
        public RatingCommentUIController RatingCommentGood;
        public RatingCommentUIController RatingCommentOkay;
        public RatingCommentUIController RatingCommentBad;
        public HighJumpJumpQualityQTEUIController ReleasePoleQTE;

        public Transform AthleteCarriage;
        public RunningLane InrunLane;
        /// <summary>
        /// Lane distance over which button presses still raise velocity; once d reaches it the
        /// speed is locked for the rest of the run.
        /// </summary>
        public float InrunAccelerationSegmentLength;
        /// <summary>
        /// JumpOffBegin and JumpOffEnd are lane distances bounding the jump-off window; a press is
        /// mapped to 0 at the begin and 1 at the end.
        /// </summary>
        public float JumpOffBegin;
        public float JumpOffEnd;

        public GameObject BarAnchor;
        /// <summary>
        /// Sampled with elapsed time divided by PoleReleaseReactionTime, so its input runs from
        /// about 0 to 1, and its output is compared against TensionMinimum and TensionLimit.
        /// </summary>
        public AnimationCurve MapReleaseTimeToTension;

        /// <summary>
        /// Normalized jump-off position of the last attempt, read only by OnDrawGizmos.
        /// </summary>
        private float lastJumpOffPoint;

        /// <summary>
        /// Indexed by player.Index in Show; PoleVaultUIController.InitPlayer fills it with one
        /// inactive athlete per player.
        /// </summary>
        [HideInInspector] public GameObject[] Athletes;

        #region jump tweaks
        /// <summary>
        /// Tuning values: the run-up pair feeds VelocityComputator, the required-velocity pair is
        /// interpolated by the chosen height, and the bonus pairs are centimeters added to the
        /// computed jump height.
        /// </summary>
        [Serializable]
        public struct JumpTweaks {
            public float VelocityRunupFactor;
            public float VelocityRunupMinimum;
            public float ExpectedButtonFrequency;
            public float ButtomMashIntensityScale;

            public float RequiredVelocityForMinHeight;
            public float RequiredVelocityForMaxHeight;
            public float PoleSetUpWaitTime;
            public float PoleReleaseReactionTime;
            public float PoleReleaseHeightBonusLow;
            public float PoleReleaseHeightBonusHigh;
            public float JumpOffBonusLow;
            public float JumpOffBonusHigh;
        }

        /// <summary>
        /// Valid tension window: a release outside it is an early or late foul, and inside it the
        /// position within the window sets the pole release bonus.
        /// </summary>
        public float TensionMinimum = 0.1f;
        public float TensionLimit = 0.9f;
        /// <summary>
        /// Keeps values saved under the older field name when the serialized data is loaded.
        /// </summary>
        [FormerlySerializedAs("TweaksForThrowing")]
        public JumpTweaks TweaksForJumping = new JumpTweaks {
            ButtomMashIntensityScale = 20.0f,
            ExpectedButtonFrequency = 10.0f,
            VelocityRunupFactor = 0.25f,
            VelocityRunupMinimum = 4.0f,
            RequiredVelocityForMinHeight = 8.0f,
            RequiredVelocityForMaxHeight = 9.0f,
            PoleSetUpWaitTime = 0.25f,
            PoleReleaseReactionTime = 0.4f,
            JumpOffBonusLow = -5.0f,
            JumpOffBonusHigh = 5.0f,
            PoleReleaseHeightBonusLow = -2.0f,
            PoleReleaseHeightBonusHigh = 5.0f
        };
        #endregion

        /// <summary>
        /// Turns mashing intensity into run-up speed as min plus the accumulated intensity times
        /// factor; with the defaults, an accumulated value of 20 gives 4 + 20 × 0.25 = 9.
        /// </summary>
        private class VelocityComputator : ButtonSmashing.IDependable {
            private readonly double factor;
            private readonly double min;
            private double velocity;

            public VelocityComputator(double factor, double min) {
                this.factor = factor;
                this.min = min;
            }

            public float Velocity { get { return (float)(min + velocity*factor); } }

            /// <summary>
            /// Called by the puzzle for each tick, adding intensity multiplied by tick length, so
            /// velocity follows the time integral of the mashing intensity.
            /// </summary>
            public void Update(double tick, ButtonSmashing.State state) {
                velocity += state.Intensity * tick;
            }
        }

        #region playback speed
        /// <summary>
        /// Scales speed to animation playback rate, so 10 units per second plays the run at double
        /// speed.
        /// </summary>
        private static float MapAbsoluteVelocityToPlaybackSpeed(float velocity) {
            return velocity / 5.0f;
        }
        #endregion

        /// <summary>
        /// Rewired action ids picked in the inspector from the generated Action constants.
        /// </summary>
        [Rewired.ActionIdProperty(typeof(Action))] public int ActionAccelerate;
        [Rewired.ActionIdProperty(typeof(Action))] public int ActionJumpUp;
        [Rewired.ActionIdProperty(typeof(Action))] public int ActionReleasePole;

        /// <summary>
        /// The bar stays hidden until an attempt has set its height.
        /// </summary>
        private void Awake() {
            BarAnchor.SetActive(false);
        }

        /// <summary>
        /// Coroutine that the caller yields until the attempt ends; it sets
        /// player.LargestAttemptedHeightInCentimeters and, on every branch,
        /// result.HeightInCentimeters.
        /// </summary>
        public IEnumerator Show(GameLogicModePoleVault gameLogic, GameLogicModeVerticalJump.VerticalJumpPlayerState player,
            GameLogicModeVerticalJump.JumpResult result, DisciplineUIController uiController) {
            VerticalJumpChooseHeightUIController.Result chosenHeight = new VerticalJumpChooseHeightUIController.Result();
            // Pause is blocked while the height list is up, and is released only after the
            // fade-out that follows it.
            uiController.IsPauseBlocked = true;
            // The lowest selectable height is the larger of the player's best attempt and the
            // minimum achievable height.
            yield return ChooseHeightUI.Show(player.Description, player.BestAttempt, Mathf.Max(player.BestAttempt,
                gameLogic.MinAchievableHeight), gameLogic.MaxAchievableHeight,
                VerticalJumpChooseHeightListUI.Direction.Bottom2Top, chosenHeight);

            yield return ScreenFader.WaitForFadeOut("Fade");
            uiController.IsPauseBlocked = false;
            player.LargestAttemptedHeightInCentimeters = chosenHeight.HeightInCentimeters;
            // Heights are stored in centimeters and placed in meters, so 450 cm raises the bar
            // anchor by 4.5 units.
            BarAnchor.transform.localPosition = Vector3.up*(chosenHeight.HeightInCentimeters/100.0f);

            // put character to inrun position
            GameObject playerCharacter = Athletes[player.Index];
            // The athlete is parented to the carriage, so moving the carriage along the lane
            // carries the athlete with it.
            playerCharacter.transform.parent = AthleteCarriage;
            playerCharacter.transform.localPosition = Vector3.zero;
            playerCharacter.transform.localRotation = Quaternion.identity;
            playerCharacter.SetActive(true);
            BarAnchor.SetActive(true);

            Animator playerAnimator = playerCharacter.GetComponent<Animator>();
            Animator barAnimator = BarAnchor.GetComponentInChildren<Animator>();

            playerAnimator.SetFloat("Velocity", 0.0f);
            barAnimator.SetFloat("Height", chosenHeight.HeightInCentimeters/100.0f);
            // The carriage starts at distance 0, facing along the lane direction.
            AthleteCarriage.transform.position = InrunLane.LookupPosition(0.0f);
            AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(0.0f));

            // Input is read only from the Rewired player that controls this athlete.
            Rewired.Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

            CharacterRunupCamera.gameObject.SetActive(true);
            JumpCamera.gameObject.SetActive(false);
            yield return ScreenFader.WaitForFadeIn("Fade");
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, chosenHeight.HeightInCentimeters);
            GeneralUI.Show();
            InrunUI.Show();
            InrunUI.BeginButtonSmashing();
            // Position of the chosen height within the achievable range; for a range of 300–600
            // cm, a choice of 450 gives 0.5, so the defaults require Lerp(8, 9, 0.5) = 8.5.
            float normalizedHeight = (float) (chosenHeight.HeightInCentimeters - gameLogic.MinAchievableHeight)/
                                     (gameLogic.MaxAchievableHeight - gameLogic.MinAchievableHeight);
            float requiredVelocity = Mathf.Lerp(TweaksForJumping.RequiredVelocityForMinHeight,
                TweaksForJumping.RequiredVelocityForMaxHeight, normalizedHeight);

            Log.I("nHeight={0:P}, reqV={1:F1}mps", normalizedHeight, requiredVelocity);

            float totalInrunDistance = InrunLane.Length;
            // Distance travelled along the lane; every later phase continues from its value.
            float d = 0.0f;

            ButtonSmashing puzzle = new ButtonSmashing(new ButtonSmashing.Configuration {
                ExpectedRequency = TweaksForJumping.ExpectedButtonFrequency,
                IntensityScale = TweaksForJumping.ButtomMashIntensityScale,
                TickLength = 0.0005,
                FrequencyPullUpDeclineFactor = 1.0,
                FrequencySmoothingChangeFactor = 1.0
            });
            // Fixes the base speed at VelocityRunupMinimum before the first press.
            VelocityComputator velocityComputator = new VelocityComputator(TweaksForJumping.VelocityRunupFactor, TweaksForJumping.VelocityRunupMinimum);

            // wait for player to press the button once before starting
            while (!rewiredPlayer.GetButtonDown(ActionAccelerate)) {
                yield return null;
            }
            puzzle.RegisterPress();
            playerAnimator.SetTrigger("Run");

            // accelerate for a segment
            while (d < InrunAccelerationSegmentLength) {
                if (rewiredPlayer.GetButtonDown(ActionAccelerate)) {
                    puzzle.RegisterPress();
                }
                // Passing velocityComputator as the dependable is how the puzzle delivers its
                // ticks to it.
                puzzle.Update(new ButtonSmashing.TickInput { DeltaTime = Time.deltaTime, Dependable = velocityComputator });
                
                d = Mathf.Min(InrunAccelerationSegmentLength, d + Time.deltaTime*velocityComputator.Velocity);
                AthleteCarriage.transform.position = InrunLane.LookupPosition(d);
                AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));
                // Both bars show speed above the minimum: at 6.5 against a required 8.5, the UI
                // gets 2.5 of 4.5.
                InrunUI.UpdateVelocity(Mathf.Max(0, velocityComputator.Velocity-TweaksForJumping.VelocityRunupMinimum), Mathf.Max(0, requiredVelocity - TweaksForJumping.VelocityRunupMinimum));
                playerAnimator.SetFloat("Velocity", MapAbsoluteVelocityToPlaybackSpeed(velocityComputator.Velocity));
                yield return null;
            }

            // The puzzle is not updated after this point, so velocity stays constant for the rest
            // of the attempt.
            InrunUI.LockSpeed();
            Log.I("Velocity: {0}", velocityComputator.Velocity);

            // Maps speed onto 70–110% of the required speed. At exactly the required speed the
            // factor is 0.75, which gives 0.7 + 0.75 × 0.4 = 1.0 times the chosen height; for 450
            // cm that is Lerp(315, 495, 0.75) = 450.
            float achievedVelocityFactor = Mathf.Clamp01(Mathf.InverseLerp(requiredVelocity*0.7f, requiredVelocity*1.1f, velocityComputator.Velocity));
            float baseHeight = Mathf.Lerp(chosenHeight.HeightInCentimeters*0.7f, chosenHeight.HeightInCentimeters*1.1f,
                achievedVelocityFactor);

            Log.I("Inrun phase: AchvVf={0:P} Height={1}cm", achievedVelocityFactor, baseHeight);

            // Run-up rating: at or above the required speed is perfect, at least 98% is good, at
            // least 90% is okay.
            if (velocityComputator.Velocity >= requiredVelocity) {
                RatingCommentPerfect.Show();
            } else if (velocityComputator.Velocity >= requiredVelocity*0.98f) {
                RatingCommentGood.Show();
            } else if (velocityComputator.Velocity >= requiredVelocity*0.90f) {
                RatingCommentOkay.Show();
            } else {
                RatingCommentBad.Show();
            }

            JumpPointChoiceUI.Show();
            // Cruises at the locked speed up to the jump-off window; d is capped at the lane
            // length.
            while (d < JumpOffBegin) {
                d = Mathf.Min(totalInrunDistance, d + Time.deltaTime*velocityComputator.Velocity);
                AthleteCarriage.transform.position = InrunLane.LookupPosition(d);
                AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));
                yield return null;
            }

            // jump-off segment
            float jumpOffPoint = 0.0f;
            bool didJumpOff = false;
            while (d < JumpOffEnd) {
                d = Mathf.Min(totalInrunDistance, d + Time.deltaTime*velocityComputator.Velocity);

                if (!didJumpOff) {
                    // d is advanced before this is computed, so the value reflects the press
                    // frame. With a window of 20–24 and d = 22 it is 0.5, and on the frame that
                    // passes JumpOffEnd it can exceed 1.
                    jumpOffPoint = (d - JumpOffBegin)/(JumpOffEnd - JumpOffBegin);
                    if (rewiredPlayer.GetButtonDown(ActionJumpUp)) {
                        JumpPointChoiceUI.Press();
                        didJumpOff = true;
                        // Leaving the loop at once means the carriage is not moved on the press
                        // frame.
                        break;
                    }
                }

                AthleteCarriage.transform.position = InrunLane.LookupPosition(d);
                AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));

                yield return null;
            }

            lastJumpOffPoint = jumpOffPoint;

            if (!didJumpOff) {
                Log.I("Player missed jump-off");
                JumpPointChoiceUI.Hide();
            }
            
            InrunUI.Hide();

            // Only a press that maps inside the window leads to the pole plant; anything else
            // takes the failed run-out branch below.
            if (didJumpOff && jumpOffPoint >= 0.0f && jumpOffPoint <= 1.0f) {
                TensionCamera.gameObject.SetActive(true);
                CharacterRunupCamera.gameObject.SetActive(false);

                // Distance from the window center, from 0 to 0.5 for valid presses; the ratings
                // step at 0.2, 0.4 and 0.6.
                float distanceToJumpOffCenter = Mathf.Abs(0.5f - jumpOffPoint);
                if (distanceToJumpOffCenter < 0.2f) {
                    RatingCommentPerfect.Show();
                } else if (distanceToJumpOffCenter < 0.4f) {
                    RatingCommentGood.Show();
                } else if (distanceToJumpOffCenter < 0.6f) {
                    RatingCommentOkay.Show();
                } else {
                    RatingCommentBad.Show();
                }

                // A press at the center earns the high bonus and one at either edge the low bonus;
                // a press at 0.3 gives t = 0.4 and Lerp(5, −5, 0.4) = +1 cm with the defaults.
                float jumpOffBonusHeight = Mathf.Lerp(TweaksForJumping.JumpOffBonusHigh, TweaksForJumping.JumpOffBonusLow,
                    distanceToJumpOffCenter*2);

                Log.I("Jump-off Phase: JOP={0} D2JOC={4:P} heightBonus={1}cm Height={2}cm HeightWithBonus={3}cm", jumpOffPoint, jumpOffBonusHeight, baseHeight, baseHeight + jumpOffBonusHeight,
                    distanceToJumpOffCenter*2);

                baseHeight += jumpOffBonusHeight;


                // The athlete runs on to the end of the lane before the jump animation starts.
                while (d < totalInrunDistance) {
                    d = Mathf.Min(totalInrunDistance, d + Time.deltaTime * velocityComputator.Velocity);
                    AthleteCarriage.transform.position = InrunLane.LookupPosition(d);
                    AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));
                    yield return null;
                }

                playerAnimator.SetTrigger("Jump");
                playerAnimator.SetFloat("Velocity", 0.0f);

                // This delay runs in scaled time, before slow motion begins.
                yield return new WaitForSeconds(TweaksForJumping.PoleSetUpWaitTime);
                // Time.deltaTime is scaled, so at 0.1 the 0.4 s reaction window lasts about 4 real
                // seconds.
                Time.timeScale = 0.1f;

                GeneralUI.Hide();
                ReleasePoleQTE.Show(HighJumpJumpQualityQTEUIController.Variant.Down);

                // Declared outside the block because the value it holds when the window closes
                // decides the outcome below.
                float tension = 0.0f;

                {
                    bool didReact = false;
                    float reactionTime = TweaksForJumping.PoleReleaseReactionTime;
                    float t = 0.0f;

                    // The loop runs for the full window even after a press, but tension stops
                    // changing once the player has reacted.
                    while (t < reactionTime) {
                        t += Time.deltaTime;
                        if (!didReact) {
                            tension = MapReleaseTimeToTension.Evaluate(t / reactionTime);
                            playerAnimator.SetFloat("Tension", tension);
                            // Places the QTE marker by the tension's position inside the valid
                            // window.
                            ReleasePoleQTE.UpdateTiming(Mathf.InverseLerp(TensionMinimum, TensionLimit, tension));

                            if (rewiredPlayer.GetButtonDown(ActionReleasePole)) {
                                ReleasePoleQTE.Hide(false);
                                didReact = true;
                                // Normal speed resumes at the press, so the rest of the window
                                // passes quickly.
                                Time.timeScale = 1.0f;

                                // These ratings use raw tension thresholds and are only shown for
                                // a release inside the valid window.
                                if (tension >= TensionMinimum && tension <= TensionLimit) {
                                    if (tension >= 0.8f) {
                                        RatingCommentPerfect.Show();
                                    } else if (tension >= .6f) {
                                        RatingCommentGood.Show();
                                    } else if (tension >= .4f) {
                                        RatingCommentOkay.Show();
                                    } else {
                                        RatingCommentBad.Show();
                                    }
                                }
                            }
                        }
                        yield return null;
                    }
                    // Without a press, tension keeps the last value sampled from the curve and is
                    // still judged below.
                    if (!didReact) {
                        ReleasePoleQTE.Hide(true);
                    }
                }

                // Covers the no-press path, where time scale was not reset inside the loop.
                Time.timeScale = 1.0f;
                playerAnimator.SetFloat("Tension", 0.0f);

                // A tension of 0.5 with the defaults sits halfway through 0.1–0.9, so the bonus is
                // Lerp(−2, 5, 0.5) = +1.5 cm.
                if (tension >= TensionMinimum && tension <= TensionLimit) {
                    float realHeightBonus = Mathf.Lerp(TweaksForJumping.PoleReleaseHeightBonusLow,
                        TweaksForJumping.PoleReleaseHeightBonusHigh, Mathf.InverseLerp(TensionMinimum, TensionLimit, tension));
                    Log.I("PoleTension phase: HeightBonus={0}cm Height={1}cm HeightWithBonus={2}cm", realHeightBonus, baseHeight, baseHeight + realHeightBonus);
                    
                    baseHeight += realHeightBonus;

                    playerAnimator.SetTrigger("JumpPerfect");
                    JumpCamera.gameObject.SetActive(true);
                    TensionCamera.gameObject.SetActive(false);
                    // The animator receives the final computed height in meters.
                    playerAnimator.SetFloat("Height", baseHeight/100.0f);

                    yield return new WaitForSeconds(0.55f);
                    
                    Time.timeScale = 0.1f;

                    // Compared with 450 cm: below 449 is a miss, 449 up to 450 a near miss, 450 up
                    // to 452 a near clear, and 452 or more a perfect clear.
                    float heightDifference = baseHeight - chosenHeight.HeightInCentimeters;
                    bool needToWaitForSettle = false;
                    bool wasPerfectJump = false;

                    if (heightDifference < -1.0f) {
                        barAnimator.SetTrigger("Miss");
                        yield return new WaitForSeconds(0.125f);
                    } else if (heightDifference < 0.0f) {
                        yield return new WaitForSeconds(0.125f);
                        barAnimator.SetTrigger("NearMiss");
                        needToWaitForSettle = true;
                    } else if (heightDifference < 2.0f) {
                        yield return new WaitForSeconds(0.125f);
                        barAnimator.SetTrigger("NearClear");
                        needToWaitForSettle = true;
                    } else {
                        wasPerfectJump = true;
                    }

                    // These waits run at a time scale of 0.1, so they last ten times longer in
                    // real time.
                    yield return new WaitForSeconds(0.30f);
                    if (wasPerfectJump) {
                        barAnimator.SetTrigger("Perfect");
                    }
                    yield return new WaitForSeconds(0.4f);

                    Time.timeScale = 1.0f;
                    yield return new WaitForSeconds(1.0f);

                    // Real-time wait, unaffected by the time scale, that gives a wobbling bar time
                    // to settle.
                    if (needToWaitForSettle) {
                        yield return new WaitForSecondsRealtime(2.0f);
                    }
                    
                    // Holds here while the time scale is zero.
                    while (Time.timeScale == 0.0f) {
                        yield return null;
                    }

                    CharacterRunupCamera.gameObject.SetActive(true);
                    JumpCamera.gameObject.SetActive(false);
                    // A clear records the chosen bar height, not the computed jump height.
                    if (heightDifference >= 0.0f) {
                        result.HeightInCentimeters = chosenHeight.HeightInCentimeters;
                        CrowdNoise.Instance.TriggerCheer();
                        int record = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_PoleVaultRecordCentimeters;
                        // The record achievement unlocks only in single-player games, for heights
                        // at or above the stored record.
                        if (result.HeightInCentimeters >= record && PersistentApplicationManager.Instance.IsSingleplayer) {
                            VALTERO.Achievements.Achievement achievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_PoleVaultRecord;
                            VALTERO.Achievements.Achievements.Instance.Unlock(achievement);
                        }
                    } else {
                        // A knock-down counts as a foul and records zero.
                        result.HeightInCentimeters = 0;
                        FoulShoutUI.Show();
                        CrowdNoise.Instance.TriggerFrown();
                        playerAnimator.SetTrigger("Foul");
                        yield return new WaitForSecondsRealtime(2.0f);
                    }

                    yield return new WaitForSecondsRealtime(2.0f);
                } else {
                    CharacterRunupCamera.gameObject.SetActive(true);
                    TensionCamera.gameObject.SetActive(false);
                    Time.timeScale = 1.0f;

                    // Tension below the window plays the early animation; above TensionLimit plays
                    // the late one.
                    if (tension < TensionMinimum) {
                        playerAnimator.SetTrigger("JumpEarly");
                    } else {
                        playerAnimator.SetTrigger("JumpLate");
                    }

                    yield return new WaitForSecondsRealtime(2.0f);

                    result.HeightInCentimeters = 0;
                    FoulShoutUI.Show();
                    CrowdNoise.Instance.TriggerFrown();
                    playerAnimator.SetTrigger("Foul");

                    yield return new WaitForSecondsRealtime(2.0f);
                }
            } else {
                // A missed or out-of-window jump-off is a foul, and the athlete runs out the lane.
                playerAnimator.SetTrigger("Fail");

                result.HeightInCentimeters = 0;
                FoulShoutUI.Show();
                CrowdNoise.Instance.TriggerFrown();
                playerAnimator.SetTrigger("Foul");

                float distanceSoFar = d;

                float t = 0.0f;
                while (d < totalInrunDistance && t < 4.0f) {
                    // Speed falls linearly with the share of the remaining distance covered, so
                    // the athlete approaches the lane end ever more slowly; the 4-second limit on
                    // t ends the loop in practice.
                    float slowedDownVelocity = Mathf.Lerp(velocityComputator.Velocity, 0.0f, (d - distanceSoFar)/(totalInrunDistance - distanceSoFar));
                    d = Mathf.Min(totalInrunDistance, d + Time.deltaTime*slowedDownVelocity);
                    AthleteCarriage.transform.position = InrunLane.LookupPosition(d);
                    AthleteCarriage.transform.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));

                    playerAnimator.SetFloat("Velocity", MapAbsoluteVelocityToPlaybackSpeed(slowedDownVelocity));

                    t += Time.deltaTime;
                    yield return null;
                }
            }
            
            // Waits while the time scale is zero before fading.
            while (Time.timeScale == 0.0f) {
                yield return null;
            }

            // The camera, athlete and bar are hidden while the screen is faded out.
            yield return ScreenFader.WaitForFadeOut("Fade");
            CharacterRunupCamera.gameObject.SetActive(false);
            playerCharacter.SetActive(false);
            BarAnchor.SetActive(false);
            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        /// <summary>
        /// Draws the jump-off window in the scene view: blue at its start, red at its end and,
        /// during play, yellow at the last jump-off.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        // ReSharper disable once UnusedMember.Local
        private void OnDrawGizmos() {
            Vector3 jumpOffBeginPos = InrunLane.LookupPosition(JumpOffBegin);
            Vector3 jumpOffEndPos = InrunLane.LookupPosition(JumpOffEnd);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(jumpOffBeginPos, 0.25f);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(jumpOffEndPos, 0.25f);

            if (Application.isPlaying) {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(InrunLane.LookupPosition(Mathf.Lerp(JumpOffBegin, JumpOffEnd, lastJumpOffPoint)), 0.2f);
            }
        }
    }
}
