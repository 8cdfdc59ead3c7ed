/*
 * Runs one hammer throw attempt as a coroutine. It fades to the player's athlete and waits for
 * ThrowStart. For 5.25 seconds, alternating button presses feed a FrequencyButtonsSmashing puzzle
 * that drives VelocityComputator. A slow-motion release window then grades the timing and sets a
 * bonus. A ballistic flight finally writes the distance into the shared ThrowResult, or a missed
 * release writes 0 as a foul, before the scores, distance display and achievement check run and
 * the screen fades out.
 */
using Cinemachine;
using JetBrains.Annotations;
using SportGamesCollection.Audio;
using SportGamesCollection.Character;
using SportGamesCollection.GameLogic;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.Common;
using System;
using System.Collections;
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.HammerThrow
{
    public class HammerThrowThrowingUIController : MonoBehaviour
    {
        /// <summary>
        /// The athlete is moved to this anchor's position before the run-up.
        /// </summary>
        public GameObject ThrowStartAnchor;
        /// <summary>
        /// Its forward and up axes define the vertical plane the hammer flies in.
        /// </summary>
        public GameObject ThrowAnchor;
        public GameObject Hammer;
        /// <summary>
        /// Moved every flight frame to the hammer's position with y set to 0, and used as Follow
        /// and LookAt for the camera.
        /// </summary>
        public Transform GroundProjectedHammerTarget;
        public Transform HammerThrowStart;
        public CinemachineVirtualCamera CharacterRunupCamera;
        
        public FoulShoutUIController FoulShoutUI;
        public HammerThrowGeneralUIController GeneralUI;
        public HammerThrowInrunUIController InrunUI;
        public HammerThrowScoringUIController ScoringUI;

        public RatingCommentUIController Perfect;
        public RatingCommentUIController Good;
        public RatingCommentUIController Okay;
        public RatingCommentUIController Poor;

        /// <summary>
        /// Tuning values for the button puzzle and the throw speed formula; the defaults below are
        /// used unless overridden in the inspector.
        /// </summary>
        [Serializable]
        public struct ThrowTweaks
        {
            /// <summary>
            /// Passed as the factor to VelocityComputator, which scales each velocity increment.
            /// </summary>
            public float VelocityRunupFactor;
            public float ExpectedButtonFrequency;
            /// <summary>
            /// Passed to the puzzle as IntensityScale.
            /// </summary>
            public float ButtomMashIntensityScale;
            /// <summary>
            /// The velocity every throw gets before the run-up speed and the release bonus are
            /// added.
            /// </summary>
            public float BaseThrowVelocity;
            public float RunVelocityContribution;
            /// <summary>
            /// Multiplied by chosenBonus (0 to 1), so a release timed at the very end of the window
            /// adds at most this amount.
            /// </summary>
            public float MaxBonusVelocity;
        }

        /// <summary>
        /// With these defaults, a run-up velocity of 6 and a bonus of 0.8 give 6 × 1.1 + 20 + 0.8 ×
        /// 3 = 29.
        /// </summary>
        public ThrowTweaks TweaksForThrowing = new ThrowTweaks
        {
            BaseThrowVelocity = 20.0f,
            ButtomMashIntensityScale = 20,
            ExpectedButtonFrequency = 10,
            RunVelocityContribution = 1.1f,
            VelocityRunupFactor = 2.2f,
            MaxBonusVelocity = 3
        };

        /// <summary>
        /// Filled by HammerThrowUIController.InitPlayer and indexed by player.Index.
        /// </summary>
        public GameObject[] Athletes;

        public AudioSource ReleaseMaleSound;
        public AudioSource ReleaseFemaleSound;

        private void Awake()
        {
            // The thrown hammer stays hidden until 0.8 seconds into its flight.
            Hammer.SetActive(false);
        }

        public IEnumerator Show(GameLogicModeHammerThrow gameLogic, GameLogicModeHammerThrow.HammerThrowPlayerState player, GameLogicModeHammerThrow.ThrowResult result)
        {
            // The screen fades out before the camera and athlete are swapped, so the switch is
            // hidden.
            yield return ScreenFader.WaitForFadeOut("Fade");

            CharacterRunupCamera.gameObject.SetActive(false);

            var playerCharacter = Athletes[player.Index];
            var playerHammer = playerCharacter.GetComponent<Hammer>();
            playerCharacter.SetActive(true);
            yield return ScreenFader.WaitForFadeIn("Fade");
            // runupTime grows by Time.deltaTime, so this is about 5.25 seconds of mashing.
            const float runupDuration = 5.25f;
            // The window is measured in Time.deltaTime, which is scaled by the 0.1 time scale set
            // below, so 0.35 scaled seconds last about 3.5 real seconds.
            const float maxThrowTime = 0.35f;

            float runupTime = 0.0f;
            // At 1, chosenBonus equals the fraction of the window that passed before release.
            float maxBonus = 1.0f;

            // velocityComputator is passed as Dependable on every Update call, so the run-up
            // velocity changes only through this puzzle.
            var puzzle = new FrequencyButtonsSmashing(new FrequencyButtonsSmashing.Configuration
            {
                ExpectedRequency = TweaksForThrowing.ExpectedButtonFrequency,
                IntensityScale = TweaksForThrowing.ButtomMashIntensityScale,
                TickLength = 0.0005,
                FrequencyPullUpDeclineFactor = 1.0,
                FrequencySmoothingChangeFactor = 1.0
            });
            var velocityComputator = new VelocityComputator(TweaksForThrowing.VelocityRunupFactor);

            Animator playerAnimator = playerCharacter.GetComponent<Animator>();
            playerCharacter.transform.position = ThrowStartAnchor.transform.position;

            var rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.attempts);
            GeneralUI.Show();

            InrunUI.Show();
            // 12 is the velocity shown as a full gauge; velocity starts at 0.
            InrunUI.UpdateVelocity(velocityComputator.Velocity, 12);

            result.DistanceInCentimeters = 100; /// this replaces notthrown yet
            // Waits frame by frame, with no timeout, for the player to press ThrowStart.
            while (rewiredPlayer.GetButtonDown(RewiredConsts.Action.ThrowStart) == false)
            {
                yield return null;
            }

            InrunUI.BeginButtonSmashing();

            var hammer = Hammer;
            hammer.SetActive(false);
            // The thrown hammer is tinted with the player's team flag.
            hammer.GetComponentInChildren<Hammer>(true).SetColor(player.Description.Flag);

            var hammerAnimator = hammer.GetComponentInChildren<Animator>(true);
            playerAnimator.SetTrigger("Throw");
            // Each frame, left and right presses are registered as the puzzle's two buttons before
            // the puzzle is updated with the frame's delta time.
            while (runupTime < runupDuration)
            {
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.AccelerateLeft))
                {
                    puzzle.RegisterPressButton1();
                }
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.AccelerateRight))
                {
                    puzzle.RegisterPressButton2();
                }
                puzzle.Update(new FrequencyButtonsSmashing.TickInput {
                    DeltaTime = Time.deltaTime,
                    Dependable = velocityComputator
                });
                runupTime += Time.deltaTime;
                InrunUI.UpdateVelocity(velocityComputator.Velocity, 12);
                yield return null;
            }

            // The run-up speed is frozen on the gauge, which then switches to its hit prompt.
            InrunUI.LockSpeed();
            InrunUI.HitButton();
            // throwTime stops growing at release, while windowTime keeps running until the window
            // closes.
            float throwTime = 0.0f;
            float windowTime = 0.0f;
            // Slow motion for the release window; it is reset to 1 after the loop.
            Time.timeScale = 0.1f;
            playerHammer.ParticleEffect.SetActive(true);
            bool playerThrowed = false;
            while (windowTime <= maxThrowTime)
            {
                // Only the first ThrowStart press in the window counts as the release.
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.ThrowStart) && playerThrowed == false)
                {
                    playerHammer.ParticleEffect.SetActive(false);
                    playerThrowed = true;
                    InrunUI.Hide();
                    // Later releases rate better: above 0.65 is Perfect, above 0.45 Good, above
                    // 0.25 Okay, otherwise Poor. For example, a release at 0.2 gives 0.571, which
                    // is Good.
                    float fraction = throwTime / maxThrowTime;
                    if (fraction > 0.65f)
                    {
                        Perfect.Show();
                    }
                    else if (fraction > 0.45f)
                    {
                        Good.Show();
                    }
                    else if (fraction > 0.25f)
                    {
                        Okay.Show();
                    }
                    else
                    {
                        Poor.Show();
                    }
                }
                if (playerThrowed == false)
                {
                    throwTime += Time.deltaTime;
                }
                windowTime += Time.deltaTime;
                yield return null;
            }
            playerHammer.ParticleEffect.SetActive(false);
            Time.timeScale = 1;
            InrunUI.Hide();
            // Only without a release can throwTime keep pace with windowTime and pass
            // maxThrowTime, so this branch handles the missed release.
            if (throwTime > maxThrowTime)
            {
                CrowdNoise.Instance.TriggerFrown();
                playerAnimator.SetTrigger("Foul");
                FoulShoutUI.Show();
                // This is a scaled wait, now at time scale 1.
                yield return new WaitForSeconds(3);
                result.DistanceInCentimeters = 0; /// this replaces the foul
            }
            else
            {
                // A three-second pause before the flight begins.
                float t = 0;
                while (t < 3)
                {
                    t += Time.deltaTime;
                    yield return null;
                }

                // For example, a release at 0.28 of 0.35 gives a bonus of 0.8.
                float chosenBonus = maxBonus * (throwTime / maxThrowTime);

                CharacterRunupCamera.Follow = GroundProjectedHammerTarget;
                CharacterRunupCamera.LookAt = GroundProjectedHammerTarget;
                CharacterRunupCamera.gameObject.SetActive(true);

                Vector3 hammerThrowDirection = ThrowAnchor.transform.forward;
                Vector3 hammerThrowDirectionUp = ThrowAnchor.transform.up;
                Vector3 hammerPivotingDirection = ThrowAnchor.transform.right;

                Vector3 hammerThrowStart = HammerThrowStart.position;
                // The flight starts at the athlete's current position.
                hammerThrowStart = playerCharacter.transform.position;
                float finalVelocity = (velocityComputator.Velocity * TweaksForThrowing.RunVelocityContribution) + TweaksForThrowing.BaseThrowVelocity + (chosenBonus * TweaksForThrowing.MaxBonusVelocity);
                // 45 degrees in radians, with a launch height of 2. At a velocity of 29 the flight
                // lasts about 4.28 s and lands about 87.7 m away.
                var curve = new BallisticCurve(0.7853982f /* 45 grad */, finalVelocity, 2);

                // Only male and female characters get a release sound.
                switch (player.Description.Character.CharacterGender)
                {
                    case CharacterTypeB.Gender.Male:
                        ReleaseMaleSound.Play();
                        break;
                    case CharacterTypeB.Gender.Female:
                        ReleaseFemaleSound.Play();
                        break;
                }

                float time = curve.TimeOfFlight;
                t = 0;
                // t is clamped to TimeOfFlight, so the final frame places the hammer exactly at
                // the landing point. The hammer's Animator receives the landing distance when the
                // hammer appears.
                while (t < time)
                {
                    if (t > 0.8f && hammer.activeSelf == false)
                    {
                        hammer.SetActive(true);
                        hammerAnimator.SetFloat("Distance", curve.FinalDistance);
                    }
                    t = Mathf.Min(curve.TimeOfFlight, t + Time.deltaTime);
                    Vector2 offset = curve.Evaluate(t);
                    Vector2 tangent = curve.Tangent(t);
                    Vector3 wsTangent = hammerThrowDirection * tangent.x + hammerThrowDirectionUp * tangent.y;

                    // The 2D curve offset is mapped into world space along the throw direction and
                    // up axes from the athlete's position.
                    hammer.transform.position = hammerThrowStart + hammerThrowDirection * offset.x + hammerThrowDirectionUp * offset.y;
                    // The hammer points along the flight tangent; Vector2.up converts to world up.
                    hammer.transform.rotation = Quaternion.LookRotation(wsTangent, Vector2.up);

                    GroundProjectedHammerTarget.transform.position = Vector3.Scale(hammer.transform.position, new Vector3(1.0f, 0.0f, 1.0f));
                    yield return null;
                }
                // After landing, the hammer is turned to face away from the athlete.
                Vector3 relativePos = hammer.transform.position - playerCharacter.transform.position;
                hammer.transform.rotation  = Quaternion.LookRotation(relativePos, Vector3.up);

                Animator hammerAni = hammer.GetComponentInChildren<Animator>();
                if (hammerAni)
                {
                    hammerAni.SetTrigger("Bounce");
                }
                
                // Rounded up to whole centimeters, so 87.684 m becomes 8769.
                result.DistanceInCentimeters = Mathf.CeilToInt(curve.FinalDistance * 100.0f); /// this replaces the throw distance [centimeter resolution]
                // Crowd reaction scales with distance; Lerp clamps the ratio, so 45 m gives 0.5
                // and anything beyond 90 m gives 1.
                CrowdNoise.Instance.TriggerRelative(Mathf.Lerp(0, 1, curve.FinalDistance / 90.0f));
            }

            // Waits here while the game is paused at time scale 0 before continuing.
            while (Time.timeScale == 0)
            {
                yield return null;
            }

            // The attempts are copied so this attempt's distance can be shown without writing into
            // player.attempts.
            int[] scores = new int[player.attempts.Length];
            Array.Copy(player.attempts, scores, scores.Length);
            scores[player.attemptIndex] = result.DistanceInCentimeters;
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, scores);
            GeneralUI.Show();

            while (Time.timeScale == 0)
            {
                yield return null;
            }
            // A foul (0 cm) skips the distance display and the achievement check. The achievement
            // unlocks only in singleplayer and only when the distance reaches the record
            // threshold.
            if (result.DistanceInCentimeters > 0)
            {
                yield return ScoringUI.Show(result.DistanceInCentimeters);
                int theAchievementCentimeters = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_HammerThrowRecordCentimeters;
                if (result.DistanceInCentimeters >= theAchievementCentimeters 
                        && PersistentApplicationManager.Instance.IsSingleplayer)
                {
                    var achievement = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_HammerThrowRecord;
                    VALTERO.Achievements.Achievements.Instance.Unlock(achievement);
                }
            }
            
            while (Time.timeScale == 0)
            {
                yield return null;
            }

            // Fades out, hides this athlete and fades back in for the next attempt.
            yield return ScreenFader.WaitForFadeOut("Fade");
            playerCharacter.SetActive(false);
            while (Time.timeScale == 0)
            {
                yield return null;
            }
            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        /// <summary>
        /// Integrates the run-up velocity. Each Update adds Intensity × tick × factor, or subtracts
        /// it when a wrong button was pressed, so velocity is not clamped and can fall below 0. For
        /// example, intensity 10, tick 0.0005 and factor 2.2 change it by 0.011.
        /// </summary>
        class VelocityComputator : FrequencyButtonsSmashing.IDependable
        {
            private double velocity;
            private readonly double factor;
            
            public VelocityComputator(double factor)
            {
                this.factor = factor;
            }

            public float Velocity
            {
                get { return (float)velocity; }
            }
            
            public void Update(double tick, FrequencyButtonsSmashing.State state)
            {
                if (state.WrongButtonPressed)
                {
                    velocity -= state.Intensity * tick * factor;
                }
                else
                {
                    velocity += state.Intensity * tick * factor;
                }
            }
        }

        /// <summary>
        /// Projectile launched from height verticalOffset at angle with speed velocity under
        /// gravity G. Evaluate gives the (distance, height) offset, Tangent gives its time
        /// derivative, and flight time and landing distance are computed once in the constructor.
        /// </summary>
        class BallisticCurve
        {
            private readonly float angle;
            private readonly float velocity;
            private readonly float verticalOffset;

            private readonly float timeOfFlight;
            private readonly float finalDistance;
            const float G = 9.81f;
            
            public BallisticCurve(float angle, float velocity, float verticalOffset)
            {
                this.angle = angle;
                this.velocity = velocity;
                this.verticalOffset = verticalOffset;

                // This is the positive root of height(t) = 0, that is (v·sinθ + √(v²·sin²θ +
                // 2·G·h)) / G. It gives the time the hammer returns to ground level from a launch
                // height of h.
                timeOfFlight = (Mathf.Sqrt(2 * G * verticalOffset + Mathf.Sin(angle) * Mathf.Sin(angle) * velocity * velocity) + Mathf.Sin(angle) * velocity) / G;
                finalDistance = Evaluate(timeOfFlight).x;
            }

            public Vector2 Evaluate(float t)
            {
                // Horizontal distance v·t·cosθ; height v·t·sinθ − G·t²/2 + h.
                return new Vector2(velocity * t * Mathf.Cos(angle), velocity * t * Mathf.Sin(angle) - (G / 2) * t * t + verticalOffset);
            }

            public Vector2 Tangent(float t)
            {
                return new Vector2(Mathf.Cos(angle) * velocity, Mathf.Sin(angle) * velocity - G * t);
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
    }
}
