/*
 * Plays one bobsled attempt for a player and writes its time into the given RunResult. It resets
 * triggers and leftover loops, places the sled at StartPosition, counts down, then runs a push
 * phase driven by button mashing until StartJumpingCollider is hit. The jump phase follows, and
 * hitting RedLineCollider first makes the jump late. Finally it waits for the finish or a crash.
 * UpdateTimeLoop accumulates playerTime and checks the perfect line, UpdateLoop feeds the HUD and
 * detects crashes, and OnTriggerEntered sets the flags both phases wait on.
 */
using Rewired;
using SportGamesCollection.GameLogic;
using SportGamesCollection.GameLogic.Bobsled;
using SportGamesCollection.GameLogic.IceTrackCommon;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.IcedTrackDriving;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Bobsled
{
    public class BobsledRunningUIController : IcedTrackDrivingRunningUIControllerBase
    {
        public BobsledCountdown CountdownUI;
        public BobsledControls ControlsUI;
        public Collider StartJumpingCollider;
        public Collider RedLineCollider;

        /// <summary>
        /// Scaled each physics step by the mash intensity and fixedDeltaTime.
        /// </summary>
        public float BobsledBasePushingForce = 1000.0f;

        /// <summary>
        /// Kept so that a new attempt, or the end of this one, can stop the loops.
        /// </summary>
        private Coroutine updateLoop = null;
        private Coroutine updateTimeLoop = null;
        

        /// <summary>
        /// Set by OnTriggerEntered when the sled reaches StartJumpingCollider; ends the push phase.
        /// </summary>
        bool endSprintTirggerReached = false;
        bool lateJump = false;

        Bobsledder bobsled;

        protected override IEnumerator ShowImplementation(GameLogicModeIcedTrackDriving gameLogic, GameLogicModeIcedTrackDriving.IcedTrackPlayerState player, GameLogicModeIcedTrackDriving.RunResult result, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestAttempt)
        {
            // Stored so OnTriggerEntered can write sector split times into this attempt's result.
            currentTargetResult = result;
            yield return ScreenFader.WaitForFadeOut("Fade");
            
            // Found in the scene on the first run if it was not assigned.
            if (Sectors == null)
            {
                Sectors = FindObjectOfType<SectorGroup>();
            }
            this.bestAttempt = bestAttempt;
            // Clears every listener before adding new ones, so repeated attempts do not stack
            // handlers on the same triggers.
            StartJumpingCollider.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            RedLineCollider.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            for (int i = 0; i < Sectors.Sectors.Count; i++)
            {
                Sectors.Sectors[i].Trigger.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            }
            // Stops any loops left over from an earlier attempt before their state is reset.
            if (updateLoop != null)
            {
                StopCoroutine(updateLoop);
                updateLoop = null;
            }
            if (updateTimeLoop != null)
            {
                StopCoroutine(updateTimeLoop);
                updateTimeLoop = null;
            }

            // Per-attempt flags shared with OnTriggerEntered and the loops, cleared before a new
            // attempt.
            endSprintTirggerReached = false;
            lateJump = false;
            playerJumped = false;
            reachedFinish = false;
            hasCrashed = false;

            GameObject playerCharacter = Athletes[player.Index];
            Rigidbody rb = playerCharacter.GetComponent<Rigidbody>();
            playerCharacter.SetActive(true);
            // Moves the sled through its Rigidbody to the start transform.
            rb.MovePosition(StartPosition.position);
            rb.MoveRotation(StartPosition.rotation);


            ControlsUI.DisableJump();
            ControlsUI.DisableSpeed();
            ControlsUI.DisableCornerControls();

            vehicle = playerCharacter.GetComponent<IceTrackVehicle>();
            bobsled = playerCharacter.GetComponent<Bobsledder>();
            bobsled.Ready();
            if (StartJumpingCollider != null)
            {
                StartJumpingCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }
            
            if (RedLineCollider != null)
            {
                RedLineCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }


            if (FinishCollider != null)
            {
                FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            if (FinishCollider != null)
            {
                FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            for (int i = 0; i < Sectors.Sectors.Count; i++)
            {
                Sectors.Sectors[i].Trigger.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            // The time only starts counting when UpdateTimeLoop is started at "Go".
            playerTime = 0.0f;

            yield return ScreenFader.WaitForFadeIn("Fade");
            Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.AttemptTimes, 0.0f, 0.0f, 1.0f);


            // Show is followed by Three, Two, One and Go, one scaled second apart.
            yield return CountdownUI.Show();
            yield return new WaitForSeconds(1.0f);
            CountdownUI.Three();
            yield return new WaitForSeconds(1.0f);
            CountdownUI.Two();
            yield return new WaitForSeconds(1.0f);
            CountdownUI.One();
            yield return new WaitForSeconds(1.0f);
            CountdownUI.Go();
            GeneralUI.ShowTime();
            // The clock starts at "Go", before the player presses start, so reaction time counts
            // toward the run.
            updateTimeLoop = StartCoroutine(UpdateTimeLoop());


            while (!rewiredPlayer.GetButtonDown(RewiredConsts.Action.SledStart))
            {
                yield return null;
            }
            CountdownUI.Hide();
            yield return new WaitForSeconds(0.25f);
            GeneralUI.ShowSpeed();

            bobsled.Go();
            updateLoop = StartCoroutine(UpdateLoop(player, gameLogic));
            ControlsUI.EnableSpeed();
            ButtonSmashing puzzle = new ButtonSmashing(new ButtonSmashing.Configuration()
            {
                ExpectedRequency = TweaksForRun.ExpectedButtonFrequency,
                IntensityScale = TweaksForRun.ButtomMashIntensityScale,

                TickLength = 0.0005,
                FrequencyPullUpDeclineFactor = 1.0,
                FrequencySmoothingChangeFactor = 1.0
            });
            Rigidbody bobsledRigidbody = bobsled.GetComponent<Rigidbody>();
            yield return new WaitForFixedUpdate();
            // Runs once per physics step. For example, intensity 0.5 × 1000 × fixedDeltaTime 0.02
            // adds a force of 10 along the sled's local forward (z) axis each step, until
            // StartJumpingCollider is reached.
            while (!endSprintTirggerReached)
            {
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.SledStart))
                {
                    puzzle.RegisterPress();
                }

                puzzle.Update(new ButtonSmashing.TickInput() { DeltaTime = Time.fixedDeltaTime });
                bobsledRigidbody.AddRelativeForce(0.0f, 0.0f, (float)puzzle.CurrentState.Intensity * BobsledBasePushingForce * Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }
            // Waits one frame so a SledStart press in the last step is not carried into the jump
            // phase.
            yield return null;

            ControlsUI.DisableSpeed();
            ControlsUI.EnableJump();
            // Ends on a SledJump press, or when OnTriggerEntered sets playerJumped after the sled
            // crosses RedLineCollider.
            while (!playerJumped)
            {
                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.SledJump))
                {
                    playerJumped = true;
                    
                }
                yield return null;
            }
            // A jump caused by reaching the red line makes the sled stumble instead of jumping.
            if (lateJump)
            {
                bobsled.Stumble();
            } else
            {
                bobsled.Jump();
            }
            ControlsUI.DisableJump();
            ControlsUI.EnableCornerControls();
            yield return null;
            // reachedFinish comes from the finish trigger; hasCrashed comes from UpdateLoop.
            while (!reachedFinish && !hasCrashed)
            {
                yield return null;
            }
            // Stopping the time loop freezes playerTime at the finish.
            if (updateTimeLoop != null)
            {
                StopCoroutine(updateTimeLoop);
                updateTimeLoop = null;
            }
            // A crash records a time of 0 and shows the foul UI for one second.
            if (hasCrashed)
            {
                result.TimeInSeconds = 0.0f;
                FoulUI.Show();
                yield return new WaitForSeconds(1.0f);
            } else
            {
                result.TimeInSeconds = playerTime;
            }
            ControlsUI.DisableCornerControls();
            GeneralUI.Hide();

            // Fadeout so you do not see the character getting despawned
            yield return ScreenFader.WaitForFadeOut("Fade");
            yield return ScreenFader.WaitForScreenFade();
            // UpdateLoop keeps the HUD and crash check running until the screen is black.
            if (updateLoop != null)
            {
                StopCoroutine(updateLoop);
                updateLoop = null;
            }
            playerCharacter.SetActive(false);

            yield return null;

            // Waits while the game is paused, since the following wait runs on realtime.
            while (Time.timeScale == 0)
            {
                yield return null;
            }


            yield return new WaitForSecondsRealtime(2.0f);

            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        private IEnumerator UpdateLoop(GameLogicModeIcedTrackDriving.IcedTrackPlayerState player, GameLogicModeIcedTrackDriving gameLogic)
        {
            while (true)
            {
                // Rigidbody speed in m/s times 3.6 gives km/h; for example, 25 m/s shows as 90.
                GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.AttemptTimes, playerTime, (Athletes[player.Index].GetComponent<Rigidbody>().velocity.magnitude * 3.6f), 150.0f);
                // A crash only sets the flag; the main coroutine reacts to it.
                if (bobsled.DidCrash) { hasCrashed = true; }
                yield return null;
            }
        }

        private IEnumerator UpdateTimeLoop()
        {
            while (true)
            {
                // Nothing advances while the game is paused; otherwise scaled deltaTime is added
                // each frame.
                if (Time.timeScale > 0.0f)
                {
                    isInPerfectLine = false;
                    playerTime += Time.deltaTime;
                    if (playerJumped && !reachedFinish)
                    {
                        // The perfect-line check only runs between the jump and the finish. It
                        // casts a 1-unit ray along the vehicle's local down axis, or tests a
                        // sphere of radius 1, against the "PerfectLine" layer.
                        Vector3 up = vehicle.transform.TransformDirection(Vector3.up);
                        RaycastHit hit;
                        if (Physics.Raycast(vehicle.transform.position, -up, out hit, 1.0f, LayerMask.GetMask("PerfectLine")) || Physics.CheckSphere(vehicle.transform.position, 1.0f, LayerMask.GetMask("PerfectLine")))
                        {
                            isInPerfectLine = true;
                        }

                    }

                    // Recomputed every frame, so the sled is flagged only while it is currently on
                    // the line.
                    if (isInPerfectLine&&playerJumped && !reachedFinish)
                    {
                        bobsled.IsOnPerfectLine = true;
                    } else
                    {
                        bobsled.IsOnPerfectLine = false;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Called by every registered trigger with the collider that fired, and tells them apart by
        /// comparing references.
        /// </summary>
        private void OnTriggerEntered(Collider other)
        {
            if (other == StartJumpingCollider)
            {
                endSprintTirggerReached = true;
            }
            else if(other == RedLineCollider)
            {
                playerJumped = true;
                lateJump = true;
            }
            else if (other == FinishCollider)
            {
                reachedFinish = true;
            }
            else if (other.transform.parent == Sectors.transform)
            {
                int index = 0;
                for (index = 0; index < Sectors.Sectors.Count; index++)
                {
                    if (other.gameObject == Sectors.Sectors[index].Trigger)
                    {
                        break;
                    }
                }
                // The split is the running playerTime when the sector is entered.
                currentTargetResult.SectorTimings[index] = playerTime;
                if (bestAttempt.HasValue)
                {
                    var sector = Sectors.Sectors[index];
                    float bestTime = bestAttempt.Value.SectorTimes[index];
                    // A negative delta means faster than the best attempt. For example, 31.2
                    // against a best of 30.5 gives 0.7, so ShowSplitTime receives false, 2 and
                    // 0.7; a delta of 0 gives false, 1 and 0.
                    float delta = playerTime - bestTime;
                    GeneralUI.ShowSplitTime(delta < 0.0f, delta > 0.0f ? 2 : 1, delta);
                }
            }
        }
    }
}
