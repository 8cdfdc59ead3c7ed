/*
 * Drives one luge run for one player as a coroutine. It resets the athlete at the start and wires
 * the finish and sector triggers. It then runs four timed push prompts, a four-second button-mash
 * phase and a lay-down prompt, turning input timing into forces on the sled. Two background
 * coroutines run alongside it: UpdateLoop refreshes the HUD and flags crashes, and UpdateTimeLoop
 * adds to playerTime and tracks the perfect line. ShowImplementation waits until OnTriggerEntered
 * sets reachedFinish or UpdateLoop sets hasCrashed, writes the time into the shared RunResult, and
 * stops both loops.
 */
using System;
using System.Collections;
using SportGamesCollection.GameLogic.Bobsled;
using SportGamesCollection.GameLogic.Luge;
using SportGamesCollection.PuzzleLogic;
using SportGamesCollection.UI.GameUI.IcedTrackDriving;
using VALTERO.Achievements;
using VALTERO.Logging;
using Rewired;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Luge
{
    using GameLogicModeIcedTrackDriving = GameLogic.GameLogicModeIcedTrackDriving;

    /// <summary>
    /// Receives its Athletes array and RunResult from LugeUIController, and its StartPosition and
    /// FinishCollider from LugeStartPoint.
    /// </summary>
    public class LugeRunningUIController : IcedTrackDrivingRunningUIControllerBase
    {
        public LugeControls ControlsUI;
        public LugeQTEUI Phase01Up;
        public LugeQTEUI Phase01Down;
        public LugeQTEUI Phase01Button;
        public LugeQTEUI Phase02Button;
        public LugeQTEUI Phase03Down;

        /// <summary>
        /// Reaction window and step length for a push prompt. OnValidate keeps the step at least as
        /// long as the window, which matches the check PreloadingQTECoroutine makes on qteTime and
        /// totalSequenceTime.
        /// </summary>
        public float PreloadingQTEReactionTime = 0.8f;
        public float PreloadingQTEStepDuration = 1f;

        [Header("Start phase QTE result variables")]
        public float LugeBasePushingForce = 100f;
        /// <summary>
        /// Scaled by the average push rating before it is passed to luge.Release; a rating of 0.5
        /// gives 500.
        /// </summary>
        public float PreloadMaxImpulse = 1000f;
        /// <summary>
        /// Impulse along the sled's local z axis, scaled by the lay-down rating; a rating of 0.75
        /// gives 150.
        /// </summary>
        public float LaydownMaxImpulse = 200f;

        /// <summary>
        /// Handles are kept so that the next run, or the end of this one, can stop the loops before
        /// they write to shared fields again.
        /// </summary>
        private Coroutine updateLoop;
        private Coroutine updateTimeLoop;

        private GameLogic.Luge.Luge luge;

        private static readonly ILogContext Log = new LogContext("LugeRunningUIController");

        /// <summary>
        /// Running average of the prompt ratings from the push sequence.
        /// </summary>
        private class QTEResult
        {
            float rating = 0;
            int ratings = 0;

            /// <summary>
            /// Mean of the clamped ratings; the four ratings 0.9, 0.7, 0.5 and 0.1 give 2.2 / 4 =
            /// 0.55.
            /// </summary>
            public float Rating => rating / ratings;

            public void AddRating(float perfectnessPercentage)
            {
                // Clamping keeps each contribution within 0 to 1, so the average also stays within
                // 0 to 1.
                this.rating += Mathf.Clamp01(perfectnessPercentage);
                ratings++;
            }
        }

        /// <summary>
        /// Runs one timed prompt and adds its rating to outQTEResult. The rating is the fraction of
        /// qteTime that passed before the press, so a later press scores higher; no press scores 0
        /// and hides the prompt with the animated summary.
        /// </summary>
        private IEnumerator PreloadingQTECoroutine(LugeQTEUI qteUI, int qteRewiredAction, Player rewiredPlayer,
            float qteTime, float totalSequenceTime,
            QTEResult outQTEResult)
        {
            // After the prompt, the coroutine waits totalSequenceTime minus the elapsed time, so
            // the sequence must cover the whole reaction window.
            if (totalSequenceTime < qteTime)
            {
                throw new ArgumentOutOfRangeException("totalSequenceTime must be larger than qteTime",
                    "totalSequenceTime");
            }

            // timeout measures how long the prompt is shown, and neededTime measures the time
            // until the press; both start again for each prompt.
            float timeout = 0f;
            float neededTime = 0f;
            bool qteFinished = false;

            qteUI.Show();
            while (timeout < qteTime)
            {
                // While the game is paused, neither timer advances, so a pause does not use up the
                // window.
                if (Time.timeScale <= 0f)
                {
                    yield return null;
                    continue;
                }

                // Unscaled time keeps the window the same real length even when time is slowed
                // down.
                timeout += Time.unscaledDeltaTime;

                if (qteFinished)
                {
                    yield return null;
                    continue;
                }

                neededTime += Time.unscaledDeltaTime;
                // Passes progress as a fraction from 0 to 1 of the window to drive the timing
                // display.
                qteUI.UpdateTiming(neededTime / qteTime);

                if (rewiredPlayer.GetButtonDown(qteRewiredAction))
                {
                    qteFinished = true;
                    qteUI.Hide(false);
                    // exit while loop
                    break;
                }

                yield return null;
            }

            if (!qteFinished)
            {
                // Controller wurde nicht gedrückt. Animated Fazit einblenden!
                qteUI.Hide(true);
                neededTime = 0f;
            }

            // Ergebnis berechnen
            float rating = neededTime / qteTime;
            // A press 0.6 s into a 0.8 s window gives 0.75, which shows Good.
            DisplayRating(rating);
            // The following wait uses scaled time; with a 1 s sequence and a press after 0.6 s, it
            // waits about 0.4 s.
            outQTEResult.AddRating(rating);

            // Warten bis zum nächsten QTE
            yield return new WaitForSeconds(totalSequenceTime - timeout);
        }

        /// <summary>
        /// Runs the whole attempt and writes the outcome into result, which the caller then hands
        /// back to the game logic.
        /// </summary>
        protected override IEnumerator ShowImplementation(GameLogicModeIcedTrackDriving gameLogic, GameLogicModeIcedTrackDriving.IcedTrackPlayerState player, GameLogicModeIcedTrackDriving.RunResult result, GameLogicModeIcedTrackDriving.IcedTrackPlayerState.Attempt? bestTime)
        {
            // Stored so that OnTriggerEntered can write sector times into this run's result.
            currentTargetResult = result;

            // The screen is faded out before the athlete is moved, so the teleport is not visible.
            yield return ScreenFader.WaitForFadeOut("Fade");

            // --------------------------- STARTTIME CONTROL ---------------------------- //
            if (Sectors == null)
            {
                // Looked up in the scene only once and kept for later runs.
                Sectors = FindObjectOfType<SectorGroup>();
            }

            // Holds the best attempt so far, or null; OnTriggerEntered compares sector times
            // against it.
            bestAttempt = bestTime;


            //Damit keine Listener von alten TriggerHelpern übrig bleiben, erstmal alle listener entfernen
            //Dann die TriggerHelper erneut hinzufügen
            FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            for (int i = 0; i < Sectors.Sectors.Count; ++i)
            {
                Sectors.Sectors[i].Trigger.GetComponent<TriggerHelper>().TriggerEntered.RemoveAllListeners();
            }

            // Loops left from an earlier run would keep updating playerTime and hasCrashed for the
            // wrong athlete, so they are stopped first.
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

            // ------------------------Reset Everything ----------------------------- //
            playerJumped = false;
            // These flags end the wait after the ride, so they must be cleared before the loops
            // start.
            reachedFinish = false;
            hasCrashed = false;

            // Athletes is filled by LugeUIController.InitPlayer, one entry per player state, and
            // each athlete stays inactive until its own turn.
            GameObject playerCharacter = Athletes[player.Index];
            Rigidbody rb = playerCharacter.GetComponent<Rigidbody>();

            // enable current player character
            playerCharacter.SetActive(true);

            // move to start position
            rb.MovePosition(StartPosition.position);
            // Uses Rigidbody moves rather than setting the transform, so that physics takes the
            // new pose.
            rb.MoveRotation(StartPosition.rotation);

            // vehicle is also read by UpdateTimeLoop for the perfect-line checks.
            vehicle = playerCharacter.GetComponent<GameLogic.IceTrackCommon.IceTrackVehicle>();
            luge = vehicle.GetComponent<GameLogic.Luge.Luge>();
        
            //Setup Luge
            this.luge.Ready();
            //Setup Luge End

            if (FinishCollider != null)
            {
                FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            if (FinishCollider != null)
            {
                FinishCollider.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            // Every sector trigger reports to the same handler, which tells the finish and the
            // sectors apart.
            for (int i = 0; i < Sectors.Sectors.Count; ++i)
            {
                Sectors.Sectors[i].Trigger.GetComponent<TriggerHelper>().TriggerEntered.AddListener(OnTriggerEntered);
            }

            // The time is reset before UpdateTimeLoop starts counting.
            playerTime = 0;

            //------------------------STARTTIME CONTROL ENDE-------------------------//
            //Wir warten hier bis das Screen fade abgeschlossen ist
            yield return ScreenFader.WaitForFadeIn("Fade");

            // -------------------------SCHLITTEN START------------------------------//

            Rewired.Player rewiredPlayer = ReInput.players.GetPlayer(player.Description.ControllingReWiredPlayerId);

            // update UI with initial values
            GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.AttemptTimes, 0f, 0f, 1f);
            // The HUD starts with zero time and zero speed before the ride begins.
            GeneralUI.ShowTime();

            // start update after character is in correct position
            updateLoop = StartCoroutine(UpdateLoop(player, gameLogic));

            // play animation to start running in
            luge.BackAndForth();

            // -----------------------Start phase ----------------------------------
            QTEResult rating = new QTEResult();
            // Each push prompt has a 0.8 s window inside a 1 s step, so the four prompts take
            // about 4 s.
            float pushQteTiming = 0.8f;

            float PushSequenceLength = 1f;

            // simplified QTE
            // mark Down, up, down, up (no combined timing needed)

            // show / hide UI
            yield return PreloadingQTECoroutine(Phase01Down, RewiredConsts.Action.SledDown, rewiredPlayer, pushQteTiming, PushSequenceLength, rating);
            // Down and up prompts alternate: SledDown for down, SledUp for up.
            yield return PreloadingQTECoroutine(Phase01Up, RewiredConsts.Action.SledUp, rewiredPlayer, pushQteTiming, PushSequenceLength, rating);
            yield return PreloadingQTECoroutine(Phase01Down, RewiredConsts.Action.SledDown, rewiredPlayer, pushQteTiming, PushSequenceLength, rating);
            yield return PreloadingQTECoroutine(Phase01Up, RewiredConsts.Action.SledUp, rewiredPlayer, pushQteTiming, PushSequenceLength, rating);

            // Average of the four push ratings; it sets how strongly the sled is released.
            Log.I("Preload rating: {0:P1}", rating.Rating);

            // give force to the vehicle based on the QTE
            luge.Release(PreloadMaxImpulse * rating.Rating);

            // -------------------LugeStart ButtonSqeezing-----------------------//

            updateTimeLoop = StartCoroutine(UpdateTimeLoop());

            // Button-mash phase: for four seconds of fixed time, presses of SledStart set an
            // intensity that pushes the sled forward.
            Phase02Button.Show();

            // The mash phase pushes this rigidbody, while the lay-down impulse goes through
            // luge.Vehicle.VehicleRigidbody.
            var lugeRigidbody = luge.GetComponent<Rigidbody>();
            var puzzle = new ButtonSmashing(new ButtonSmashing.Configuration
            {
                ExpectedRequency = TweaksForRun.ExpectedButtonFrequency,
                IntensityScale = TweaksForRun.ButtomMashIntensityScale,
                TickLength = 0.0005,
                FrequencyPullUpDeclineFactor = 1.0,
                FrequencySmoothingChangeFactor = 1.0,
            });
            // The four seconds are counted in fixed steps, so the phase length follows physics
            // time.
            float timeout = 0f;
            float qteTime = 4f;

            // Wait for a physics frame before actually starting the cart.
            yield return new WaitForFixedUpdate();

            while (timeout < qteTime)
            {
                // While paused, the loop only waits and adds no time or force.
                if (Time.timeScale <= 0f)
                {
                    yield return new WaitForFixedUpdate();
                    continue;
                }

                timeout += Time.fixedDeltaTime;

                if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.SledStart))
                {
                    puzzle.RegisterPress();
                }

                // Turns the fixed step into unscaled time for the smoothing; a 0.02 s step at
                // timeScale 0.5 gives 0.04 s.
                var deltaTime = Time.fixedDeltaTime / Time.timeScale;
                puzzle.Update(new ButtonSmashing.TickInput { DeltaTime = deltaTime });

                // The push per step is intensity × LugeBasePushingForce × fixedDeltaTime; an
                // intensity of 1 with a 0.02 s step gives 2.
                lugeRigidbody.AddRelativeForce(
                    0,
                    0,
                    (float) puzzle.CurrentState.Intensity * LugeBasePushingForce * Time.fixedDeltaTime,
                    ForceMode.Force);

                yield return new WaitForFixedUpdate();
            }

            Phase02Button.Hide(false);

            // enable visibility of speed
            GeneralUI.ShowSpeed();

            // final phase: QTE to lay-down the right time
            bool wasPerfectStart = false;
            // timeout is reused and set back to zero for the one-second lay-down window.
            timeout = 0f;
            {
                float neededTime = 0f;
                bool qteFinished = false;
                qteTime = 1f;

                Phase03Down.Show();
                while (timeout < qteTime)
                {
                    if (Time.timeScale <= 0f)
                    {
                        yield return null;
                        continue;
                    }

                    timeout += Time.unscaledDeltaTime;

                    if (qteFinished)
                    {
                        yield return null;
                        continue;
                    }

                    neededTime += Time.unscaledDeltaTime;
                    // Same timing rules as PreloadingQTECoroutine: unscaled time, frozen while
                    // paused, and a rating of 0 if there is no press.
                    Phase03Down.UpdateTiming(neededTime / qteTime);

                    if (rewiredPlayer.GetButtonDown(RewiredConsts.Action.SledDown))
                    {
                        qteFinished = true;
                        Phase03Down.Hide(false);
                        // exit while loop
                        break;
                    }

                    yield return null;
                }

                if (!qteFinished)
                {
                    // Controller wurde nicht gedrückt. Animated Fazit einblenden!
                    Phase03Down.Hide(true);
                    neededTime = 0f;
                }

                // Ergebnis berechnen
                float qteRating = neededTime / qteTime;

                // A press 0.85 s into the 1 s window gives 0.85, which adds an impulse of 170 with
                // the default LaydownMaxImpulse.
                Log.I("Lay-down rating: {0:P1}", qteRating);

                // Damit es zu keinen wackler der kamera kommt musste wird der impuls im fixed update gewartet
                yield return new WaitForFixedUpdate();

                // The impulse is applied after the fixed-update wait so that it lands in a physics
                // step.
                luge.Vehicle.VehicleRigidbody.AddRelativeForce(
                    0,
                    0,
                    LaydownMaxImpulse * qteRating,
                    ForceMode.Impulse);

                // Only a press later than 0.9 s into the window counts as a perfect start.
                if (qteRating > 0.9f)
                {
                    wasPerfectStart = true;
                }
            }

            luge.LayDown(wasPerfectStart);
            // Steering is enabled only after the lay-down, so input during the start phases is not
            // used for steering.
            ControlsUI.EnableControls();

            yield return null;

            // -------------------------SCHLITTEN ENDE------------------------------//

            WGAchievementUnlocker au = CommonAchievementUnlocker.Instance as WGAchievementUnlocker;
        
            //Controll of full Speed
            while (!reachedFinish && !hasCrashed)
            {
                // The speed achievement is checked only in singleplayer.
                if (PersistentApplicationManager.Instance.IsSingleplayer)
                {
                    // Converts m/s to km/h; 30 m/s is 108 km/h.
                    if (luge.Vehicle.VehicleRigidbody.velocity.magnitude*3.6f >= au.WG_HighSpeedKMH)
                    {
                        Achievements.Instance.Unlock(au.WG_HighSpeed);
                    }
                }
                
                yield return null;
            }

            // Stopping the time loop here keeps playerTime at the finish value, or at the crash
            // value.
            if (updateTimeLoop != null)
            {
                StopCoroutine(updateTimeLoop);
                updateTimeLoop = null;
            }

            // ----------GameLogic Zeit mitteilen---------------------//
            if (hasCrashed)
            {
                // A crashed run is recorded with time 0, and the foul notice stays up for one
                // second.
                result.TimeInSeconds = 0;
                FoulUI.Show();
                yield return new WaitForSeconds(1f);
            }
            else
            {
                result.TimeInSeconds = playerTime;
            }

            ControlsUI.DisableControls();
            GeneralUI.Hide();
            yield return ScreenFader.WaitForFadeOut("Fade");
        
        
            // Waits for the fade to finish before the athlete is hidden.
            yield return ScreenFader.WaitForScreenFade();
        
            // ------------------- REMOVE CRAP ---------------------------- //
            if (updateLoop != null)
            {
                // The HUD loop runs until this point, so crash detection and speed display stay
                // live through the fade.
                StopCoroutine(updateLoop);
                updateLoop = null;
            }

            playerCharacter.SetActive(false);
            yield return null;

            // Holds here while the game is paused, so the realtime wait that follows does not run
            // during a pause.
            while (Time.timeScale == 0)
            {
                yield return null;
            }

            // Realtime wait, so its length does not depend on timeScale.
            yield return new WaitForSecondsRealtime(2f);

            //Wir warten hier bis das Screen fade abgeschlossen ist
            yield return ScreenFader.WaitForFadeIn("Fade");
        }

        /// <summary>
        /// Runs every frame until it is stopped. It feeds the HUD with the speed in km/h and
        /// latches hasCrashed, which is cleared again only by the next ShowImplementation.
        /// </summary>
        private IEnumerator UpdateLoop(GameLogicModeIcedTrackDriving.IcedTrackPlayerState player, GameLogicModeIcedTrackDriving gameLogic)
        {
            while (true)
            {
                // update UI stuff
                GeneralUI.UpdateData(player.attemptIndex, gameLogic.NumberOfAttempts, player.AttemptTimes, playerTime, Athletes[player.Index].GetComponent<Rigidbody>().velocity.magnitude*3.6f, 150f);

                // The flag is only ever set here, so a crash ends the ride wait in
                // ShowImplementation.
                if (luge.DidCrash)
                {
                    hasCrashed = true;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Adds scaled frame time to playerTime while not paused, and tells the luge each frame
        /// whether it is on the perfect line.
        /// </summary>
        private IEnumerator UpdateTimeLoop()
        {
            while (true)
            {
                if (Time.timeScale > 0)
                {

                    // The flag is cleared each frame, so it holds only while a check in the same
                    // frame succeeds.
                    isInPerfectLine = false;
            
                    // accumulated running time
                    playerTime += Time.deltaTime;
            
                    if (playerJumped && !reachedFinish)
                    {
                        Vector3 up = vehicle.transform.TransformDirection(Vector3.up);
                        // Counts as on the line if the layer is hit within 1 m below, along the
                        // sled's own up axis, or within a 1 m sphere around the sled.
                        if (Physics.Raycast(vehicle.transform.position, -up, out var _, 1f, LayerMask.GetMask("PerfectLine")) ||
                            Physics.CheckSphere(vehicle.transform.position, 1f, LayerMask.GetMask("PerfectLine")))
                        {
                            isInPerfectLine = true;
                        }
                    }

                    if (isInPerfectLine && playerJumped && !reachedFinish)
                    {
                        luge.IsOnPerfectLine = true;
                    }
                    else
                    {
                        luge.IsOnPerfectLine = false;
                    }
                }
            
                yield return null;
            }
        }

        /// <summary>
        /// Shared handler for the finish and all sector triggers; finish hits only set the flag,
        /// and sector hits record split times.
        /// </summary>
        private void OnTriggerEntered(Collider other)
        {
            // --------------Finish-------------------- //
            if (other == FinishCollider)
            {
                reachedFinish = true;
                return;
            }

            // -------------- Sectors -------------------- //
            if (other.transform.parent != Sectors.transform)
            {
                // Ignores colliders that are not direct children of the sector group.
                return;
            }

            int sectorIndex = 0;
            // Finds the index of the trigger within the sector list, so that times are stored by
            // sector order.
            for (sectorIndex = 0; sectorIndex < Sectors.Sectors.Count; ++sectorIndex)
            {
                if (other.gameObject == Sectors.Sectors[sectorIndex].Trigger)
                {
                    break;
                }
            }

            // Stores the time since the start as this sector's split in the current result.
            currentTargetResult.SectorTimings[sectorIndex] = playerTime;

            if (bestAttempt != null)
            {
                float timeBest = bestAttempt.Value.SectorTimes[sectorIndex];
                float delta = playerTime - timeBest;
                // A run at 31.2 s against a best of 31.5 s gives a delta of -0.3, so the first
                // argument is true and the second is 1; a slower split passes 2.
                GeneralUI.ShowSplitTime(delta < 0, delta > 0 ? 2 : 1, delta);
            }
        }

        /// <summary>
        /// Ratings of 0.8 and above show Perfect, 0.6 and above Good, 0.4 and above Okay, and
        /// anything lower Poor; 0.59 shows Okay.
        /// </summary>
        private void DisplayRating(float rating)
        {
            if (rating >= 0.8f)
            {
                Perfect.Show();
            }
            else if (rating >= 0.6f)
            {
                Good.Show();
            }
            else if (rating >= 0.4f)
            {
                Okay.Show();
            }
            else
            {
                Poor.Show();
            }
        }

        private void OnValidate()
        {
            // Runs when values change in the inspector; a step of 0.5 with a window of 0.8 is
            // raised to 0.8.
            PreloadingQTEStepDuration = Mathf.Max(PreloadingQTEStepDuration, PreloadingQTEReactionTime);
        }
    }
}
