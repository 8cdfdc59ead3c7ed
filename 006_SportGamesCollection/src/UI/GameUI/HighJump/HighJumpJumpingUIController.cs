/*
 * Runs one high-jump attempt as a coroutine. The player picks a bar height, mashes the accelerate
 * button to build run-up speed along a lane, presses jump inside a distance window, then answers
 * three directional prompts in slow motion. The locked run-up speed sets a base height between 90%
 * and 110% of the bar. Each prompt can add up to 2 cm through a closure that changes that same
 * local. The final height against the bar picks the bar animation and writes either the bar height
 * or 0 into the result. Time scale drops to 0.025, then 0.05, then returns to 1.
 */
using Cinemachine;
using ReInput = Rewired.ReInput;
using Player = Rewired.Player;

using System;
using System.Collections;
using SportGamesCollection.GameLogic.Running;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Common;
using SportGamesCollection.UI.GameUI.VerticalJump;
using UnityEngine;
using UnityEngine.Serialization;
using VALTERO.Logging;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.HighJump {
    /// <summary>
    /// High Jump discipline jumping UI controller.
    /// </summary>
    public class HighJumpJumpingUIController : MonoBehaviour {
        private static ILogContext Log = new LogContext("HighJumpJumpingUIController");

        /// <summary>
        /// Centimetres added to the base height for a Perfect, Good or Okay answer to each of the
        /// three slow-motion prompts, so three perfect answers add at most 6 cm.
        /// </summary>
        private const float PerfectPressHeightBonus = 2f;
        private const float GoodPressHeightBonus = 1f;
        private const float OkayPressHeightBonus = .5f;

        /// <summary>
        /// Action ids for the four prompt directions, looked up by variant while a prompt runs.
        /// </summary>
        [Serializable]
        public struct QTEActions {
            #pragma warning disable 0649
            [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))] public int ActionQTEUp, ActionQTERight, ActionQTEDown, ActionQTELeft;
            #pragma warning restore 0649

            /// <summary>
            /// Any value outside the four defined variants throws rather than returning some
            /// default action id.
            /// </summary>
            public int GetActionForQTEVariant(HighJumpJumpQualityQTEUIController.Variant variant) {
                switch (variant) {
                    case HighJumpJumpQualityQTEUIController.Variant.Up: return ActionQTEUp;
                    case HighJumpJumpQualityQTEUIController.Variant.Down: return ActionQTEDown;
                    case HighJumpJumpQualityQTEUIController.Variant.Left: return ActionQTELeft;
                    case HighJumpJumpQualityQTEUIController.Variant.Right: return ActionQTERight;
                    default: throw new IndexOutOfRangeException($"Does not support variant {variant}");
                }
            }
        }

        /// <summary>
        /// Show toggles the run-up, QTE and jump cameras in pairs so that one of them is active at
        /// each stage of the attempt.
        /// </summary>
        public CinemachineVirtualCamera IdleCamera, CharacterRunupCamera, JumpCamera, JumpQTECamera;

        public VerticalJumpInrunUIController InrunUI;
        public VerticalJumpGeneralUIController GeneralUI;
        public VerticalJumpChooseHeightUIController ChooseHeightUI;
        public FoulShoutUIController FoulShoutUI;
        /// <summary>
        /// QTEJump prompts the take-off press; head, hips and legs prompt the three slow-motion
        /// presses, always in that order.
        /// </summary>
        public HighJumpJumpQualityQTEUIController QTEHead, QTEHips, QTELegs, QTEJump;

        public RatingCommentUIController RatingCommentPerfect, RatingCommentGood, RatingCommentOkay, RatingCommentBad;

        /// <summary>
        /// Parent of the active athlete; moving and turning it along InrunLane moves the character.
        /// </summary>
        public Transform AthleteCarriage;
        public RunningLane InrunLane;
        /// <summary>
        /// Distance along the lane over which button mashing builds speed; once the carriage
        /// reaches it the speed is locked.
        /// </summary>
        public float InrunAccelerationSegmentLength;

        public GameObject BarAnchor;

        /// <summary>
        /// Indexed by player.Index in Show; that entry is reparented to AthleteCarriage and
        /// activated for the attempt.
        /// </summary>
        [HideInInspector]
        public GameObject[] Athletes;

        /// <summary>
        /// Lane distances bounding the take-off window: a press counts only while the carriage is
        /// between them, and the timing fill peaks at their midpoint.
        /// </summary>
        public float JumpOffBegin, JumpOffEnd;

        /// <summary>
        /// ActionAccelerate is mashed during the run-up; ActionJumpUp is the single take-off press.
        /// </summary>
        [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
        public int ActionAccelerate;

        [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
        public int ActionJumpUp;

        public QTEActions QTEActionDefinitions;

        /// <summary>
        /// With these defaults the required speed runs from 8 at the lowest achievable bar to 9 at
        /// the highest. The four press times are compared with a prompt's timing offset, which is a
        /// fraction of the target press time, so 0.02 means within 2% of it.
        /// </summary>
        [FormerlySerializedAs("TweaksForThrowing")]
        public JumpTweaks TweaksForJumping = new JumpTweaks() {
            BaseVelocity = 20f,
            ButtomMashIntensityScale = 20f,
            ExpectedButtonFrequency = 10f,
            RunVelocityContribution = 1.1f,
            VelocityRunupFactor = 2.2f,
            RequiredVelocityForMinHeight = 8f,
            RequiredVelocityForMaxHeight = 9f,

            PerfectPressTime = .02f,
            GoodPressTime = .05f,
            OkayPressTime = .08f,
            MaxPressTime = .1f,
        };

        [Serializable]
        public struct JumpTweaks {
            /// <summary>
            /// VelocityRunupFactor scales mash intensity into speed; the two mash fields configure
            /// the ButtonSmashing puzzle.
            /// </summary>
            public float VelocityRunupFactor, ExpectedButtonFrequency, ButtomMashIntensityScale;
            [FormerlySerializedAs("BaseThrowVelocity")] public float BaseVelocity;
            public float RunVelocityContribution;
            public float RequiredVelocityForMinHeight, RequiredVelocityForMaxHeight;
            public float PerfectPressTime, GoodPressTime, OkayPressTime, MaxPressTime;
        }

        /// <summary>
        /// Its Update integrates intensity times tick times factor, so the run-up speed only grows
        /// while intensity is positive and never decays here. Example: intensity 1 over 0.5 s of
        /// ticks with factor 2.2 adds 1.1.
        /// </summary>
        private class VelocityComputator : ButtonSmashing.IDependable {
            private double velocity = 0;
            private readonly double factor;

            public VelocityComputator(double factor) {
                this.factor = factor;
            }

            public float Velocity => (float)velocity;

            public void Update(double tick, ButtonSmashing.State state) {
                velocity += state.Intensity * tick * factor;
            }
        }

        /// <summary>
        /// The bar stays hidden until an attempt has placed it at the chosen height.
        /// </summary>
        private void Awake() {
            BarAnchor.SetActive(false);
        }

        /// <summary>
        /// Writes the outcome to result.HeightInCentimeters, the chosen bar height when cleared and
        /// 0 otherwise, and records the chosen height on the player before the run starts.
        /// </summary>
        public IEnumerator Show(GameLogicModeHighJump gameLogic, GameLogicModeVerticalJump.VerticalJumpPlayerState player, GameLogicModeVerticalJump.JumpResult result, DisciplineUIController uiController) {
            VerticalJumpChooseHeightUIController.Result chosenHeight = new VerticalJumpChooseHeightUIController.Result();
            // Pausing is blocked only while the height picker is open.
            uiController.IsPauseBlocked = true;
            yield return ChooseHeightUI.Show(player.Description, player.BestAttempt, Mathf.Max(player.BestAttempt, gameLogic.MinAchievableHeight), gameLogic.MaxAchievableHeight, 2, chosenHeight);
            uiController.IsPauseBlocked = false;

            player.LargestAttemptedHeightInCentimeters = chosenHeight.HeightInCentimeters;
            // Centimetres become units, so a 200 cm bar sits 2 units above the anchor's parent.
            BarAnchor.transform.localPosition = Vector3.up * (chosenHeight.HeightInCentimeters / 100f);

            //get the character for this player and put it in position
            GameObject playerCharacter = Athletes[player.Index];
            playerCharacter.transform.parent = AthleteCarriage;
            playerCharacter.transform.localPosition = Vector3.zero;
            playerCharacter.transform.localRotation = Quaternion.identity;

            yield return ScreenFader.WaitForFadeOut("Fade");

            // The character and bar are switched on only after the first fade completes, having
            // been positioned beforehand.
            playerCharacter.SetActive(true);
            BarAnchor.SetActive(true);

            //get animation controller and bring character to a start
            Animator playerAnimator = playerCharacter.GetComponent<Animator>();
            Animator barAnimator = BarAnchor.GetComponentInChildren<Animator>();
            // The bar animator takes centimetres, while the athlete's animator later receives
            // metres.
            barAnimator.SetFloat("Height", chosenHeight.HeightInCentimeters);

            AthleteCarriage.position = InrunLane.LookupPosition(0f);
            AthleteCarriage.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(0f));

            Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

            CharacterRunupCamera.gameObject.SetActive(true);
            JumpCamera.gameObject.SetActive(false);

            yield return ScreenFader.WaitForFadeIn("Fade");

            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, chosenHeight.HeightInCentimeters);
            GeneralUI.Show();

            InrunUI.Show();
            InrunUI.BeginButtonSmashing();

            // Example with an achievable range of 150 to 250 cm: a 200 cm bar gives 0.5, so
            // requiredVelocity is 8.5 with the default tweaks. Mathf.Lerp clamps its factor, so
            // the result stays between the two required speeds.
            float chosenHeightNormalized = (chosenHeight.HeightInCentimeters - (float)gameLogic.MinAchievableHeight) / (gameLogic.MaxAchievableHeight - (float)gameLogic.MinAchievableHeight);
            float requiredVelocity = Mathf.Lerp(
                TweaksForJumping.RequiredVelocityForMinHeight,
                TweaksForJumping.RequiredVelocityForMaxHeight,
                chosenHeightNormalized);
            Log.I("nHeight={0:P}, reqV={1:F1}mps", chosenHeightNormalized, requiredVelocity);

            // d is the carriage's distance along the lane; jumpOffPoint records where in the
            // take-off window the press happened, 0 at JumpOffBegin and 1 at JumpOffEnd.
            float totalInrunDistance = InrunLane.Length;
            float d = 0, jumpOffPoint = 0f;
            bool didJumpOff = false;

            // A new puzzle per attempt, so no mash history carries over from an earlier jumper.
            ButtonSmashing puzzle = new ButtonSmashing(new ButtonSmashing.Configuration {
                ExpectedRequency = TweaksForJumping.ExpectedButtonFrequency,
                IntensityScale = TweaksForJumping.ButtomMashIntensityScale,
                TickLength = 500e-6,
                FrequencyPullUpDeclineFactor = 1.0,
                FrequencySmoothingChangeFactor = 1.0,
            });
            VelocityComputator velocityComputator = new VelocityComputator(TweaksForJumping.VelocityRunupFactor);

            //wait until the player starts to accelerate
            while (!rewiredPlayer.GetButtonDown(ActionAccelerate))
                yield return null;

            //the first button press does not count, so reset the calculation afterwards
            puzzle.RegisterPress();

            // The run animation starts on the first accelerate press, and that press is also fed
            // to the puzzle.
            playerAnimator.SetTrigger("Run");

            // Loops until d reaches the segment length; d is capped there, so the loop ends
            // exactly on the boundary, and with zero speed the carriage stays put while presses
            // are awaited.
            while (d < InrunAccelerationSegmentLength) {
                //register not only the start button, but also others
                if (rewiredPlayer.GetButtonDown(ActionAccelerate))
                    puzzle.RegisterPress();

                // The velocity computator handed in here is the only object whose Update changes
                // the run-up speed.
                puzzle.Update(new ButtonSmashing.TickInput {
                    DeltaTime = Time.deltaTime,
                    Dependable = velocityComputator,
                });

                //basic movement
                d = Mathf.Min(InrunAccelerationSegmentLength, d + Time.deltaTime * velocityComputator.Velocity);
                // Position and facing both come from the lane at distance d, so the carriage
                // follows the lane's shape.
                AthleteCarriage.position = InrunLane.LookupPosition(d);
                AthleteCarriage.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));
                // The inrun UI compares the live speed with the target derived from the chosen
                // height.
                InrunUI.UpdateVelocity(velocityComputator.Velocity, requiredVelocity);

                playerAnimator.SetFloat("Velocity", velocityComputator.Velocity);

                yield return null;
            }

            // From here the speed is fixed: no more accelerate presses are read and the computator
            // is never updated again.
            InrunUI.LockSpeed();
            Log.I("Velocity: {0}", velocityComputator.Velocity);

            //if the throwing velocity is being met very closely, reward the player with "Small rating comments" stuff
            {
                // Uses the same formula as the final result to rate the locked speed. Example for
                // a 200 cm bar: Perfect needs a base of 198.5 cm, an achievedVelocityFactor of at
                // least 0.4625, or at least 99.25% of requiredVelocity. Good needs 197 cm (factor
                // 0.425) and Okay 194 cm (factor 0.35). This baseHeight is scoped to the braces
                // and not reused.
                ComputeBaseHeight(requiredVelocity, velocityComputator.Velocity, chosenHeight.HeightInCentimeters, out var baseHeight, out var _);
                if ((baseHeight + 1.5f) >= chosenHeight.HeightInCentimeters)
                    RatingCommentPerfect.Show();
                else if ((baseHeight + 3f) >= chosenHeight.HeightInCentimeters)
                    RatingCommentGood.Show();
                else if ((baseHeight + 6f) >= chosenHeight.HeightInCentimeters)
                    RatingCommentOkay.Show();
                else
                    RatingCommentBad.Show();
            }

            //puzzle is done, time to jump off the ending of the platform
            QTEJump.Show(HighJumpJumpQualityQTEUIController.Variant.Down);
            {
                // The fill rises from 0 at the end of the acceleration segment to 1 at the
                // window's midpoint, then falls to 0 at JumpOffEnd. Example with segment 20 and
                // window 24 to 28: d = 23 and d = 27 both give 0.5. Between JumpOffBegin and the
                // midpoint the second formula exceeds 1 and is clamped to 1.
                float jumpOffCenter = (JumpOffBegin + JumpOffEnd) / 2f;

                // Moves on at the locked speed until the carriage passes JumpOffEnd or jump is
                // pressed; a press anywhere, even before JumpOffBegin, ends the loop.
                while (d < JumpOffEnd) {
                    d = Mathf.Min(totalInrunDistance, d + Time.deltaTime * velocityComputator.Velocity);
                    if (!didJumpOff) {
                        // Negative before the window and above 1 after it; the value held at the
                        // moment of the press decides whether the jump counts.
                        jumpOffPoint = (d - JumpOffBegin) / (JumpOffEnd - JumpOffBegin);

                        float percentage = d <= JumpOffBegin
                            ? ((d - InrunAccelerationSegmentLength) / (jumpOffCenter - InrunAccelerationSegmentLength))
                            : (1f - ((d - jumpOffCenter) / (JumpOffEnd - jumpOffCenter)));
                        QTEJump.UpdateTiming(Mathf.Clamp01(percentage));

                        if (rewiredPlayer.GetButtonDown(ActionJumpUp)) {
                            // The prompt closes as a success on any press; whether it fell inside
                            // the window is checked after the loop.
                            QTEJump.Hide(foul: false);
                            didJumpOff = true;
                            break;
                        }
                    }

                    AthleteCarriage.position = InrunLane.LookupPosition(d);
                    AthleteCarriage.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));

                    yield return null;
                }

                // Reaching JumpOffEnd without a press closes the prompt as a foul.
                if (!didJumpOff)
                    QTEJump.Hide(foul: true);
            }

            // The scoring branch below runs only when jump was pressed with jumpOffPoint between 0
            // and 1, that is while d lay inside the window; every other case takes the foul
            // branch.
            InrunUI.Hide();

            //if the player managed to jump off the end of the platform (with a margin of error) then they can get points
            if (didJumpOff && jumpOffPoint >= 0f && jumpOffPoint <= 1f) {
                //calculate base height by the velocity
                ComputeBaseHeight(requiredVelocity, velocityComputator.Velocity, chosenHeight.HeightInCentimeters, out float baseHeight, out float achievedVelocityFactor);
                Log.I("AchvVf={0:P} bH={1}cm", achievedVelocityFactor, baseHeight);

                //switch to QTE camera
                playerAnimator.SetFloat("Height", baseHeight / 100f);

                // The athlete animator gets the base height in metres before any bonus;
                // responseAction updates it after each prompt.
                playerAnimator.SetTrigger("Jump");
                playerAnimator.SetFloat("Velocity", 0f);

                JumpQTECamera.gameObject.SetActive(true);
                CharacterRunupCamera.gameObject.SetActive(false);

                // Slow motion at 1/40 speed: the scaled 0.1 s wait below lasts about 4 real
                // seconds, while the prompts themselves count unscaled time.
                Time.timeScale = .025f;

                // Scaled time, used later to enforce at least 0.25 scaled seconds of slow motion.
                float timeBeforeQTE = Time.time;

                yield return new WaitForSeconds(.1f);

                // The closure changes the local baseHeight, and the final comparison with the bar
                // reads that same variable, so each prompt's bonus carries into the result. rt is
                // the timing offset fraction from SingleQTe. Example: 0.03 passes Good (0.05) but
                // not Perfect (0.02) and adds 1 cm.
                Action<float> responseAction = rt => {
                    if (rt <= TweaksForJumping.PerfectPressTime) {
                        baseHeight += PerfectPressHeightBonus;
                        RatingCommentPerfect.Show();
                    }
                    else if (rt <= TweaksForJumping.GoodPressTime) {
                        baseHeight += GoodPressHeightBonus;
                        RatingCommentGood.Show();
                    }
                    else if (rt <= TweaksForJumping.OkayPressTime) {
                        baseHeight += OkayPressHeightBonus;
                        RatingCommentOkay.Show();
                    }
                    else {
                        RatingCommentBad.Show();
                    }

                    playerAnimator.SetFloat("Height", baseHeight / 100f);
                    Log.I("RT={0} AchvVf={1:P} bH={2}cm", rt, achievedVelocityFactor, baseHeight);
                };

                //switch the time expectation depending on the difficulty of the jump chosen
                float baseQTEPressTimeForDifficulty = Mathf.Lerp(1.2f, .6f, chosenHeightNormalized);

                //the individual QTE turns
                var maxOffsetPercentage = TweaksForJumping.MaxPressTime;
                {
                    // Yielding each prompt's coroutine runs it to completion, so head, hips and
                    // legs happen strictly one after another.
                    var qteVariant = ChooseRandomQTEVariant();
                    yield return new SingleQTe(maxOffsetPercentage, baseQTEPressTimeForDifficulty + Random.Range(0f, .3f))
                        .Run(rewiredPlayer, QTEHead, qteVariant, QTEActionDefinitions, responseAction);
                }

                // Realtime waits keep these gaps at 0.25 real seconds despite the slowed time
                // scale.
                yield return new WaitForSecondsRealtime(.25f);

                {
                    var qteVariant = ChooseRandomQTEVariant();
                    yield return new SingleQTe(maxOffsetPercentage, baseQTEPressTimeForDifficulty + Random.Range(0f, .2f))
                        .Run(rewiredPlayer, QTEHips, qteVariant, QTEActionDefinitions, responseAction);
                }

                yield return new WaitForSecondsRealtime(.25f);

                {
                    HighJumpJumpQualityQTEUIController.Variant qteVariant = ChooseRandomQTEVariant();
                    yield return new SingleQTe(maxOffsetPercentage, baseQTEPressTimeForDifficulty + Random.Range(0f, .1f))
                        .Run(rewiredPlayer, QTELegs, qteVariant, QTEActionDefinitions, responseAction);
                }
                yield return new WaitForSecondsRealtime(.25f);

                JumpCamera.gameObject.SetActive(true);
                JumpQTECamera.gameObject.SetActive(false);

                //if the QTE process has taken less time than a game would reasonably require (1/4 second), let's wait it out
                float qteTimeTaken = Time.time - timeBeforeQTE;
                // Example: if the prompts took only 0.1 scaled seconds, this waits another 0.15
                // scaled seconds, about 6 real seconds at time scale 0.025.
                if (qteTimeTaken < .25f)
                    yield return new WaitForSeconds(.25f - qteTimeTaken);

                // At 1/20 speed each 0.125 s wait below takes about 2.5 real seconds.
                Time.timeScale = .05f;

                GeneralUI.Hide();

                //now compute the final result
                float heightDifference = baseHeight - chosenHeight.HeightInCentimeters;

                // Bands for a 200 cm bar: below 199 is a miss, 199 up to 200 a near miss, 200 up
                // to 202 a near clear, 202 and above perfect. Only the last two count as cleared,
                // and only the two near cases wait an extra 2 real seconds for the bar to settle.
                bool needToWaitForSettle = false;

                // Miss and Perfect trigger the bar at once; the near cases first wait 0.125 scaled
                // seconds.
                if (heightDifference < -1f) {
                    //you've basically missed the jump altogether – it's a miss
                    barAnimator.SetTrigger("Miss");
                    yield return new WaitForSeconds(.125f);
                }
                else if (heightDifference < 0f) {
                    //you've not missed the jump entirely – but wasn't close either
                    yield return new WaitForSeconds(.125f);
                    barAnimator.SetTrigger("NearMiss");
                    needToWaitForSettle = true;
                }
                else if (heightDifference < 2f) {
                    //you've just barely cleared the jump – good job
                    yield return new WaitForSeconds(.125f);
                    barAnimator.SetTrigger("NearClear");
                    needToWaitForSettle = true;
                }
                else {
                    //you've cleared the jump well! great job
                    barAnimator.SetTrigger("Perfect");
                }

                // Each of these loops holds while time scale is zero, so the next wait and the
                // return to normal speed happen only once time runs again.
                while (Time.timeScale == 0f)
                    yield return null;

                yield return new WaitForSeconds(.25f);

                while (Time.timeScale == 0f)
                    yield return null;

                // Back to normal speed; of the waits that follow, only the settle wait uses real
                // time.
                Time.timeScale = 1f;

                yield return new WaitForSeconds(1.5f);

                while (Time.timeScale == 0f)
                    yield return null;

                if (needToWaitForSettle)
                    yield return new WaitForSecondsRealtime(2f);

                while (Time.timeScale == 0f)
                    yield return null;

                CharacterRunupCamera.gameObject.SetActive(true);
                JumpCamera.gameObject.SetActive(false);

                // A clear records the chosen bar height, not the higher computed height.
                if (heightDifference >= 0f) {
                    result.HeightInCentimeters = chosenHeight.HeightInCentimeters;
                    Audio.CrowdNoise.Instance.TriggerCheer();

                    // The achievement needs a cleared height at or above the unlocker's record
                    // threshold in a single-player session.
                    SGAchievementUnlocker commonAchievementUnlocker = CommonAchievementUnlocker.Instance as SGAchievementUnlocker;
                    if (result.HeightInCentimeters >= commonAchievementUnlocker.SG_HighJumpRecordCentimeters && PersistentApplicationManager.Instance.IsSingleplayer) {
                        VALTERO.Achievements.Achievement achievement = commonAchievementUnlocker.SG_HighJumpRecord;
                        VALTERO.Achievements.Achievements.Instance.Unlock(achievement);
                    }
                }
                else {
                    // A failed clear scores 0 and waits 2 real seconds before the 2-second wait
                    // both outcomes share.
                    result.HeightInCentimeters = 0;
                    FoulShoutUI.Show();
                    Audio.CrowdNoise.Instance.TriggerFrown();
                    playerAnimator.SetTrigger("Foul");
                    yield return new WaitForSecondsRealtime(2f);
                }

                yield return new WaitForSecondsRealtime(2f);

                while (Time.timeScale == 0f)
                    yield return null;
            }
            else {
                // Reached when jump was never pressed or was pressed outside the window.
                result.HeightInCentimeters = 0;
                FoulShoutUI.Show();
                Audio.CrowdNoise.Instance.TriggerFrown();
                playerAnimator.SetTrigger("Foul");

                //decelerate the character slowly
                float distanceSoFar = d;
                // Speed falls linearly with distance, from the locked speed at the foul point to 0
                // at the lane's end; the loop stops at the lane end or after 4 scaled seconds, and
                // d < totalInrunDistance keeps the divisor above zero. Example: foul at 28 on a
                // lane 38 long at speed 8 gives speed 4 at 33.
                const float decelerationDuration = 4f;
                for (float t = 0; d < totalInrunDistance && t < decelerationDuration;) {
                    float slowedDownVelocity = Mathf.Lerp(velocityComputator.Velocity, 0f, (d - distanceSoFar) / (totalInrunDistance - distanceSoFar));

                    d = Mathf.Min(totalInrunDistance, d + Time.deltaTime * slowedDownVelocity);
                    AthleteCarriage.position = InrunLane.LookupPosition(d);
                    AthleteCarriage.rotation = Quaternion.LookRotation(InrunLane.LookupDirection(d));

                    playerAnimator.SetFloat("Velocity", slowedDownVelocity);
                    t += Time.deltaTime;
                    yield return null;
                }
            }

            // Both branches end here: fade out, hide the run-up camera, athlete and bar, then fade
            // back in; the character stays parented to AthleteCarriage.
            yield return ScreenFader.WaitForFadeOut("Fade");

            while (Time.timeScale == 0f)
                yield return null;

            CharacterRunupCamera.gameObject.SetActive(false);
            playerCharacter.SetActive(false);

            BarAnchor.SetActive(false);

            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        /// <summary>
        /// Maps a speed within 10% either side of requiredVelocity onto a height within 10% either
        /// side of the bar, clamped at both ends. Example: required 8.5 with a 200 cm bar: 7.65 or
        /// less gives 180 cm, 8.5 gives 200 cm, 8.93 about 210 cm, and 9.35 or more 220 cm.
        /// </summary>
        private static void ComputeBaseHeight(float requiredVelocity, float velocity, float chosenHeight, out float baseHeight, out float achievedVelocityFactor) {
            achievedVelocityFactor = Mathf.Clamp01(Mathf.InverseLerp(requiredVelocity * .9f, requiredVelocity * 1.1f, velocity));
            baseHeight = Mathf.Lerp(chosenHeight * .9f, chosenHeight * 1.1f, achievedVelocityFactor);
        }

        /// <summary>
        /// One timed directional prompt: the right moment is when the fill reaches 1, after
        /// pressTime real seconds. The callback receives the absolute fill offset from 1, or
        /// maxPressTimeOffsetPercentage for a timeout, a wrong direction or a press outside
        /// tolerance.
        /// </summary>
        private class SingleQTe {
            private readonly float maxPressTimeOffsetPercentage, pressTime;

            public SingleQTe(float maxTimePressOffset, float pressTime) {
                this.maxPressTimeOffsetPercentage = maxTimePressOffset;
                this.pressTime = pressTime;
            }

            /// <summary>
            /// Every way out of the loop hides the prompt and calls reactTo exactly once.
            /// </summary>
            public IEnumerator Run(Player rewiredPlayer, HighJumpJumpQualityQTEUIController qteController, HighJumpJumpQualityQTEUIController.Variant correctVariant, QTEActions qteActions, Action<float> reactTo) {
                qteController.Show(correctVariant);

                float timeout = 0f, timingOffsetPercentage = 1f;
                bool timingLocked = false;
                while (!timingLocked) {
                    // Time accrues only while time scale is above zero, and as unscaled time, so
                    // slow motion does not stretch the prompt but a stopped time scale freezes it.
                    // Example: pressTime 0.9 with limit 0.1 times out once 0.99 s pass with no
                    // press.
                    if (Time.timeScale > 0f) {
                        timeout += Time.unscaledDeltaTime;
                        float qteCrosshairFill = timeout / pressTime;

                        //if you haven't guessed it yet throughout the indicated time range, it will end up in a foul.
                        if (qteCrosshairFill > (1f + maxPressTimeOffsetPercentage)) {
                            qteController.Hide(foul: true);
                            reactTo(maxPressTimeOffsetPercentage);
                            break;
                        }

                        if (!timingLocked) {
                            qteController.UpdateTiming(qteCrosshairFill);
                            // Directions are checked in the order Up, Down, Left, Right and the
                            // first pressed one decides, so a wrong direction earlier in that
                            // order wins over a correct one pressed in the same frame.
                            for (int j = 0; j < 4 && !timingLocked; j++) {
                                HighJumpJumpQualityQTEUIController.Variant pressedVariant = (HighJumpJumpQualityQTEUIController.Variant)j;
                                int pressedAction = qteActions.GetActionForQTEVariant(pressedVariant);
                                bool hasPressed = rewiredPlayer.GetButtonDown(pressedAction);
                                if (!hasPressed)
                                    continue;

                                if (pressedVariant == correctVariant) {
                                    timingLocked = true;
                                    // Example: pressTime 1 s and a press at 0.97 s give fill 0.97
                                    // and offset 0.03, which is passed on and rates Good; a press
                                    // at 0.85 s gives 0.15, which is reported as the 0.1 cap and
                                    // shown as a foul.
                                    timingOffsetPercentage = Mathf.Abs(1f - qteCrosshairFill);

                                    if (timingOffsetPercentage > maxPressTimeOffsetPercentage) {
                                        reactTo(maxPressTimeOffsetPercentage);
                                        qteController.Hide(foul: true);
                                    }
                                    else {
                                        reactTo(timingOffsetPercentage);
                                        qteController.Hide(foul: false);
                                    }

                                }
                                else {
                                    qteController.Hide(foul: true);
                                    reactTo(maxPressTimeOffsetPercentage);
                                    timingLocked = true;
                                }
                            }
                        }
                    }

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Simple function to randomly choose a variant of the quality timing puzzle.
        /// </summary>
        /// <returns> A random Variant.</returns>
        private static HighJumpJumpQualityQTEUIController.Variant ChooseRandomQTEVariant() {
            int chosenVariant = UnityEngine.Random.Range(0, 3);
            switch (chosenVariant) {
                case 0:
                    return HighJumpJumpQualityQTEUIController.Variant.Left;
                case 1:
                    return HighJumpJumpQualityQTEUIController.Variant.Up;
                case 2:
                    return HighJumpJumpQualityQTEUIController.Variant.Right;
                case 3:
                default:
                    return HighJumpJumpQualityQTEUIController.Variant.Down;
            }
        }

        /// <summary>
        /// Editor gizmos mark the take-off window on the lane: blue at JumpOffBegin, red at
        /// JumpOffEnd.
        /// </summary>
        private void OnDrawGizmos() {
            Vector3 begin = InrunLane.LookupPosition(JumpOffBegin);
            Vector3 end = InrunLane.LookupPosition(JumpOffEnd);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(begin, .25f);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(end, .25f);
        }
    }
}
