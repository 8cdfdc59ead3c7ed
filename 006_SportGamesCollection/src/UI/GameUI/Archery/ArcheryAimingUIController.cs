/*
 * Runs one archery shot as a coroutine. The player steers a crosshair through a HitMovingTarget
 * simulation until they press fire after a half-second guard, or until the shot timer runs out.
 * The score comes from the crosshair's distance to an ideal point shifted by the wind and is
 * written into the ArrowResult passed in. The chosen arrow then flies along a parabola to the
 * matching point on the world target while the cameras switch, followed by hit audio, an
 * achievement check and updates to the general and scoring UIs. A fade out, character reset and
 * fade in finish the shot.
 */
using SportGamesCollection.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Rewired;
using SportGamesCollection.Localization;
using SportGamesCollection.PuzzleLogic;
using UnityEngine;
using VALTERO.Achievements;
using VALTERO.Localization;
using static SportGamesCollection.GameLogic.GameLogicModeArchery;
using Cinemachine;

namespace SportGamesCollection.UI.GameUI.Archery
{
    public class ArcheryAimingUIController : MonoBehaviour
    {
        public GameObject CanvasRoot;
        public ArcheryUIController ArcheryUIController;
        public TextMeshProUGUI CountdownSeconds;
        public TextMeshProUGUI CountdownHundrethSeconds;
        public Transform Crosshair;
        public Transform PerfectHitTarget;
        /// <summary>
        /// Converts puzzle-space coordinates into local units for the crosshair and the ideal-point
        /// marker.
        /// </summary>
        public float DisplayScale = 1f;
        public float InputScale = 1f;
        /// <summary>
        /// Vertical force added when the aim stick is idle, scaled down as stick input grows.
        /// </summary>
        public float AutoGravityForce = 0f;
        public HitMovingTargetConfig PuzzleBaseConfig;

        public GameObject[] Arrows;
        public Transform ArrowFlightOrigin;
        public Transform WorldTargetCenter;
        /// <summary>
        /// Landing area in WorldTargetCenter's local plane; the arrow's landing point is clamped to
        /// it on each axis, and OnDrawGizmos draws it in red.
        /// </summary>
        public Rect WorldHitTargetOuterLimits;
        public float WorldTargetHitScale = 1f;
        /// <summary>
        /// Fraction of ArrowFlightTime, from 0 to 1, at which TargetShotCam replaces FlightCam; at
        /// 1.0 the switch happens on the landing frame.
        /// </summary>
        public float ArrowShotTravelTimePercentageForCameraSwitch = 1.0f;
        public float ArrowFlightTime = 1.0f;
        public AudioSource SFXArrowHitTarget;
        public AudioSource SFXArrowHitOutside;
        public CinemachineVirtualCamera FlightCam;
        public GameObject TargetShotCam;
        public ArcheryScoringUIController ScoringUI;
        public ArcheryGeneralUIController GeneralUI;

        public string FireActionName = string.Empty;
        public string HorizontalAimAxisName = string.Empty;
        public string VerticalAimAxisName = string.Empty;

        /// <summary>
        /// Time is the seconds allowed for aiming, WindDirection is in degrees, and ArrowNumber
        /// indexes Arrows, so it must be below Arrows.Length.
        /// </summary>
        public struct ShotConfig
        {
            public float Time;
            public float WindSpeed;
            public float WindDirection;

            public int RewiredPlayerIndex;
            public int ArrowNumber;
        }

        public void HideAllArrows()
        {
            foreach (GameObject arrow in Arrows)
            {
                arrow.SetActive(false);
            }
        }

        private void OnDrawGizmos()
        {
            // Drawing with the target's matrix puts the rectangle in the same local plane used to
            // place the arrow.
            Gizmos.matrix = WorldTargetCenter.localToWorldMatrix;

            Vector3 v1 = new Vector3(WorldHitTargetOuterLimits.xMin, WorldHitTargetOuterLimits.yMin, 0);
            Vector3 v2 = new Vector3(WorldHitTargetOuterLimits.xMax, WorldHitTargetOuterLimits.yMin, 0);
            Vector3 v3 = new Vector3(WorldHitTargetOuterLimits.xMax, WorldHitTargetOuterLimits.yMax, 0);
            Vector3 v4 = new Vector3(WorldHitTargetOuterLimits.xMin, WorldHitTargetOuterLimits.yMax, 0);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(v1, v2);
            Gizmos.DrawLine(v2, v3);
            Gizmos.DrawLine(v3, v4);
            Gizmos.DrawLine(v4, v1);
        }

