using Rewired;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VALTERO.Localization;
using static SportGamesCollection.UI.GameUI.SkiJump.SkiJumpCharReset.Skier;

namespace SportGamesCollection.UI.GameUI.SkiJump
{
    public class SkiJumpCharReset : MonoBehaviour
    {
        /// <summary>
        /// Per-skier tuning and runtime state, shared with other scripts through the static
        /// CurrentSkier.
        /// </summary>
        public class Skier
        {
            //eng: Skier to be used in other scripts. Feel free to change this to source your data properly.
            //ger: SkiSpringer der in anderen Skripten verwendet wird. Zögern Sie nicht, diesen Code durch Ihre eigene Datenquelle zu ersetzen.
            public static Skier CurrentSkier;

            //eng: the input data
            //ger: die Eingabe Information
            public Rewired.Player Player;
            /// <summary>
            /// The constructors never set this property, so it stays null for every instance
            /// created here.
            /// </summary>
            public BaseGameLogicModeSkiJump.SkiJumpPlayerState PlayerState { get; private set; }

            //eng: Current State (if all is set correctly: logic )
            //ger: Aktueller Status (wenn alles korrekt eingestellt ist: Logik)
            public StartComment CurrentStartComment = StartComment.None;
            public Phases CurrentPhase = Phases.None;
            public bool ResetPlayer;
            public bool Finished;
            public bool Foul;
            public bool ChangedPhase = false;

            //eng: Frontend vars
            //ger: Frontend Variabeln 
            public float StartCountdown = 0f;
            public Vector3 PlayerStartPos;
            public Vector3 PlayerRotation;
            public int StartWindRotatonSpeedMin;
            public int StartWindRotatonSpeedMax;
            public int StartWindStrengthMin;
            public int StartWindStrengthMax;
            public float PushBarRotationSpeed;
            public float CurrentHeight = 0;
            public float WindRotation = 0;
            public float WindStrenght = 0;
            public float PushStrength = 0;
            public Result currentResult;

            //eng: Comment Difference variables
            //ger: Variablen für die Kommentar-Differenzen.
            public float EndOfRampZ;
            public float JumpCommentDiff;
            public float OutOfFlightPoseTimeDiff;

            //eng: Wind during flight vars
            //ger: Wind während des Flugs Variablen
            public int WindMinLength;
            public int WindMaxLength;
            public int WindMinStrength;
            public int WindMaxStrength;
            public int MinTimeBetweenWinds;
            public int MaxTimeBetweenWinds;
            public float FailingValueForUI = 0;
            public float TimeTillFoul;
            public bool PushLeftInFlight;
            public bool PushRightInFlight;

            //eng: Landing vars
            //ger: Landungs Variabeln
            public bool EnableLanding = false;

            public Vector3 JumpButtonAnchor;

            /// <summary>
            /// The state passed in is not used. Input is always bound to Rewired player 0 until
            /// FindPlayerControls is called.
            /// </summary>
            public Skier(BaseGameLogicModeSkiJump.SkiJumpPlayerState playerState)
            {
                //eng: Sets up controls.
                //ger: Stellt die Kontrollen ein.
                Player = ReInput.players.GetPlayer(0);
            }

            public void FindPlayerControls(BaseGameLogicModeSkiJump.SkiJumpPlayerState playerState)
            {
                //eng: Sets up controls.
                //ger: Stellt die Kontrollen ein.
                Player = ReInput.players.GetPlayer(playerState.Description.ControllingReWiredPlayerId);
            }

            public enum Phases
            {
                None,
                PreStart,
                Start,
                InRun,
                Jump,
                InFlight,
                Landing,
                Finish
            }

            public enum StartComment
            {
                None,
                Perfect,
                Good,
                Okay,
                Poor
            }

            /// <summary>
            /// Clears only the per-jump state. Tuning values, PushStrength, CurrentHeight,
            /// currentResult and ResetPlayer are kept.
            /// </summary>
            public void Reset()
            {
                CurrentStartComment = StartComment.None;
                CurrentPhase = Phases.None;
                Finished = false;
                Foul = false;
                ChangedPhase = false;

                //vars
                WindRotation = 0;
                WindStrenght = 0;
                FailingValueForUI = 0;
                PushLeftInFlight = false;
                PushRightInFlight = false;
                EnableLanding = false;
            }

            public struct Result
            {
                public float Distance;
                public float JumpMultiplicator;
                public float FlightMultiplicator;
                public float TotalPoints;
            }
        }

        private GameObject currentAthlete;

        [Tooltip("The position the player starts.")]
        public Vector3 PlayerStartPos;

        [Tooltip("The rotation of the character. The skier should touch the ramp.")]
        public Vector3 PlayerRotation;

        [Tooltip("The minimal rotation speed of the wind arrow.")]
        public int StartWindRotatonSpeedMin;
        [Tooltip("The maximal rotation speed of the wind arrow.")]
        public int StartWindRotatonSpeedMax;

