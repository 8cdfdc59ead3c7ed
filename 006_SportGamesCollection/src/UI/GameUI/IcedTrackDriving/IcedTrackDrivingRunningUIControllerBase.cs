/*
 * Abstract base for the UI shown while an iced-track run is in progress. It holds
 * inspector-assigned references (general UI, foul shouts, athlete objects, start transform,
 * sectors, finish collider and four rating comments) and protected run state for subclasses to
 * use. Callers drive it only through Show, which runs the subclass's ShowImplementation as a
 * nested coroutine on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using VALTERO.Localization;

using SportGamesCollection.UI.GameUI.Common;

using SportGamesCollection.Localization;

using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.GameLogicModeIcedTrackDriving;
using SportGamesCollection.GameLogic.IceTrackCommon;
using SportGamesCollection.GameLogic.Bobsled;

namespace SportGamesCollection.UI.GameUI.IcedTrackDriving
{
    public abstract class IcedTrackDrivingRunningUIControllerBase : MonoBehaviour
    {
        [System.Serializable]
        public struct RunTweaks
        {
            public float VelocityRunupFactor;       
            public float ExpectedButtonFrequency;   
            public float ButtomMashIntensityScale;  
        }

        /// <summary>
        /// Inspector default; the initializer gives all three struct fields a value, so a fresh
        /// component starts with these numbers rather than zeros.
        /// </summary>
        public RunTweaks TweaksForRun = new RunTweaks()
        {
            ButtomMashIntensityScale = 20,
            ExpectedButtonFrequency = 10,
            VelocityRunupFactor = 2.2f,
        };

        public IcedTrackDrivingGeneralUIController GeneralUI;


        public FoulShoutUIController FoulUI;


        public GameObject[] Athletes;


        public Transform StartPosition;
        public SectorGroup Sectors;
        public Collider FinishCollider;

        public RatingCommentUIController Perfect;
        public RatingCommentUIController Good;
        public RatingCommentUIController Okay;
        public RatingCommentUIController Poor;


        /// <summary>
        /// Per-run flags kept protected for subclasses; nothing in this class resets them between
        /// runs.
        /// </summary>
        protected bool playerJumped, reachedFinish, isInPerfectLine, hasCrashed;

        protected RunResult currentTargetResult;
        protected float playerTime;
        /// <summary>
        /// Nullable. The Show parameter of the same name shadows this field, so the field changes
        /// only if a subclass assigns it.
        /// </summary>
        protected IcedTrackPlayerState.Attempt? bestAttempt;

        protected IceTrackVehicle vehicle;   

        public IEnumerator Show(GameLogicModeIcedTrackDriving gameLogic, IcedTrackPlayerState player, RunResult result, IcedTrackPlayerState.Attempt? bestAttempt)
        {
            // Yielding on the started coroutine makes the caller wait for the subclass's whole
            // sequence. That coroutine belongs to this MonoBehaviour, so disabling or destroying
            // the component stops the sequence.
            yield return StartCoroutine(ShowImplementation(gameLogic, player, result, bestAttempt));
        }
        protected abstract IEnumerator ShowImplementation(GameLogicModeIcedTrackDriving gameLogic, IcedTrackPlayerState player, RunResult result, IcedTrackPlayerState.Attempt? bestAttempt);
    }
}
