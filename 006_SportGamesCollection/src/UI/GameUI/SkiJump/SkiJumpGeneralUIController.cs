/*
 * Drives the ski-jump heads-up display: panels, timer, wind arrow and windsocks, height and push
 * bars, jump and steer controls, fail and scoring panels, and start comments. Most show and hide
 * calls only set Animator bools or triggers, and the animator states decide what becomes visible.
 * It reads tuning values from the static Skier.CurrentSkier and writes back the wind rotation,
 * wind strength and push strength. SkiJumpCharReset.Awake must therefore have set up that skier
 * before UpdateWind, UpdatePushStrenght or the other skier-reading methods run. UpdateWind and
 * UpdatePushStrenght step their state once per call, so they are meant to be called every frame.
 */
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;
using static SportGamesCollection.UI.GameUI.SkiJump.SkiJumpCharReset;
using static SportGamesCollection.UI.GameUI.SkiJump.SkiJumpCharReset.Skier;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpGeneralUIController : MonoBehaviour
    {
        [Tooltip("GeneralUICanvas")]
        public GameObject GeneralRoot;
        public TextMeshProUGUI CountdownMinSec;
        public TextMeshProUGUI CountdownHundredth;
        public TextMeshProUGUI WindStrength;
        public Slider HeightBarSlider;
        public Slider PushBarSlider;
        public TextMeshProUGUI AttemptCounter;
        public TextMeshProUGUI[] TotalPoints;

        [Tooltip("ControlsUICanvas")]
        public GameObject ControlsRoot;
        public TextMeshProUGUI Distance;

        [Tooltip("FailUICanvas")]
        public GameObject FailRoot;

        [Tooltip("ScoringUICanvas")]
        public GameObject ScoringRoot;

        [Tooltip("RatingCommentUICanvas")]
        public GameObject CommentRoot;
        public GameObject CommentPerfectRoot;
        public GameObject CommentGoodRoot;
        public GameObject CommentOkayRoot;
        public GameObject CommentPoorRoot;
        public GameObject CommentValidRoot;

        /// <summary>
        /// Wind arrow, found by name on the first UpdateWind call and cached afterwards.
        /// </summary>
        private RectTransform wind;
        /// <summary>
        /// Seconds left until the next random wind change; UpdateWind counts it down with
        /// Time.deltaTime.
        /// </summary>
        private float timer;

        /// <summary>
        /// The arrow's applied rotation per frame; it eases toward newRotationSpeed instead of
        /// jumping to it.
        /// </summary>
        private float currentRotationSpeed;
        private float newRotationSpeed;
        private float currentWindStrenght;

        /// <summary>
        /// Direction in which the push bar moves next; it flips at 1 and at 0.
        /// </summary>
        private bool pushBarUp = true;

        /// <summary>
        /// Created on the first UpdateWind call, and its being null marks that first call.
        /// </summary>
        private System.Random rnd;

        private int min;
        private int sec;
        private int hundredth;

        public GameObject JumpButton;
        private Vector3 worldPos;
        private Vector3 screenPos;

        public Animator[] WindSockAnimators;



        /// <summary>
        /// Maps the angle to a windsock value from -1 to 1: DeltaAngle folds 270 to -90,
        /// InverseLerp over -180 to 180 gives 0.25, and Lerp gives -0.5.
        /// </summary>
        private void SetWindsockStrength(float angle, float strength)
        {
            float currentWindDirAnim = Mathf.Lerp(-1, 1, Mathf.InverseLerp(-180, 180, Mathf.DeltaAngle(0, angle)));

            for (int iWindsock = 0; iWindsock < WindSockAnimators.Length; iWindsock++)
            {
                WindSockAnimators[iWindsock].SetFloat("Direction", currentWindDirAnim);
            }
        }

        /// <summary>
        /// Bools and triggers are cleared before the roots are deactivated, so the next time a
        /// panel is enabled it starts from its off state and does not fire a stale trigger.
        /// </summary>
        public void ResetAllUI()
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("PanelSetsEnabled", false);
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("TimerEnabled", false);
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("WindIndicatorEnabled", false);
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("WindIndicatorButtonEnabled", false);
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("HeightBarEnabled", false);
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushStrengthEnabled", false);
            GeneralRoot.GetComponent<Animator>().ResetTrigger("LandingPossible");
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("JumpEnabled", false);
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("SteerEnabled", false);
            FailRoot.GetComponentInChildren<Animator>().ResetTrigger("Enable");
            ScoringRoot.GetComponentInChildren<Animator>().ResetTrigger("Enable");
            CommentPerfectRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentGoodRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentOkayRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentPoorRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentValidRoot.GetComponent<Animator>().ResetTrigger("Enable");
            GeneralRoot.SetActive(false);
            ControlsRoot.SetActive(false);
            FailRoot.SetActive(false);
            ScoringRoot.SetActive(false);
            CommentRoot.SetActive(false);
            CommentPerfectRoot.SetActive(false);
            CommentGoodRoot.SetActive(false);
            CommentOkayRoot.SetActive(false);
            CommentPoorRoot.SetActive(false);
            CommentValidRoot.SetActive(false);
        }

        /// <summary>
        /// attemptIndex is zero-based and shown one-based, so index 0 of 2 reads as attempt 1 of 2.
        /// Each label slot shows its attempt's result with at least three digits (45.6 shows "046
        /// Pt."); a slot with no attempt or a negative result shows "--- Pt.".
        /// </summary>
        public void UpdateFixedData(int attemptIndex, int numberOfAttempts, BaseGameLogicModeSkiJump.SkiJumpPlayerState.PointsCalc[] totalPoints)
        {
            AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attemptIndex + 1, numberOfAttempts);

            for (int i = 0; i < TotalPoints.Length; i++)
            {
                if (i < totalPoints.Length && totalPoints[i].Result >= 0)
                {
                    min = (int)(totalPoints[i].Result / 60f);
                    TotalPoints[i].text = string.Format("{0} Pt.", (totalPoints[i].Result).ToString("000"));
                }
                else
                {
                    TotalPoints[i].text = "--- Pt.";
                }
            }
        }

        #region Show/Hide

        public void ShowHideGeneralUI(bool show)
        {
            GeneralRoot.SetActive(show);
        }

        public void ShowHidePanelSets(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("PanelSetsEnabled", show);
        }

        public void ShowHideTimer(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("TimerEnabled", show);
        }

        public void ShowHideWindIndicator(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("WindIndicatorEnabled", show);
        }

        public void ShowHideWindIndicatorButton(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("WindIndicatorButtonEnabled", show);
        }

        public void ShowHideHeightBar(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("HeightBarEnabled", show);
        }

        /// <summary>
        /// Fires the trigger only while animator layer 4 is in the "HeightBar Enabled" state;
        /// otherwise the call does nothing.
        /// </summary>
        public void ShowHeightBarButton()
        {
            //eng: check if no animation with trigger is currently playing, otherwise triggers might get "stocked" and do unwished slowmotion
            //ger: prüft ob aktuell keine Animation mit Trigger spielt, ansonsten könnten getriggerte Animationen zwischengespeichert werden und Slowmotions ohne Wunsch triggern
            if (GeneralRoot.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(4).IsName("HeightBar Enabled"))
            {
                GeneralRoot.GetComponentInChildren<Animator>().SetTrigger("LandingPossible");
            }
        }

        public void ShowHidePushBar(bool show)
        {
            GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushStrengthEnabled", show);
        }

        #endregion

        #region Updates

        /// <summary>
        /// For time 75.456: min is 1, sec is 15 (the remainder within the minute), and hundredth is
        /// (75.456 - 60 - 15) * 100 = 45.6, truncated to 45, so the labels read "15" and "45".
        /// </summary>
        public void UpdateTimer(float time)
        {
            min = (int)(time / 60);
            sec = (int)(time % 60);
            hundredth = (int)((time - (min * 60) - sec) * 100);

            CountdownMinSec.text = sec.ToString("00");
            CountdownHundredth.text = hundredth.ToString("00");
        }

        public void UpdateWind()
        {
            // First-call setup gives the same random targets as a regular wind change, so the
            // arrow starts moving right away.
            if (rnd == null)
            {
                // Next(1, 10) returns 1 to 9, so dividing by 10 gives an interval between 0.1 and
                // 0.9 seconds.
                rnd = new System.Random();
                //eng: deltaTime variable dec
                //ger: deltaTime Variable dec
                timer = rnd.Next(1, 10);
                timer /= 10;

                //eng: Wind Strength
                //ger: Wind Stärke
                currentWindStrenght = rnd.Next(Skier.CurrentSkier.StartWindStrengthMin, Skier.CurrentSkier.StartWindStrengthMax * 10);
                currentWindStrenght /= 10;

                //eng: Sets up wind rotation speed to new random direction and speed
                //ger: Stellt die Windrotationsgeschwindigkeit auf neue zufällige Richtung und Geschwindigkeit ein
                newRotationSpeed = rnd.Next(Skier.CurrentSkier.StartWindRotatonSpeedMin, Skier.CurrentSkier.StartWindRotatonSpeedMax);
                if (rnd.Next(0, 100) < 50)
                {
                    newRotationSpeed *= -1;
                }
            }

            if (wind == null)
            {
                // Requires an active object named "WindDirection" with a RectTransform somewhere
                // in the scene.
                wind = GameObject.Find("WindDirection").GetComponent<RectTransform>();
            }

            //eng: Runs when the timer reaches 0, setting up the next wind direction
            //ger: Läuft, wenn der Timer 0 erreicht, die nächste Windrichtung einstellen
            if (timer < 0)
            {
                currentWindStrenght = rnd.Next(Skier.CurrentSkier.StartWindStrengthMin, Skier.CurrentSkier.StartWindStrengthMax * 10);
                currentWindStrenght /= 10;
                newRotationSpeed = rnd.Next(Skier.CurrentSkier.StartWindRotatonSpeedMin, Skier.CurrentSkier.StartWindRotatonSpeedMax);

                //eng: Timer to set up the next wind direction
                //ger: Kurzer Unterbrechung bis neue Windströmung generiert wird
                timer = rnd.Next(1, 10);
                timer /= 10;
                if (rnd.Next(0, 100) < 50)
                {
                    newRotationSpeed *= -1;
                }
            }
            else
            {
                timer -= Time.deltaTime;

                //eng: Changes the rotation speed from left to right or right to left
                //ger: Ändert die Drehgeschwindigkeit von links nach rechts oder rechts nach links
                if ((currentRotationSpeed < 0 && newRotationSpeed > 0) || (currentRotationSpeed > 0 && newRotationSpeed < 0))
                {
                    if (currentRotationSpeed > newRotationSpeed)
                    {
                        currentRotationSpeed -= Time.deltaTime * 8;
                    }
                    else if (currentRotationSpeed < newRotationSpeed)
                    {
                        currentRotationSpeed += Time.deltaTime * 8;
                    }
                }
                else
                {
                    if (currentRotationSpeed > newRotationSpeed)
                    {
                        currentRotationSpeed -= Time.deltaTime * 2;
                    }
                    else if (currentRotationSpeed < newRotationSpeed)
                    {
                        currentRotationSpeed += Time.deltaTime * 2;
                    }
                }
            }

            //eng: Turns the wind arrow
            //ger: Drehpfeil
            wind.Rotate(this.transform.forward * currentRotationSpeed);

            // Stores the z component of the rotation quaternion, a value between -1 and 1, not an
            // angle in degrees; the windsocks below get the Euler angle instead.
            Skier.CurrentSkier.WindRotation = wind.rotation.z;
            Skier.CurrentSkier.WindStrenght = currentWindStrenght;

            SetWindsockStrength(wind.rotation.eulerAngles.z, Skier.CurrentSkier.WindStrenght);

            // The float is formatted as it is, so a strength of 4.7 shows "4.7 m/s".
            WindStrength.text = string.Format("{0} m/s", currentWindStrenght);
        }

        /// <summary>
        /// Height is expected on a 0 to 100 scale; 35 sets the slider to 0.35, and the Slider
        /// clamps values outside 0 to 1.
        /// </summary>
        public void UpdateHeightBar(float height)
        {
            HeightBarSlider.normalizedValue = height / 100;
        }

        /// <summary>
        /// Moves the bar by PushBarRotationSpeed in normalized units on each call, bouncing between
        /// the ends. Because the Slider clamps, it lands exactly on 1 or 0, which the equality
        /// checks need: at 0.3 the bar goes 0, 0.3, 0.6, 0.9, 1, then turns back down.
        /// </summary>
        public void UpdatePushStrenght()
        {
            if (pushBarUp)
            {
                PushBarSlider.normalizedValue += Skier.CurrentSkier.PushBarRotationSpeed;
                if (PushBarSlider.normalizedValue == 1)
                {
                    pushBarUp = false;
                }
            }
            else
            {
                PushBarSlider.normalizedValue -= Skier.CurrentSkier.PushBarRotationSpeed;
                if (PushBarSlider.normalizedValue == 0)
                {
                    pushBarUp = true;
                }
            }

            // The skier's push strength is always the bar's current normalized position at the
            // moment it is read.
            Skier.CurrentSkier.PushStrength = PushBarSlider.normalizedValue;
        }
        #endregion

        #region Jump/Steer/Fail

        public void ShowHideControlsUI(bool show)
        {
            ControlsRoot.SetActive(show);
        }

        public void ShowHideJump(bool show)
        {
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("JumpEnabled", show);
        }

        public void UpdateJumpButtonPosition()
        {
            // The button sits on the screen where the main camera sees the skier's jump anchor.
            worldPos = Skier.CurrentSkier.JumpButtonAnchor;
            screenPos = UnityEngine.Camera.main.WorldToScreenPoint(worldPos);
            JumpButton.transform.position = screenPos;
        }

        public void ShowHideSteer(bool show)
        {
            ControlsRoot.GetComponentInChildren<Animator>().SetBool("SteerEnabled", show);
        }

        /// <summary>
        /// Passes the skier's FailingValueForUI to the controls animator's "Failing" float as it
        /// is.
        /// </summary>
        public void UpdateFailing()
        {
            ControlsRoot.GetComponentInChildren<Animator>().SetFloat("Failing", Skier.CurrentSkier.FailingValueForUI);
        }

        public void ShowHideFailUI(bool show)
        {
            FailRoot.SetActive(show);
            // The "Enable" trigger is set on every call, whatever the value of show.
            FailRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        }

        public void ShowHideScoringUI()
        {
            ScoringRoot.SetActive(true);
            // Rounds the distance to at least two digits: 98.6 shows "99 m".
            Distance.text = string.Format("{0} m", Skier.CurrentSkier.currentResult.Distance.ToString("00"));

            ScoringRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        }

        public void ShowHideCommentUI(bool show)
        {
            CommentRoot.SetActive(show);
        }

        /// <summary>
        /// Every comment is hidden and its trigger cleared first, so at most one comment plays and
        /// no queued trigger replays an earlier one.
        /// </summary>
        public void TriggerComment()
        {
            CommentPerfectRoot.SetActive(false);
            CommentGoodRoot.SetActive(false);
            CommentOkayRoot.SetActive(false);
            CommentPoorRoot.SetActive(false);
            CommentValidRoot.SetActive(false);
            CommentPerfectRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentGoodRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentOkayRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentPoorRoot.GetComponent<Animator>().ResetTrigger("Enable");
            CommentValidRoot.GetComponent<Animator>().ResetTrigger("Enable");

            if (Skier.CurrentSkier.CurrentStartComment == StartComment.Perfect)
            {
                CommentPerfectRoot.SetActive(true);
                CommentPerfectRoot.GetComponent<Animator>().SetTrigger("Enable");
            }
            else if (Skier.CurrentSkier.CurrentStartComment == StartComment.Good)
            {
                CommentGoodRoot.SetActive(true);
                CommentGoodRoot.GetComponent<Animator>().SetTrigger("Enable");
            }
            else if (Skier.CurrentSkier.CurrentStartComment == StartComment.Okay)
            {
                CommentOkayRoot.SetActive(true);
                CommentOkayRoot.GetComponent<Animator>().SetTrigger("Enable");
            }
            else if (Skier.CurrentSkier.CurrentStartComment == StartComment.Poor)
            {
                CommentPoorRoot.SetActive(true);
                CommentPoorRoot.GetComponent<Animator>().SetTrigger("Enable");
            }

            // Consumes the comment: a later call with no new comment set shows nothing.
            Skier.CurrentSkier.CurrentStartComment = StartComment.None;
        }

        public void ShowHidePushDirection(bool show, bool left)
        {
            // GetComponentInChildren skips inactive objects by default, so the root is activated
            // first so that its Animator can be found.
            if (!GeneralRoot.activeSelf)
            {
                GeneralRoot.SetActive(true);
            }

            if (left)
            {
                if (show)
                {
                    GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushDirectionLeft", true);
                }
                else
                {
                    GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushDirectionLeft", false);
                }
            }
            else
            {
                if (show)
                {
                    GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushDirectionRight", true);
                }
                else
                {
                    GeneralRoot.GetComponentInChildren<Animator>().SetBool("PushDirectionRight", false);
                }
            }
        }
        #endregion
    }
}