        [Tooltip("The minimal strenght of the wind at start.")]
        public int StartWindStrengthMin = 1;
        [Tooltip("The maximal strenth of the wind  at start")]
        public int StartWindStrengthMax = 10;

        [Tooltip("The speed the push bar slider moves up and down.")]
        public float PushBarFillSpeed;

        [Tooltip("The Z value of the end of the ramp (for rating).")]
        public float EndOfRampZ;

        [Tooltip("The distance the player can jump before the end of the ramp before he gets the next comment.")]
        public float JumpCommentDiff;
        [Tooltip("The time the player can stay out of flight pose till he gets the next comment.")]
        public float OutOfFlightPoseTimeDiff;

        [Tooltip("The minimal duration of the sidewinds during flight.")]
        public int WindMinLength;
        [Tooltip("The maximal duration of the sidewinds during flight.")]
        public int WindMaxLength;
        [Tooltip("The minimal strength of the sidewinds during flight.")]
        public int WindMinStrength;
        [Tooltip("The maximal strength of the sidewinds during flight.")]
        public int WindMaxStrength;
        [Tooltip("The minimal time between the sidewinds during flight.")]
        public int MinTimeBetweenWinds;
        [Tooltip("The maximal time between the sidewinds during flight.")]
        public int MaxTimeBetweenWinds;
        [Tooltip("The time the player can stay out of the flight pose before he gets a foul.")]
        public float TimeTillFoul;

        public Transform JumpButtonAnchor;

        /// <summary>
        /// This runs in Awake, before the UI Start methods, so UI code can read CurrentSkier. The
        /// static survives scene loads, so tuning values from this instance overwrite those of the
        /// previous scene.
        /// </summary>
        private void Awake()
        {
            /*/eng: Since we need state for the UI (eg camera zoom changes depending on the player distance), we set up the skier before the UI. 
            ger: Da wir einen Zustand für die Benutzeroberfläche benötigen (z. B. hängt der Kamerazoom von der Entfernung des Spielers ab), richten wir den SkiSpringer vor der Benutzeroberfläche ein.*/
            if (Skier.CurrentSkier == null)
            {
                // A placeholder state is used when no skier exists yet. It is only passed to the
                // constructor, which ignores it.
                BaseGameLogicModeSkiJump.SkiJumpPlayerState hackPlayerState = new BaseGameLogicModeSkiJump.SkiJumpPlayerState(2);
                Skier.CurrentSkier = new Skier(hackPlayerState);
            }

            Skier.CurrentSkier.Reset();

            //eng: Updates all the frontend vars for use by the skier.
            //ger: Aktualisiert alle Frontend-Vars für den Gebrauch durch den Skifahrer.
            Skier.CurrentSkier.PlayerStartPos = PlayerStartPos;
            Skier.CurrentSkier.PlayerRotation = PlayerRotation;   
            Skier.CurrentSkier.StartWindRotatonSpeedMin = StartWindRotatonSpeedMin;
            Skier.CurrentSkier.StartWindRotatonSpeedMax = StartWindRotatonSpeedMax;
            Skier.CurrentSkier.StartWindStrengthMin = StartWindStrengthMin;
            Skier.CurrentSkier.StartWindStrengthMax = StartWindStrengthMax;
            // The push-bar speed is copied into PushBarRotationSpeed, which the general UI adds to
            // the bar's normalized value every call.
            Skier.CurrentSkier.PushBarRotationSpeed = PushBarFillSpeed;
            Skier.CurrentSkier.EndOfRampZ = EndOfRampZ;
            Skier.CurrentSkier.JumpCommentDiff = JumpCommentDiff;
            Skier.CurrentSkier.OutOfFlightPoseTimeDiff = OutOfFlightPoseTimeDiff;

            Skier.CurrentSkier.WindMinLength = WindMinLength;
            Skier.CurrentSkier.WindMaxLength = WindMaxLength;
            Skier.CurrentSkier.WindMinStrength = WindMinStrength;
            Skier.CurrentSkier.WindMaxStrength = WindMaxStrength;
            Skier.CurrentSkier.MinTimeBetweenWinds = MinTimeBetweenWinds;
            Skier.CurrentSkier.MaxTimeBetweenWinds = MaxTimeBetweenWinds;
            Skier.CurrentSkier.TimeTillFoul = TimeTillFoul;

            // Only the world position at Awake is stored. Later movement of the anchor is not
            // followed.
            Skier.CurrentSkier.JumpButtonAnchor = JumpButtonAnchor.position;
        }

        private void Update()
        {
            // Other scripts request a reset through this flag. It is handled once per frame and
            // then cleared.
            if (Skier.CurrentSkier.ResetPlayer)
            {
                Skier.CurrentSkier.Reset();

                Skier.CurrentSkier.ResetPlayer = false;
            }
        }
    }
}
