/*
 * Keeps the per-run state of the current skier and resets the course. The nested Skier holds one
 * static CurrentSkier whose public flags form a shared channel that other components set or read;
 * the countdown, for example, reads Three, Two, One and Go. The MonoBehaviour creates that skier
 * if none exists, binds it to this scene's start gate and light, and registers the gate animators.
 * Each frame it merges the gate hit and pass flags, restores the course when ResetPlayer is set,
 * and triggers the start gate while OpenGate is set.
 */
using System;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.Audio;
using SportGamesCollection.GameLogic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using VALTERO.Audio;
using VALTERO.Localization;
using Random = UnityEngine.Random;


namespace SportGamesCollection.UI.GameUI.Skiing
{
    public class SkiingCharReset : MonoBehaviour
    {
        public class Skier
        {
            public enum StartComment
            {
                None,
                Perfect,
                Good,
                Okay,
                Poor,
            }

            /// <summary>
            /// Static, so the same skier and its flags outlive any single instance of this
            /// component.
            /// </summary>
            public static Skier CurrentSkier;
            public Player Player;
            public GameObject StartGate;
            public GameObject StartLight;

            /// <summary>
            /// Names of gate animators not yet passed; filled from the Gates object in Start and
            /// again on each player reset.
            /// </summary>
            public List<String> NotPassedGates;

            public BaseGameLogicModeSkiing.SkiingPlayerState PlayerState { get; private set; }
            public bool Ready;
            public bool Three;
            public bool Two;
            public bool One;
            public bool Go;
            public StartComment CurrentStartComment;
            public bool Finished;
            public bool Foul;
            public float CurrentSpeed;
            public bool GateMissed;
            public bool GatePassed;
            public bool ResetPlayer;
            public bool OpenGate;
            public int PassedGates;
            public int MissedGates;
            public int MaxGates;
            public bool GateHit;
            public bool GateHitRight;
            public bool GateHitLeft;
            public bool GateHitAndPassed;
            public bool ShowAccButton;
            public bool StopTimer;

            /// <summary>
            /// Starts on Rewired player 0; the playerState argument is not stored here, and
            /// FindPlayerControls switches to the player's own Rewired id.
            /// </summary>
            public Skier(BaseGameLogicModeSkiing.SkiingPlayerState playerState) {
                Player = ReInput.players.GetPlayer(0);
                NotPassedGates = new List<string>();
            }

            public void FindPlayerControls(BaseGameLogicModeSkiing.SkiingPlayerState playerState) {
                Player = ReInput.players.GetPlayer(playerState.Description.ControllingReWiredPlayerId);
            }

            /// <summary>
            /// Clears the run flags, counters and gate list, while GatePassed, MaxGates, Player and
            /// the gate references keep their values. The start gate and light used are those of
            /// the static CurrentSkier, which has to be set before this is called.
            /// </summary>
            public void Reset() {
                Ready = false;
                Three = false;
                Two = false;
                One = false;
                Go = false;
                CurrentStartComment = StartComment.None;
                Finished = false;
                Foul = false;
                CurrentSpeed = 0.0f;
                GateMissed = false;
                ResetPlayer = false;
                OpenGate = false;
                PassedGates = 0;
                MissedGates = 0;
                GateHit = false;
                GateHitRight = false;
                GateHitLeft = false;
                GateHitAndPassed = false;
                ShowAccButton = false;
                NotPassedGates = new List<string>();
                StopTimer = false;
                
                if (CurrentSkier.StartGate != null) {
                    // Drops any pending Go trigger and jumps straight back to the closed gate and
                    // red light states.
                    CurrentSkier.StartGate.GetComponent<Animator>().ResetTrigger("Go");
                    CurrentSkier.StartGate.GetComponent<Animator>().Play("StartingBox01GateClosed");
                }
                if (CurrentSkier.StartLight != null) {
                    CurrentSkier.StartLight.GetComponent<Animator>().ResetTrigger("Go");
                    CurrentSkier.StartLight.GetComponent<Animator>().Play("SignalLight01Red");
                }
            }
        }

        Animator[] gateList;

        GameObject currentAthlete;

        public GameObject startGate;

        public GameObject startLight;

        void Start() {
            // Created only when no skier exists yet, so later instances reuse it; CurrentSkier has
            // to exist before Reset is called.
            if (Skier.CurrentSkier == null) {
                var skiingPlayerState =
                    new BaseGameLogicModeSkiing.SkiingPlayerState(2); // NumberOfAttempts of the ski modes
                Skier.CurrentSkier = new Skier(skiingPlayerState);
            }
            Skier.CurrentSkier.Reset();
            // Assigned after Reset, so the Reset above acts on whatever gate and light the skier
            // referenced before.
            Skier.CurrentSkier.StartGate = startGate;
            Skier.CurrentSkier.StartLight = startLight;
            Skier.CurrentSkier.PassedGates = 0;
            Skier.CurrentSkier.MissedGates = 0;
            // Requires a scene object named Gates; every Animator under it, including one on Gates
            // itself, is treated as a gate.
            gateList = GameObject.Find("Gates").GetComponentsInChildren<Animator>();
            foreach (Animator gate in gateList) {
                Skier.CurrentSkier.NotPassedGates.Add(gate.name);
            }

            // MaxGates is one less than the number of animators found.
            Skier.CurrentSkier.MaxGates = gateList.Length - 1;
        }

        void Update() {
            // A hit and a pass seen in the same frame become one GateHitAndPassed event; both
            // inputs are cleared so each pair produces it once.
            if (Skier.CurrentSkier.GateHit && Skier.CurrentSkier.GatePassed) {
                Skier.CurrentSkier.GateHitAndPassed = true;
                Skier.CurrentSkier.GateHit = false;
                Skier.CurrentSkier.GatePassed = false;
            }

            // Reset empties NotPassedGates, so each gate name is added back after its animator is
            // returned to idle. Both the downhill and the slalom idle states are requested, so
            // either gate type is covered.
            if (Skier.CurrentSkier.ResetPlayer) {
                Skier.CurrentSkier.Reset();
                Skier.CurrentSkier.ResetPlayer = false;
                foreach (Animator gate in gateList) {
                    gate.Play("DownhillGate01Idle");
                    gate.Play("SlalomGate01Idle01");
                    Skier.CurrentSkier.NotPassedGates.Add(gate.name);
                }
            }

            // OpenGate is not cleared here, so Go is triggered on every frame it stays set. The
            // null checks use the skier's references while the triggers use this component's
            // fields, which Start made the same objects.
            if (Skier.CurrentSkier.OpenGate) {
                if (Skier.CurrentSkier.StartGate != null) {
                    startGate.GetComponent<Animator>().SetTrigger("Go");
                }

                if (Skier.CurrentSkier.StartLight != null) {
                    startLight.GetComponent<Animator>().SetTrigger("Go");
                }
            }
        }
    }
}