        public IEnumerator Show(ArcheryPlayerState player, ShotConfig config, ArrowResult result, GameObject character)
        {
            Animator animator = character.GetComponentInChildren<Animator>();
            animator.SetTrigger("Span");

            HitMovingTarget puzzle = new HitMovingTarget(this.PuzzleBaseConfig.Config, UnityEngine.Random.Range(0f, 100000f));
            Rewired.Player rewiredPlayer = ReInput.players.GetPlayer(config.RewiredPlayerIndex);

            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");

            float preKeypressTimeout = 0.5f; // Fixed timeout to prevent the player from firing the arrow right as they clicked the shoot button. The game still shows the game state during this time.
            float timeout = config.Time;

            // consider wind as input and calc result as a function of hit distance to the expected target aka. position of the target for the given wind
            Vector2 windVector = -new Vector2(Mathf.Sin(config.WindDirection * Mathf.Deg2Rad), Mathf.Cos(config.WindDirection * Mathf.Deg2Rad)) * config.WindSpeed * 0.1f;
            // The ideal point is the wind vector scaled for display. For example, direction 0 and
            // speed 5 give -(sin 0, cos 0) × 5 × 0.1 = (0, -0.5).
            this.PerfectHitTarget.localPosition = new Vector3(windVector.x * this.DisplayScale, windVector.y * this.DisplayScale, 0);

            // Wait for game being unpaused
            while (Time.timeScale == 0)
                yield return null;

            while (true)
            {
                // Both timers use scaled frame time, so a pause with timeScale 0 freezes the
                // countdown and the fire guard.
                timeout -= Time.deltaTime;
                preKeypressTimeout -= Time.deltaTime;
                // Fire presses in the first 0.5 s are ignored. When the timer runs out, the shot
                // is taken wherever the crosshair is.
                if ((preKeypressTimeout < 0 && rewiredPlayer.GetButtonDown(this.FireActionName)) || timeout <= 0)
                {
                    break;
                }

                // Auto gravity is added in full with no stick input and drops linearly to none at
                // magnitude 1 or more. For example, magnitude 0.5 adds half of AutoGravityForce.
                Vector2 input = rewiredPlayer.GetAxis2D(this.HorizontalAimAxisName, this.VerticalAimAxisName) * this.InputScale;
                puzzle.Update(new HitMovingTarget.TickInput()
                {
                    DeltaTime = Time.deltaTime,
                    CursorForceHorizontal = input.x,
                    CursorForceVertical = input.y + (AutoGravityForce * Mathf.Clamp01(1 - input.magnitude))
                });

                Crosshair.localPosition = new Vector3((float)puzzle.CurrentState.CursorPositionX * this.DisplayScale, (float)puzzle.CurrentState.CursorPositionY * this.DisplayScale, 0f);

                CountdownSeconds.text = string.Format(Localizer.Translated(Terms.UI.Game.Archery.Countdown.Seconds), Mathf.FloorToInt(timeout));
                // The hundredths come from the fractional part; 3.456 s shows 3 and 45.
                CountdownHundrethSeconds.text = string.Format(Localizer.Translated(Terms.UI.Game.Archery.Countdown.HundrethSeconds), Mathf.FloorToInt((timeout % 1) * 100));

                yield return null;
            }

            animator.SetTrigger("Shoot");
            yield return new WaitForSeconds(0.5f);

            GeneralUI.TriggerDisable();

            Vector2 crosshairPos = new Vector2((float)puzzle.CurrentState.CursorPositionX, (float)puzzle.CurrentState.CursorPositionY);
            Vector3 hitCenterOffset = crosshairPos - windVector;
            // The score is ceil((1 − distance) × 10), with a minimum of 0, where distance is in
            // puzzle units. Distance 0 gives 10, 0.23 gives ceil(7.7) = 8, and 1 or more gives 0.
            result.Score = Mathf.Max(0, Mathf.CeilToInt((1 - hitCenterOffset.magnitude) * 10.0f));
            Debug.LogFormat("Hit: CH={0} W={1} A={2} D={3}", crosshairPos, windVector, hitCenterOffset, hitCenterOffset.magnitude);

            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("ButtonPress");

            // The arrow model stays active after the shot, so earlier arrows of the set stay
            // visible and take part in the distance check below.
            GameObject arrow = Arrows[config.ArrowNumber];
            arrow.SetActive(true);
            Animator arrowAnimator = arrow.GetComponentInChildren<Animator>();
            Transform arrowTransform = arrow.transform;

            // Switch camera
            FlightCam.Follow = arrow.transform;
            FlightCam.gameObject.SetActive(true);

            // Move arrow to the right position
            Vector3 worldSpaceHitPos = WorldTargetCenter.position +
                (WorldTargetCenter.up * Mathf.Clamp(hitCenterOffset.y * WorldTargetHitScale, WorldHitTargetOuterLimits.yMin, WorldHitTargetOuterLimits.yMax) +
                WorldTargetCenter.right * Mathf.Clamp(hitCenterOffset.x * WorldTargetHitScale, WorldHitTargetOuterLimits.xMin, WorldHitTargetOuterLimits.xMax));

            // The landing point scales the offset by WorldTargetHitScale and clamps each axis to
            // WorldHitTargetOuterLimits, so wide misses land on the rectangle's edge.
            // flightDistance is the straight-line length of the flight.
            float flightDistance = (worldSpaceHitPos - ArrowFlightOrigin.position).magnitude;
            float time = 0;
            while (true)
            {
                time += Time.deltaTime;
                // Progress is capped at 1, so the final frame puts the arrow exactly on the
                // landing point.
                float t = Mathf.Clamp01(time / ArrowFlightTime);
                float flownDistance = (t * flightDistance);

                // Parabola gives 1 − (2x/L − 1)², which is 0 at the start and at the landing point
                // and 1 at mid-flight. For example, with L = 20, x = 5 gives 0.75 and x = 10 gives
                // 1, so the arc rises at most one unit above the straight line.
                arrowTransform.position = Vector3.Lerp(ArrowFlightOrigin.position, worldSpaceHitPos, t) + (Vector3.up * Parabola(flightDistance, flownDistance));
                // The pitch is the arc's slope turned into an angle: ParabolaC1 is the derivative
                // of Parabola with respect to distance, and atan turns it into radians. It is
                // exaggerated by 1.25 and negated for the X rotation.
                arrowTransform.localEulerAngles = new Vector3(-ParabolaC1Angle(flightDistance, flownDistance) * 1.25f * Mathf.Rad2Deg, 0, 0);

                if (t >= ArrowShotTravelTimePercentageForCameraSwitch && !TargetShotCam.activeSelf)
                {
                    TargetShotCam.SetActive(true);
                    FlightCam.gameObject.SetActive(false);
                }

                if (time >= ArrowFlightTime)
                {
                    arrowAnimator.SetInteger("Score", result.Score);
                    arrowAnimator.SetTrigger("Hit");

                    // The check runs only from the second arrow on and only in single player.
                    // Every pair in Arrows is compared, and any pair closer than SG_RobinHoodDist
                    // unlocks the achievement, possibly more than once.
                    if (config.ArrowNumber > 0 && PersistentApplicationManager.Instance.IsSingleplayer)
                    {
                        float dist = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_RobinHoodDist;
                        for (int i = 0; i < Arrows.Length; i++)
                        {
                            for (int i2 = i + 1; i2 < Arrows.Length; i2++)
                            {
                                float d = Vector3.Distance(Arrows[i].transform.position, Arrows[i2].transform.position);
                                if (d <= dist)
                                {
                                    Achievement ach = (CommonAchievementUnlocker.Instance as SGAchievementUnlocker).SG_RobinHood;
                                    Achievements.Instance.Unlock(ach);
                                }
                            }
                        }
                    }

                    // A score of 0 plays the outside-hit sound; every other score plays the target
                    // sound.
                    if (result.Score == 0)
                        SFXArrowHitOutside.Play();
                    else
                        SFXArrowHitTarget.Play();

                    break;
                }
                yield return null;
            }

            // Wait for game being unpaused
            while (Time.timeScale == 0)
                yield return null;

            // Update scoreboard
            List<int> shotPoints = new List<int>(player.sets[player.setIndex].shotPoints);
            // A copy of the set's points gets this score at the current shot index, so the display
            // updates while player.sets itself is left unchanged.
            shotPoints[player.sets[player.setIndex].shotIndex] = result.Score;
            GeneralUI.UpdateShotPoints(shotPoints);
            GeneralUI.TriggerEnablePanelSets();
            // Maps the score from 0 to 10 onto -1 to 1 for the crowd: 0 gives -1, 5 gives 0 and 10
            // gives 1.
            CrowdNoise.Instance.TriggerRelative(Mathf.Lerp(-1, 1, result.Score / 10f));
            yield return ScoringUI.Show(result.Score);

            // Wait for game being unpaused
            while (Time.timeScale == 0)
                yield return null;

            // Camera and canvas changes happen only after the fade out, while the screen is
            // covered.
            yield return ScreenFader.WaitForFadeOut("Fade");

            TargetShotCam.SetActive(false);

            // Reset animation
            character.SetActive(false);
            character.SetActive(true);

            CanvasRoot.SetActive(false);

            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        /// <summary>
        /// Returns the arc height at distance normalizedT along a flight of the given length,
        /// peaking at 1 when it is half the length.
        /// </summary>
        private static float Parabola(float length, float normalizedT) {
            return -Mathf.Pow((2f * normalizedT / length - 1), 2) + 1;
        }

        private static float ParabolaC1(float length, float normalizedT)
        {
            return (4f * length - 8f * normalizedT) / Mathf.Pow(length, 2);
        }

        private static float ParabolaC1Angle(float length, float normalizedT)
        {
            return Mathf.Atan(ParabolaC1(length, normalizedT));
        }
    }
}
