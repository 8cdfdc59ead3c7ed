/*
 * Runs one long-jump attempt as a single coroutine. A fade and camera setup come first. Then a
 * button-mashing run-up builds speed, a take-off point is picked on a moving marker, and an angle
 * is picked in slow motion. A ballistic flight is animated, and finally the score and foul
 * decision are shown on a frozen foot-plant view. The nested VelocityComputator turns mashing
 * intensity into run speed. BallisticCurve turns launch angle and speed into flight time, distance
 * and positions. The result object passed in is written with the final centimeters, and the caller
 * reads it after the coroutine ends.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Cinemachine;
using Rewired;
using SportGamesCollection.Audio;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Common;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

#pragma warning disable 649

namespace SportGamesCollection.UI.GameUI.LongJump
{
    public class LongJumpJumpingUIController : MonoBehaviour
    {
        /// <summary>
        /// Accumulates intensity × tick into a running total, so speed only grows by what the
        /// mashing puzzle reports. Velocity is then min + total × factor; for example, a total of
        /// 1.5 with factor 2.2 and min 0 gives 3.3.
        /// </summary>
        private class VelocityComputator : ButtonSmashing.IDependable
        {
            private double velocity;
            private readonly double factor;
            private readonly double min;


            public VelocityComputator(double factor, double min)
            {
                this.factor = factor;
                this.min = min;
            }

            public float Velocity
            {
                get { return (float) (min + velocity * factor); }
            }


            public void Update(double tick, ButtonSmashing.State state)
            {
                velocity += state.Intensity * tick;
            }
        }

        /// <summary>
        /// Projectile motion without drag in a vertical plane. The angle is in radians, the initial
        /// height is verticalOffset, and gravity is 9.81.
        /// </summary>
        private class BallisticCurve
        {
            private readonly float angle;
            private readonly float velocity;
            private readonly float verticalOffset;
            private readonly float timeOfFlight;
            private readonly float finalDistance;

            private const float G = 9.81f;


            public BallisticCurve(float angle, float velocity, float verticalOffset)
            {
                this.angle = angle;
                this.velocity = velocity;
                this.verticalOffset = verticalOffset;
                // Positive root of y(t) = 0 for y = v·sinθ·t − g/2·t² + h. With h = 0 it reduces
                // to 2·v·sinθ/g; for example, v = 20 at 45° gives about 2.883 s.
                this.timeOfFlight =
                    (Mathf.Sqrt(2 * G * verticalOffset + Mathf.Sin(angle) * Mathf.Sin(angle) * velocity * velocity) +
                     Mathf.Sin(angle) * velocity) / G;

                // Horizontal position at landing, v·cosθ·T, which is v²·sin2θ/g when h is 0. For v
                // = 20 at 45° this is about 40.77 m.
                finalDistance = Evaluate(timeOfFlight).x;
            }

            public Vector2 Evaluate(float t)
            {
                return new Vector2(
                    velocity * t * Mathf.Cos(angle),
                    velocity * t * Mathf.Sin(angle) - G / 2 * t * t + verticalOffset
                );
            }

            /// <summary>
            /// Derivative of Evaluate with respect to t, i.e. the velocity vector at time t.
            /// </summary>
            public Vector2 Tangent(float t)
            {
                return new Vector2(
                    Mathf.Cos(angle) * velocity,
                    Mathf.Sin(angle) * velocity - G * t
                );
            }


            public float TimeOfFlight
            {
                get { return timeOfFlight; }
            }

            public float FinalDistance
            {
                get { return finalDistance; }
            }
        }

        /// <summary>
        /// Inspector-tunable values. The run-up factor and minimum feed VelocityComputator, and the
        /// button frequency and intensity scale configure ButtonSmashing. BaseVelocity and
        /// RunVelocityContribution form the launch speed, and JumpAnimationDuration scales the
        /// flight animation.
        /// </summary>
        [Serializable]
        public struct JumpTweaks
        {
            public float VelocityRunupFactor;
            public float VelocityRunupMinimum;
            public float ExpectedButtonFrequency;
            public float ButtomMashIntensityScale;

            [FormerlySerializedAs("BaseThrowVelocity")]
            public float BaseVelocity;

            public float RunVelocityContribution;
            public float JumpAnimationDuration;
        }


        public GameObject RunUpStartAnchor;
        public GameObject ThrowPointChoiceStartAnchor;
        public GameObject ThrowAnchor;
        public CinemachineVirtualCamera CharacterRunupCamera;
        public CinemachineVirtualCamera FootPlantCamera;
        public LongJumpInrunUIController InrunUI;
        public LongJumpJumpAngleChoiceUIController AngleChoiceUI;
        public LongJumpJumpPointChoiceUIController JumpPointChoiceUI;
        public LongJumpScoringUIController ScoringUI;

        public LongJumpGeneralUIController GeneralUI;

        public FoulShoutUIController FoulShoutUI;
        public RatingCommentUIController CorrectShoutUI;

        public RatingCommentUIController PerfectRating;
        public RatingCommentUIController GoodRating;
        public RatingCommentUIController OkRating;
        public RatingCommentUIController PoorRating;

        /// <summary>
        /// Filled by LongJumpUIController.InitPlayer and indexed here by player.Index; all start
        /// inactive.
        /// </summary>
        [HideInInspector] public GameObject[] Athletes;

        /// <summary>
        /// Gauge endpoints in degrees before the launch-angle scaling applied when the curve is
        /// built.
        /// </summary>
        public float MinThrowAngleToChoose = 10;
        public float MaxThrowAngleToChoose = 80;

        [Tooltip(
            "How many percent of the angle meter are filled per meter of distance traveled by the character (e.g. 0.5 = 2m for 100%)")]
        public float AngleChoicePercentPerMeter = 0.5f;

        [FormerlySerializedAs("TweaksForThrowing")]
        public JumpTweaks TweaksForJumping = new JumpTweaks()
        {
            BaseVelocity = 20,
            ButtomMashIntensityScale = 20,
            ExpectedButtonFrequency = 10,
            RunVelocityContribution = 1.1f,
            VelocityRunupFactor = 2.2f,
            JumpAnimationDuration = 2f,
            VelocityRunupMinimum = 0,
        };


        void Awake()
        {
        }

        /// <summary>
        /// Every pause is either a yielded frame or a fader or timer wait, so the caller must run
        /// this as a coroutine and wait for it to end before reading result.
        /// </summary>
        public IEnumerator Show(GameLogicModeLongJump gameLogic, GameLogicModeLongJump.LongJumpPlayerState player,
            GameLogicModeLongJump.JumpResult result)
        {
            yield return ScreenFader.WaitForFadeOut("Fade");

            GameObject playerCharacter = Athletes[player.Index];
            playerCharacter.SetActive(true);
            Animator playerAnimator = playerCharacter.GetComponent<Animator>();
            playerCharacter.transform.position = RunUpStartAnchor.transform.position;

            Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

            CharacterRunupCamera.Follow = playerCharacter.transform;
            CharacterRunupCamera.LookAt = playerCharacter.transform;
            CharacterRunupCamera.gameObject.SetActive(true);

            yield return ScreenFader.WaitForFadeIn("Fade");

            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.attempts);

            GeneralUI.Show();
            InrunUI.Show();
            InrunUI.BeginButtonSmashing();
            result.DistanceInCentimeters = 100;
            float runinPhaseDistance =
                Vector3.Distance(RunUpStartAnchor.transform.position, ThrowPointChoiceStartAnchor.transform.position);
            Vector3 throwAnchorPosition = ThrowAnchor.transform.position;
            float throwPhaseDistance =
                Vector3.Distance(ThrowPointChoiceStartAnchor.transform.position, throwAnchorPosition);

            // Distance covered in the current phase; it is reset to 0 before the take-off-point
            // phase.
            float d = 0;

            ButtonSmashing puzzle = new ButtonSmashing(new ButtonSmashing.Configuration()
            {
                ExpectedRequency = TweaksForJumping.ExpectedButtonFrequency,
                IntensityScale = TweaksForJumping.ButtomMashIntensityScale,
                TickLength = 0.0005,
                FrequencyPullUpDeclineFactor = 1d,
                FrequencySmoothingChangeFactor = 1d,
            });


            VelocityComputator velocityComputator =
                new VelocityComputator(TweaksForJumping.VelocityRunupFactor, TweaksForJumping.VelocityRunupMinimum);

            // The run does not start until the first Accelerate press, and that press is counted
            // by the puzzle as well.
            while (!rewiredPlayer.GetButtonDown(RewiredConsts.Action.Accelerate))
            {
                yield return null;
            }

            puzzle.RegisterPress();

            playerAnimator.SetTrigger("Run");

            while (d < runinPhaseDistance)
            {
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.Accelerate))
                {
                    puzzle.RegisterPress();
                }

                puzzle.Update(new ButtonSmashing.TickInput()
                {
                    DeltaTime = Time.deltaTime,
                    Dependable = velocityComputator
                });


                // Clamped so the final lerp factor is exactly 1 and the character stops on
                // ThrowPointChoiceStartAnchor.
                d = Mathf.Min(runinPhaseDistance, d + Time.deltaTime * velocityComputator.Velocity);
                playerCharacter.transform.position = Vector3.Lerp(RunUpStartAnchor.transform.position,
                    ThrowPointChoiceStartAnchor.transform.position, d / runinPhaseDistance);
                InrunUI.UpdateVelocity(velocityComputator.Velocity - TweaksForJumping.VelocityRunupMinimum, 3.5f);
                playerAnimator.SetFloat("Velocity", velocityComputator.Velocity);
                yield return null;
            }

            // Speed gained above the minimum is divided by 3.5, the same divisor passed to the
            // inrun speed display. For example, 3.2 gives 0.914, which is a Good rating; over 0.95
            // is Perfect and 0.75 or less is Poor.
            float runingPuzzleRating = (velocityComputator.Velocity - TweaksForJumping.VelocityRunupMinimum) / 3.5f;

            if (runingPuzzleRating > 0.95f)
            {
                PerfectRating.Show();
            }
            else if (runingPuzzleRating > 0.85f)
            {
                GoodRating.Show();
            }
            else if (runingPuzzleRating > 0.75f)
            {
                OkRating.Show();
            }
            else
            {
                PoorRating.Show();
            }

            InrunUI.LockSpeed();
            // The valid take-off window spans 0.6 to 0.8 on the marker. Values past 0.8 are later
            // treated as a foul.
            float jumpOffPoint = 0;
            float furthestJumpOff = 0.8f;
            float jumpOffDistance = 0.2f;
            float nearestJumpOff = furthestJumpOff - jumpOffDistance;
            JumpPointChoiceUI.Show(nearestJumpOff, furthestJumpOff);

            d = 0;

            {
                float bonus = 0;
                // The marker advances at speed / phase distance per second while d advances at
                // speed, so the marker value equals d / throwPhaseDistance and tracks the
                // character's progress.
                float bonusIncrement = velocityComputator.Velocity / throwPhaseDistance;
                bool chosen = false;
                // The loop ends as soon as a choice is made, leaving d short of the full distance
                // so the angle phase can continue from there.
                while (d < throwPhaseDistance && !chosen)
                {
                    d = Mathf.Min(throwPhaseDistance, d + Time.deltaTime * velocityComputator.Velocity);

                    if (!chosen)
                    {
                        bonus = Mathf.Min(1.0f, bonus + Time.deltaTime * bonusIncrement);

                        JumpPointChoiceUI.UpdateChoice(bonus);
                        jumpOffPoint = bonus;

                        if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.QuickActionA))
                        {
                            JumpPointChoiceUI.Hide();
                            chosen = true;
                        }
                    }

                    playerCharacter.transform.position = Vector3.Lerp(ThrowPointChoiceStartAnchor.transform.position,
                        throwAnchorPosition, d / throwPhaseDistance);
                    yield return null;
                }

                // With no press the marker has reached the end, so jumpOffPoint becomes 1, which
                // is a foul. Otherwise, within 0.6–0.8, below 0.68 is Ok, below 0.76 is Good and
                // the rest is Perfect. Below 0.6 is rated Poor but is not a foul.
                if (!chosen)
                {
                    jumpOffPoint = 1;
                    JumpPointChoiceUI.Hide();
                    PoorRating.Show();
                }
                else if (jumpOffPoint > furthestJumpOff || jumpOffPoint < nearestJumpOff)
                {
                    PoorRating.Show();
                }
                else if (jumpOffPoint < nearestJumpOff + jumpOffDistance * 0.4f)
                {
                    OkRating.Show();
                }
                else if (jumpOffPoint < nearestJumpOff + jumpOffDistance * 0.8f)
                {
                    GoodRating.Show();
                }
                else
                {
                    PerfectRating.Show();
                }
            }

            AngleChoiceUI.Show();
            // Negative when taking off early. For example, 0.7 gives −0.1, which shortens the
            // remaining approach by 0.1 and moves the take-off anchor 0.1 back along the
            // character's forward direction.
            float jumpOffShift = jumpOffPoint - furthestJumpOff;
            throwPhaseDistance += jumpOffShift;
            throwAnchorPosition += playerCharacter.transform.forward * jumpOffShift;

            // Slow motion while the angle is chosen. Time.deltaTime is scaled too, so both the run
            // and the gauge slow down by the same factor.
            Time.timeScale = 0.05f;
            AngleChoiceUI.ThrowPointChosen();
            float chosenAngle = MinThrowAngleToChoose;
            {
                // The gauge fills with distance run, not with time. At 0.5 per meter, one meter
                // gives 0.5, which maps to 45° between 10 and 80. If d already meets the shortened
                // distance, this loop does not run and chosenAngle stays at MinThrowAngleToChoose.
                float angle = 0;
                bool chosen = false;

                while (d < throwPhaseDistance)
                {
                    float traveledThisTick = Time.deltaTime * velocityComputator.Velocity;
                    d = Mathf.Min(throwPhaseDistance, d + traveledThisTick);

                    if (!chosen)
                    {
                        angle = Mathf.Min(1.0f, angle + traveledThisTick * AngleChoicePercentPerMeter);
                        chosenAngle = Mathf.Lerp(MinThrowAngleToChoose, MaxThrowAngleToChoose, angle);

                        AngleChoiceUI.UpdateAngle(angle, chosenAngle);

                        if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.QuickActionA))
                        {
                            chosen = true;
                            Time.timeScale = 1.0f;
                        }
                    }


                    playerCharacter.transform.position = Vector3.Lerp(ThrowPointChoiceStartAnchor.transform.position,
                        throwAnchorPosition, d / throwPhaseDistance);
                    yield return null;
                }
            }


            // Restores normal speed even when no angle press happened before the approach ended.
            Time.timeScale = 1;
            playerAnimator.SetTrigger("Jump");
            playerAnimator.SetFloat("Velocity", 0);

            AngleChoiceUI.Hide();

            GeneralUI.Hide();

            Vector3 jumpDirection = ThrowAnchor.transform.forward;
            // The vertical flight offset is drawn at a quarter of its computed height, while the
            // horizontal offset is used at full scale.
            Vector3 jumpUp = ThrowAnchor.transform.up * 0.25f;
            Vector3 jumpStart = playerCharacter.transform.position;
            // Launch speed, for example 3 × 1.1 + 20 = 23.3.
            float finalVelocity =
                velocityComputator.Velocity * TweaksForJumping.RunVelocityContribution + TweaksForJumping.BaseVelocity;
            // The chosen angle is scaled by 2.0930233 before conversion, so 21.5 on the gauge
            // launches at 45°. The launch angle is held at 90° at most, so a steeper choice jumps
            // no distance instead of a negative one.
            BallisticCurve c = new BallisticCurve(Mathf.Deg2Rad * Mathf.Min(chosenAngle * 2.0930233f, 90f),
                finalVelocity,
                0.0f);

            float distanceFromJumpOff = c.FinalDistance;
            // An early take-off's negative shift is subtracted from the flight distance, so a
            // 40.77 m flight from 0.7 scores 40.67 m.
            float realDistance = distanceFromJumpOff + jumpOffShift;


            float time = c.TimeOfFlight;

            float t = 0;

            // Stretches the flight animation to fit the computed airtime. For example, 2 / 2.883 ≈
            // 0.694 plays the clip slower.
            float jumpAnimationSpeedMultiplicator = (TweaksForJumping.JumpAnimationDuration / time);
            playerAnimator.SetFloat("FlightPhaseSpeed", jumpAnimationSpeedMultiplicator);


            while (t < time)
            {
                // t is clamped to the flight time so the last frame places the character exactly
                // at the landing point.
                t = Mathf.Min(c.TimeOfFlight, t + Time.deltaTime);
                Vector2 offset = c.Evaluate(t);

                playerCharacter.transform.position = jumpStart + jumpDirection * offset.x + jumpUp * offset.y;
                yield return null;
            }

            // Rounded up to whole centimeters, e.g. 40.67 m gives 4067.
            yield return ScoringUI.Show(Mathf.CeilToInt(realDistance * 100));

            // Mathf.Lerp clamps its factor, so 9 m or more maps to 1, 4.5 m to 0 and 0 m to −1.
            CrowdNoise.Instance.TriggerRelative(Mathf.Lerp(-1f, 1f, realDistance / 9f));
            yield return new WaitForSeconds(2);
            yield return ScreenFader.WaitForFadeOut("Fade");
            CharacterRunupCamera.gameObject.SetActive(false);
            FootPlantCamera.gameObject.SetActive(true);

            // Freezes scaled time for the foot-plant view. From here on the waits use real time,
            // and the animator is advanced by hand.
            Time.timeScale = 0;

            playerAnimator.SetFloat("JumpPoseTime", 0.04f);
            playerAnimator.SetBool("ShowPose", true);
            // A manual 5-second step applies the pose even though the animator receives no scaled
            // time.
            playerAnimator.Update(5);

            // Placed relative to the shifted take-off anchor, so the foot-plant view shows where
            // the jump actually began.
            playerCharacter.transform.position = throwAnchorPosition + playerCharacter.transform.forward * (-0.4168f);

            yield return ScreenFader.WaitForFadeIn("Fade");


            // This covers both a late press and no press at all, since both leave jumpOffPoint
            // above 0.8. An early take-off is never a foul.
            if (jumpOffPoint > furthestJumpOff)
            {
                result.DistanceInCentimeters = 0;
                FoulShoutUI.Show();
                CrowdNoise.Instance.TriggerFrown();
            }
            else
            {
                CorrectShoutUI.Show();

                result.DistanceInCentimeters = Mathf.CeilToInt(realDistance * 100);
                int longJumpRecord = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker)
                    .SG_LongJumpRecordCentimeters;
                // The record value comes from the achievement unlocker; a distance equal to it
                // also unlocks, and only in single-player.
                if (result.DistanceInCentimeters >= longJumpRecord
                    && PersistentApplicationManager.Instance.IsSingleplayer)
                {
                    VALTERO.Achievements.Achievement longJumpRecordAchievement = (CommonAchievementUnlocker
                        .Instance as SGAchievementUnlocker).SG_LongJumpRecord;
                    VALTERO.Achievements.Achievements.Instance.Unlock(longJumpRecordAchievement);
                }
                    
            }

            // A copy is updated so the display includes this attempt while player.attempts itself
            // is left unchanged.
            int[] attempts = new int[player.attempts.Length];
            Array.Copy(player.attempts, attempts, attempts.Length);
            attempts[player.attemptIndex] = result.DistanceInCentimeters;
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, attempts);
            
            GeneralUI.Show();
            yield return new WaitForSecondsRealtime(1.5f);
            // Unfreezes time before the fade, which may depend on scaled time.
            Time.timeScale = 1.0f;
            yield return ScreenFader.WaitForFadeOut("Fade");

            FootPlantCamera.gameObject.SetActive(false);
            InrunUI.Hide();
            playerCharacter.SetActive(false);
            yield return ScreenFader.WaitForFadeIn("Fade");
        }
    }
}
