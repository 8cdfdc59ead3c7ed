/*
 * Plays one shot-put attempt for one player as a coroutine and writes its distance into the shared
 * ThrowResult. The run-up, angle choice and release timing all run in slow motion at a time scale
 * of 0.1. Button mashing through ButtonSmashing feeds a VelocityComputator, a sweeping angle is
 * locked with a button, and a timing slider decides whether the throw is a foul. Launch speed and
 * angle then build a BallisticCurve, which moves the ball and gives the distance. The general,
 * run-up, angle, timing and scoring panels are shown and hidden in that order, and Time.timeScale
 * is set back to 1 at the end.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Audio;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Common;
using UnityEngine;
using Cinemachine;
using Rewired;
using VALTERO.Achievements;

namespace SportGamesCollection.UI.GameUI.ShotPut
{ 
    public class ShotPutThrowingUIController : MonoBehaviour
    {
        /// <summary>
        /// The athlete is placed at this object's position when the attempt starts.
        /// </summary>
        public GameObject ThrowStartAnchor;
        /// <summary>
        /// This object's forward and up axes set the plane the ball flies in.
        /// </summary>
        public GameObject ThrowAnchor;
        public GameObject Ball;
        public Transform FoulPosition;
        public Transform ValidPosition;
        /// <summary>
        /// Moved each flight frame to the ball's position with its height zeroed, and the run-up
        /// camera follows and looks at it.
        /// </summary>
        public Transform GroundProjectedBallTarget;
        public Transform ShotPutStart;

        public CinemachineVirtualCamera CharacterRunupCamera;
        public CinemachineVirtualCamera CharacterFinishCamera;

        public ShotPutGeneralUIController GeneralUI;
        public ShotPutInrunUIController InrunUI;
        public ShotPutScoringUIController ScoringUI;
        public ShotPutAngleChoiceUIController AngleUI;
        public ShotPutTimingPuzzleUIController TimingPuzzleUI;
        public RatingCommentUIController PerfectRatingUI;

        public Animator ValidationAnimator;

        /// <summary>
        /// In degrees: the angle sweep moves between these two values, and the result is converted
        /// to radians for the curve.
        /// </summary>
        public float MinThrowAngleToChoose = 10.0f;
        public float MaxThrowAngleToChoose = 80.0f;

        /// <summary>
        /// VelocityRunupFactor scales the run-up build-up in VelocityComputator, and
        /// ExpectedButtonFrequency and ButtomMashIntensityScale go into the ButtonSmashing
        /// configuration. The launch speed is BaseThrowVelocity plus the run-up velocity times
        /// RunVelocityContribution.
        /// </summary>
        public ThrowTweaks TweaksForThrowing = new ThrowTweaks() {
            BaseThrowVelocity = 20.0f,
            ButtomMashIntensityScale = 20.0f,
            ExpectedButtonFrequency = 10,
            RunVelocityContribution = 1.1f,
            VelocityRunupFactor = 2.2f,
            MaxBonusVelocity = 3.0f
        };

        [System.Serializable]
        public struct ThrowTweaks
        {
            public float VelocityRunupFactor;
            public float ExpectedButtonFrequency;
            public float ButtomMashIntensityScale;
            public float BaseThrowVelocity;
            public float RunVelocityContribution;
            public float MaxBonusVelocity;
        }

        /// <summary>
        /// Indexed by the player's Index. The chosen athlete is turned on for the attempt and off
        /// at the end.
        /// </summary>
        public GameObject[] Athletes;

        private void Awake()
        {
            // The ball stays hidden until it appears in flight.
            Ball.SetActive(false);
        }
        public AudioSource ReleaseMaleSound;
        public AudioSource ReleaseFemaleSound;
        /// <summary>
        /// Turns button-mash intensity into a run-up velocity by adding intensity × tick × factor
        /// on each update. A new instance is made for each attempt, so it starts at zero.
        /// </summary>
        private class VelocityComputator : ButtonSmashing.IDependable
        {
            private double velocity;
            private readonly double factor;

            public VelocityComputator(double factor)
            {
                this.factor = factor;
            }

            public float Velocity => (float) velocity;

            public void Update(double tick, ButtonSmashing.State state)
            {
                this.velocity += state.Intensity * tick * factor;
            }
        }

        /// <summary>
        /// Projectile path with gravity 9.81 and no drag, with angle in radians. x runs along the
        /// throw and y points up, starting at y = verticalOffset and landing at y = 0.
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

                // The positive root of verticalOffset + v·sinθ·t − g·t²/2 = 0. For example, at
                // 45°, v = 20 and offset 2: v·sinθ ≈ 14.14 and sqrt(39.24 + 200) ≈ 15.47, so t ≈
                // 29.61 / 9.81 ≈ 3.02 s and the distance is about 14.14 × 3.02 ≈ 42.7 m.
                this.timeOfFlight = (Mathf.Sqrt(2.0f * G * verticalOffset + Mathf.Sin(angle) * Mathf.Sin(angle) * velocity * velocity) + Mathf.Sin(angle) * velocity) / G;

                this.finalDistance = this.Evaluate(this.timeOfFlight).x;
            }

            public Vector2 Evaluate(float t)
            {
                return new Vector2(velocity * t * Mathf.Cos(angle), velocity * t * Mathf.Sin(angle) - 0.5f * G * t * t + verticalOffset);
            }

            /// <summary>
            /// The velocity vector at time t, which is the derivative of Evaluate. It is used to
            /// point the ball along its path.
            /// </summary>
            public Vector2 Tangent(float t)
            {
                return new Vector2(Mathf.Cos(angle) * velocity, Mathf.Sin(angle) * velocity - G * t);
            }


            public float TimeOfFlight => timeOfFlight;
            public float FinalDistance => finalDistance;

        }

        public IEnumerator Show(GameLogicModeShotPut gameLogic,
            GameLogicModeShotPut.ShotPutPlayerState player,
            GameLogicModeShotPut.ThrowResult result)
        {
            // The athlete swap and the camera resets happen while the screen is faded out.
            yield return ScreenFader.WaitForFadeOut("Fade");

            this.Ball.SetActive(false);
            this.CharacterRunupCamera.gameObject.SetActive(false);
            this.CharacterFinishCamera.gameObject.SetActive(false);

            GameObject playerCharacter = Athletes[player.Index];
            playerCharacter.SetActive(true);

            yield return ScreenFader.WaitForFadeIn("Fade");

            // Phase lengths are counted in scaled time. At the 0.1 time scale used below, the 0.5
            // run-up lasts about five real seconds.
            float runinPhaseDistance = 0.50f;
            float runinPhaseEndDelay = 0.2f;
            float throwPhaseDistance = 0.50f;

            var puzzle = new ButtonSmashing(new ButtonSmashing.Configuration
            {
                ExpectedRequency = TweaksForThrowing.ExpectedButtonFrequency,
                IntensityScale = TweaksForThrowing.ButtomMashIntensityScale,
                TickLength = 0.50f / 10000.0,
                FrequencyPullUpDeclineFactor = 1,
                FrequencySmoothingChangeFactor = 1
            });

            var velocityComputator = new VelocityComputator(TweaksForThrowing.VelocityRunupFactor);

            Animator playerAnimator = playerCharacter.GetComponent<Animator>();
            playerCharacter.transform.position = ThrowStartAnchor.transform.position;
            Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.attempts);
            GeneralUI.Show();

            InrunUI.Show();
            // Shows an empty bar. The 12 matches the maxVelocity used during the run-up.
            InrunUI.UpdateVelocity(velocityComputator.Velocity, 12);
            // Overwritten with the computed distance after landing, and set to 0 on a foul.
            result.DistanceInCentimeters = 100;
            // The attempt starts only when the player presses ThrowStart, and there is no time
            // limit.
            while (!rewiredPlayer.GetButtonDown(RewiredConsts.Action.ThrowStart))
            {
                yield return null;
            }
            InrunUI.BeginButtonSmashing();

            Ball.GetComponentInChildren<SportGamesCollection.Character.Ball>(true).SetColor(player.Description.Flag);
            Animator ballAnimator = Ball.GetComponentInChildren<Animator>(true);

            playerAnimator.SetTrigger("Throw");

            // Slow motion for the run-up, angle and timing phases, which stays on until release.
            Time.timeScale = 0.1f;
            float t = 0.0f;
            float maxVelocity = 12.0f;
            bool playedPerfect = false;
            while (t < runinPhaseDistance)
            {
                // While the time scale is zero nothing moves forward, and this check also keeps
                // the division below from dividing by zero.
                if (Time.timeScale > 0)
                {
                    // Presses are only registered while the velocity is below maxVelocity.
                    if (velocityComputator.Velocity < maxVelocity && rewiredPlayer.GetButtonDown(RewiredConsts.Action.AccelerateThrow))
                    {
                        puzzle.RegisterPress();
                    }

                    // The perfect rating is shown at most once per attempt, as soon as the
                    // velocity reaches 12. The check after the loop catches a velocity that got
                    // there on the last tick.
                    if(!playedPerfect && velocityComputator.Velocity >= maxVelocity){
                        playedPerfect = true;
                        PerfectRatingUI.Show();
                    }
                    // Dividing by the time scale gives the unscaled frame time, so mashing is
                    // measured in real time despite the slow motion.
                    puzzle.Update(new ButtonSmashing.TickInput
                    {
                        DeltaTime = Time.deltaTime / Time.timeScale,
                        Dependable = velocityComputator
                    });

                    // t counts scaled time.
                    t += Time.deltaTime;

                    InrunUI.UpdateVelocity(velocityComputator.Velocity, maxVelocity);
                    yield return null;
                }
                else
                {
                    yield return null;
                }
            }

            if(!playedPerfect && velocityComputator.Velocity >= maxVelocity)
            {
                PerfectRatingUI.Show();
            }

            InrunUI.LockSpeed();

            Time.timeScale = 0.1f;
            // WaitForSeconds uses scaled time, so this 0.2 pause lasts about two real seconds at a
            // scale of 0.1.
            yield return new WaitForSeconds(runinPhaseEndDelay);
            InrunUI.Hide();

            float angle = 0.0f;
            float chosenAngle = this.MinThrowAngleToChoose;
            bool chosen = false;

            AngleUI.Show();
            AngleUI.UpdateAngle(angle, chosenAngle);
            yield return new WaitForSeconds(0.05f); 
            t = 0.0f;
            // angle moves at four times scaled time and t at twice scaled time. The needle
            // therefore reaches 1 just as the phase ends, after 0.25 scaled seconds, or about 2.5
            // real seconds.
            while (t < throwPhaseDistance)
            {
                float traveledThisTick = Time.deltaTime * 4.0f;
                t += Time.deltaTime * 2.0f;
                if (!chosen)
                {
                    angle = Mathf.Min(1.0f, angle + traveledThisTick);
                    // Maps the 0..1 sweep to degrees, e.g. 0.5 gives 45 with the defaults. If the
                    // button is never pressed, the angle ends at or near MaxThrowAngleToChoose.
                    chosenAngle = Mathf.Lerp(MinThrowAngleToChoose, MaxThrowAngleToChoose, angle);
                    AngleUI.UpdateAngle(angle, chosenAngle);

                    if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.ThrowAngleShotPut)) {
                        // Freezes angle and chosenAngle, but the loop keeps running until the
                        // phase time is used up.
                        chosen = true;
                    }
                }
                yield return null;
            }
            
            AngleUI.Hide();

            TimingPuzzleUI.Show();
            TimingPuzzleUI.UpdateAngle(0);
            yield return new WaitForSeconds(0.05f);
            t = 0;
            // 0.125 scaled seconds is about 1.25 real seconds at the 0.1 time scale.
            float maxTimePuzzleTime = 0.125f;
            // A throw counts as a foul unless a press lands inside the window, so not pressing at
            // all is also a foul.
            bool wasFoul = true;
            bool hasChoosen = false;

            yield return null;
            yield return null;
            yield return null;
            while (t < maxTimePuzzleTime)
            {
                t += Time.deltaTime;
                if (!hasChoosen)
                {
                    float a = t / maxTimePuzzleTime;
                    TimingPuzzleUI.UpdateAngle(a);

                    if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.QuicktimeThrowShotPut))
                    {
                        hasChoosen = true;

                        // The valid window is 61% to 80% of the sweep, roughly 0.76 to 1.0 real
                        // seconds in. Only the first press counts.
                        if (a <= 0.80f && a >= 0.61f)
                        {
                            wasFoul = false;
                        }
                    }
                }
                yield return null;
            }

            TimingPuzzleUI.Hide();
            Time.timeScale = 1.0f;

            // The release sound depends on the character's gender, and any other value plays
            // nothing.
            switch (player.Description.Character.CharacterGender)
            {
                case CharacterTypeB.Gender.Male:
                    ReleaseMaleSound.Play();
                    break;
                case CharacterTypeB.Gender.Female:
                    ReleaseFemaleSound.Play();
                    break;
                default:
                    break;
            }
            CharacterRunupCamera.Follow = GroundProjectedBallTarget;
            CharacterRunupCamera.LookAt = GroundProjectedBallTarget;
            CharacterRunupCamera.gameObject.SetActive(true);

            Vector3 throwDirection = ThrowAnchor.transform.forward;
            Vector3 throwDirectionUp = ThrowAnchor.transform.up;
            // The release point is 0.13 above the athlete's position, and the curve adds a
            // starting height of 2 on top of that.
            Vector3 releasePoint = playerCharacter.transform.position + new Vector3(0, 0.13f, 0);
            // With the defaults, a run-up velocity of 12 gives 12 × 1.1 + 20 = 33.2.
            float finalVelocity = velocityComputator.Velocity * TweaksForThrowing.RunVelocityContribution + TweaksForThrowing.BaseThrowVelocity;
            // chosenAngle is converted from degrees here. The curve's y = 0 is the height of
            // releasePoint, so that is where the ball lands.
            var ballisticCurve = new BallisticCurve(Mathf.Deg2Rad * chosenAngle, finalVelocity, 2.0f);
            float time = ballisticCurve.TimeOfFlight;
            t = 0;
            // The time scale is back to 1, so this wait and the flight loop run in normal time.
            yield return new WaitForSeconds(0.3f);
            while (t < time)
            {
                // The ball appears only after 0.2 s of flight, and the ball animator gets the
                // final distance once, at that moment.
                if (t > 0.2f && !Ball.activeSelf)
                {
                    Ball.SetActive(true);
                    ballAnimator.SetFloat("Distance", ballisticCurve.FinalDistance);
                }
                // Clamped so that the last frame sits exactly at the time of flight and the loop
                // ends.
                t = Mathf.Min(ballisticCurve.TimeOfFlight, t + Time.deltaTime);
                Vector2 offset = ballisticCurve.Evaluate(t);
                Vector2 tangent = ballisticCurve.Tangent(t);
                Vector3 wsTangent = throwDirection * tangent.x + throwDirectionUp * tangent.y;

                // Curve x runs along ThrowAnchor's forward axis and y along its up axis.
                Ball.transform.position = releasePoint + throwDirection * offset.x + throwDirectionUp * offset.y;
                // Points the ball along its velocity.
                Ball.transform.rotation = Quaternion.LookRotation(wsTangent, Vector2.up);

                // Zeroes y, which projects the ball onto the world ground plane for the camera
                // target.
                GroundProjectedBallTarget.transform.position = Vector3.Scale(Ball.transform.position, new Vector3(1, 0, 1));
                yield return null;
            }

            ballAnimator.SetTrigger("Landed");
            // Rounds up to whole centimetres, e.g. 42.671 m gives 4268.
            result.DistanceInCentimeters = Mathf.CeilToInt(ballisticCurve.FinalDistance * 100.0f);
            // The crowd reaction grows with distance and tops out at 30 m, because Lerp clamps its
            // fraction to 0..1. For example, 15 m gives 0.5.
            CrowdNoise.Instance.TriggerRelative(Mathf.Lerp(0.0f, 1.0f, ballisticCurve.FinalDistance / 30.0f));
            
            Time.timeScale = 1;
            yield return new WaitForSecondsRealtime(1.0f);

            // Waits while the time scale is zero, both before and after the score display.
            while(Time.timeScale == 0){
                yield return null;
            }
            yield return ScoringUI.Show(result.DistanceInCentimeters);
            while(Time.timeScale == 0){
                yield return null;
            }
            yield return ScreenFader.WaitForFadeOut("Fade");
            // Time is frozen while the finish pose is set up.
            Time.timeScale = 0;

            playerAnimator.SetFloat("JumpPoseTime", 0.92f);
            playerAnimator.SetBool("ShowPose", true);
            // Scaled time no longer moves the animator, so it is stepped five seconds by hand to
            // put the pose in place before the fade-in.
            playerAnimator.Update(5.0f);

            // The athlete is placed at the foul spot or the valid spot based only on the timing
            // puzzle.
            if (wasFoul)
            {
                playerCharacter.transform.position = FoulPosition.position;
            }
            else
            {
                playerCharacter.transform.position = ValidPosition.position;
            }

            CharacterFinishCamera.gameObject.SetActive(true);

            yield return null;

            yield return ScreenFader.WaitForFadeIn("Fade");

            if (wasFoul)
            {
                // A foul records zero, and the computed distance appears only on the scoring
                // panel.
                result.DistanceInCentimeters = 0;
                ValidationAnimator.SetTrigger("Foul");
                CrowdNoise.Instance.TriggerFrown();
            }
            else
            {
                ValidationAnimator.SetTrigger("Valid");
                int recordCentimeters = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_ShotPutRecordCentimeters;
                // The record achievement unlocks only in single player, for a valid throw at or
                // beyond the stored record distance.
                if (result.DistanceInCentimeters >= recordCentimeters && PersistentApplicationManager.Instance.IsSingleplayer)
                {
                    var achievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_ShotPutRecord;
                    Achievements.Instance.Unlock(achievement);
                }
            }

            yield return new WaitForSecondsRealtime(1.5f);
            {
                // Works on a copy so player.attempts is left unchanged, and the copy carries this
                // attempt's result in its slot. A foul's 0 shows as blank in the general panel.
                int[] attempts = new int[player.attempts.Length];
                System.Array.Copy(player.attempts, attempts, attempts.Length);
                attempts[player.attemptIndex] = result.DistanceInCentimeters;
                GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, attempts);
            }

            GeneralUI.Show();

            yield return ScreenFader.WaitForFadeOut("Fade");

            CharacterFinishCamera.gameObject.SetActive(false);

            playerCharacter.SetActive(false);
            // Sets normal time back after the athlete is put away behind the fade.
            Time.timeScale = 1.0f;
            yield return ScreenFader.WaitForFadeIn("Fade");
        }
    }
}
