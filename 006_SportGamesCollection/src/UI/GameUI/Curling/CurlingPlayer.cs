/*
 * Runs one player's curling turn by watching the shared match phase. Init gives four athletes
 * fixed roles (thrower, left sweeper, right sweeper, one standing in back), creates a hidden stone
 * and registers it as the match's current stone. Run then starts a coroutine that polls the shared
 * match data every frame and, when the phase differs from the cached one, runs that phase's step.
 * Subclasses supply aiming, waiting for strength, sweeping input and the top-view close condition,
 * while the base class moves phases forward by writing to the shared match data. playerTweaks must
 * be set before Init, because Init creates the stone from it, and Init must run before Run.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using VALTERO.Logging;
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Curling
{
    /// <summary>
    /// Base class for a player in the curling minigame.
    /// </summary>
    public abstract class CurlingPlayer : MonoBehaviour
    {
        protected static readonly ILogContext Log = new LogContext(nameof(CurlingPlayer));
        /// <summary>
        /// Backing field for PlayerTweaks. Init reads CurlingStone from it, and SpawnStone and
        /// InitialStoneVelocity read the offset and velocity range.
        /// </summary>
        protected CurlingPlayerTweaks playerTweaks;
        /// <summary>
        /// Athletes are addressed by fixed index: 0 throws, 1 and 2 sweep left and right, 3 stands
        /// in back. Init therefore needs at least four entries.
        /// </summary>
        protected CurlingUIController.PlayerAthletes Athletes;

        public CurlingPlayerTweaks PlayerTweaks
        {
            get => playerTweaks;
            set => playerTweaks = value;
        }
        
        /// <summary>
        /// Last phase this player reacted to. RunRoutine compares it with the shared match phase
        /// each frame, and Init resets it to None.
        /// </summary>
        private GloballySharedActiveCurlingMatchData.Phases currentPhase;
        /// <summary>
        /// Set by Init and set again from CurrentMatch.CurrentStone in SpawnStone.
        /// UpdateSweepingPhysics applies the sweeping flags to this stone.
        /// </summary>
        private CurlingStoneBehaviour stone;
        /// <summary>
        /// Written by subclasses in UpdateSweepingInput and copied each Sweeping frame into the
        /// stone and the matching sweeper athlete.
        /// </summary>
        protected bool isSweepingLeft = false;
        protected bool isSweepingRight = false;
        /// <summary>
        /// Becomes true once Unhand has spawned the stone. It ends the movement loop in Inrun and
        /// the wait in Throw, and makes ForceThrow do nothing. Only Init clears it again.
        /// </summary>
        protected bool stoneThrowed = false;
        private Material stoneMaterial;
        
        protected BaseGameLogicModeCurling.CurlingPlayerState playerState;
        protected CurlingUIController uiController;
        protected GloballySharedActiveCurlingMatchData CurrentMatch => GloballySharedActiveCurlingMatchData.CurrentMatch;

        /// <summary>
        /// Subclasses provide their own methods for aiming with the stone.
        /// </summary>
        protected abstract IEnumerator Aiming(AimingResult result);
        /// <summary>
        /// Player provides their own method for waiting until
        /// the push strength has been chosen.
        /// </summary>
        protected abstract IEnumerator WaitUntilStrengthIsChosen();
        /// <summary>
        /// Subclasses read user input to update the sweeping state.
        /// </summary>
        protected abstract void UpdateSweepingInput();

        /// <summary>
        /// Polled every frame by TopView after its one-second delay; returning true moves the match
        /// to Finish.
        /// </summary>
        protected abstract bool CanCloseTopView();
        
        /// <summary>
        /// Filled in by the subclass during Aiming. Each setter clamps the value and writes it to
        /// the shared match data at once, so the aim is visible there while it is still changing.
        /// </summary>
        public class AimingResult
        {
            private float rotation;
            private float direction;

            public AimingResult()
            {
            }
            public float Rotation
            {
                get => rotation;
                set
                {
                    // Clamped to -1..1, so a value of 1.7 is stored and shared as 1.
                    rotation = Mathf.Clamp(value, -1, 1);
                    GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentRotation = rotation;
                }
            }
            public float Direction { 
                get => direction;
                set {
                    // Clamped to -4..4, so -6 becomes -4. SpawnStone later uses the shared value
                    // as a yaw angle in degrees around Y.
                    direction = Mathf.Clamp(value, -4, 4);
                    GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentDirection = direction;
                }
            }
        }

        /// <summary>
        /// Plain holder with no clamping and no write to the match data, unlike AimingResult.
        /// </summary>
        public class StrengthResult
        {
            private float strength = 0;

            public float Strength
            {
                get => strength;
                set => strength = value;
            }
        }

        /// <summary>
        /// Sets up the athletes and stone for one player. It must run before Run, and it leaves
        /// stoneThrowed false so a new throw can happen.
        /// </summary>
        public virtual void Init(
            CurlingUIController uiController, 
            BaseGameLogicModeCurling.CurlingPlayerState state,
            CurlingUIController.PlayerAthletes athletes,
            Material stoneMaterial)
        {
            this.uiController = uiController;
            this.stoneMaterial = stoneMaterial;
            this.stoneThrowed = false;
            
            this.Athletes = athletes;
            this.playerState = state;

            // Adds CurlingAthlete to each athlete that lacks one, because every role and phase
            // call below gets it with GetComponent.
            for (int i = 0; i < Athletes.Athletes.Length ; i++)
            {
                if (Athletes.Athletes[i].GetComponent<CurlingAthlete>() == null)
                {
                    Athletes.Athletes[i].AddComponent<CurlingAthlete>();
                }
            }

            // Athlete 0 holds the stone. All four are made kinematic, so physics does not move
            // them; Inrun moves athlete 0 through its transform.
            Athletes.Athletes[0].GetComponent<Animator>().SetTrigger("StoneEnabled");
            Athletes.Athletes[0].GetComponent<Animator>().SetTrigger("IdleMiddle");
            Athletes.Athletes[0].GetComponent<Rigidbody>().isKinematic = true;
            Athletes.Athletes[0].GetComponent<CurlingAthlete>().SetRole(CurlingAthlete.AthleteRoles.Throw);

            Athletes.Athletes[1].GetComponent<Animator>().SetTrigger("StoneDisabled");
            Athletes.Athletes[1].GetComponent<Animator>().SetTrigger("IdleLeft");
            Athletes.Athletes[1].GetComponent<Rigidbody>().isKinematic = true;
            Athletes.Athletes[1].GetComponent<CurlingAthlete>().SetRole(CurlingAthlete.AthleteRoles.SweepLeft);

            Athletes.Athletes[2].GetComponent<Animator>().SetTrigger("StoneDisabled");
            Athletes.Athletes[2].GetComponent<Animator>().SetTrigger("IdleRight");
            Athletes.Athletes[2].GetComponent<Rigidbody>().isKinematic = true;
            Athletes.Athletes[2].GetComponent<CurlingAthlete>().SetRole(CurlingAthlete.AthleteRoles.SweepRight);

            Athletes.Athletes[3].GetComponent<Animator>().SetTrigger("StoneDisabled");
            Athletes.Athletes[3].GetComponent<Animator>().SetTrigger("Aim");
            Athletes.Athletes[3].GetComponent<Rigidbody>().isKinematic = true;
            Athletes.Athletes[3].GetComponent<CurlingAthlete>().SetRole(CurlingAthlete.AthleteRoles.StandInBack);
            

            // The stone stays inactive until SpawnStone places and activates it at release.
            stone = Instantiate(playerTweaks.CurlingStone).GetComponent<CurlingStoneBehaviour>();
            stone.gameObject.SetActive(false);

            CurrentMatch.CurrentStone = stone;

            // Starts from None and passes that phase to the athletes, so RunRoutine's first poll
            // reacts to any other current phase.
            SetCurrentPhase(GloballySharedActiveCurlingMatchData.Phases.None);
        }

        public void Run()
        {
            StartCoroutine(RunRoutine());
        }

        /// <summary>
        /// Only athletes 0 to 2 receive the phase; the athlete in back at index 3 is not updated.
        /// </summary>
        private void SetCurrentPhase(GloballySharedActiveCurlingMatchData.Phases phase)
        {
            currentPhase = phase;
            Athletes.Athletes[0].GetComponent<CurlingAthlete>().SetPhase(currentPhase);
            Athletes.Athletes[1].GetComponent<CurlingAthlete>().SetPhase(currentPhase);
            Athletes.Athletes[2].GetComponent<CurlingAthlete>().SetPhase(currentPhase);
        }
        
        /// <summary>
        /// Watches the current game phase and builds up the flow
        /// of the minigame with the mixed player types.
        /// </summary>
        protected IEnumerator RunRoutine()
        {
            while (true)
            {
                // Reacts once per change. While a phase step is running, the loop does not poll,
                // so phase changes made meanwhile are picked up on a later pass.
                if (currentPhase != GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentPhase)
                {
                    this.SetCurrentPhase(GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentPhase);
                    switch (currentPhase)
                    {
                        case GloballySharedActiveCurlingMatchData.Phases.None:
                            break;
                        case GloballySharedActiveCurlingMatchData.Phases.Start:
                            break;
                        case GloballySharedActiveCurlingMatchData.Phases.Aiming:

                            // Unity runs the yielded subclass coroutine to its end before
                            // continuing. The switch to StrengthSelection is seen on the next
                            // poll, and the final aim is copied to the match again.
                            var result = new AimingResult();
                            yield return Aiming(result);
                            
                            ChangePhase(GloballySharedActiveCurlingMatchData.Phases.StrengthSelection);

                            CurrentMatch.CurrentDirection = result.Direction;
                            CurrentMatch.CurrentRotation = result.Rotation;
                            break;

                        case GloballySharedActiveCurlingMatchData.Phases.StrengthSelection:
                            // Waits for the subclass to finish before moving on to Inrun.
                            yield return StartCoroutine(WaitUntilStrengthIsChosen());
                            
                            ChangePhase(GloballySharedActiveCurlingMatchData.Phases.Inrun);
                            
                            break;

                        case GloballySharedActiveCurlingMatchData.Phases.Inrun:
                            // Inrun does not change the phase itself. Sweeping is set by Throw,
                            // which ForceThrow or a subclass must start.
                            yield return Inrun();
                            break;

                        case GloballySharedActiveCurlingMatchData.Phases.Sweeping:
                            yield return Sweeping();
                            break;

                        case GloballySharedActiveCurlingMatchData.Phases.TopView:
                            yield return TopView();
                            break;
                        case GloballySharedActiveCurlingMatchData.Phases.Finish:
                            break;
                    }
                }

                // Waits one frame between polls.
                yield return null;
            }
        }

        protected void SpawnStone()
        {
            stone = CurrentMatch.CurrentStone;
            // Fixed child-index path into athlete 0's hierarchy to the bone that carries the
            // stone. Any change in that rig's child order breaks this lookup.
            GameObject stoneBone = Athletes.Athletes[0].transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(0).gameObject;
           
            var stonePosition = stoneBone.transform.position;
            // The offset is added in world axes to the bone position, so the default (0,0,1) puts
            // the stone one unit further along world z.
            stonePosition = new Vector3(stonePosition.x + playerTweaks.StoneOffset.x, stonePosition.y + playerTweaks.StoneOffset.y, stonePosition.z + playerTweaks.StoneOffset.z);
            stone.transform.SetPositionAndRotation(stonePosition, Quaternion.identity);
            stone.gameObject.SetActive(true);
            CurlingStoneBehaviour stoneBehaviour =  stone.GetComponent<CurlingStoneBehaviour>();
            // Turns the stone by CurrentDirection degrees around Y, which is in -4..4 when set
            // through AimingResult.
            stone.transform.Rotate(new Vector3(0, CurrentMatch.CurrentDirection, 0));
            // Adding the stone to ActiveStones makes it part of the standing-still check that ends
            // Sweeping.
            CurrentMatch.ActiveStones.Add(stoneBehaviour);

            
            var velocity = this.InitialStoneVelocity();
            stoneBehaviour.SetStoneMaterial(stoneMaterial);
            stoneBehaviour.GiveStoneImpulse(
                velocity: velocity,
                curving: 0,
                rotation: CurrentMatch.CurrentRotation);
            stoneBehaviour.PlayerId = playerState.Index;
            // A collision listener is added each time a stone is spawned.
            stoneBehaviour.OnCollission.AddListener(uiController.OnStoneCrashed);

        }

        /// <summary>
        /// Maps PushStrength onto the tweak range. Mathf.Lerp clamps t to 0..1, so with the
        /// defaults 16.7 and 17.4 a strength of 0.5 gives 17.05.
        /// </summary>
        private float InitialStoneVelocity()
        {
            return Mathf.Lerp(
                a: playerTweaks.StoneInitialVelocityMin,
                b: playerTweaks.StoneInitialVelocityMax,
                t: CurrentMatch.PushStrength);
        }
        
        /// <summary>
        /// Raises the ChangedPhase flag along with the new phase. RunRoutine itself only compares
        /// CurrentPhase.
        /// </summary>
        protected void ChangePhase(GloballySharedActiveCurlingMatchData.Phases phase)
        {
            CurrentMatch.ChangedPhase = true;
            CurrentMatch.CurrentPhase = phase;
        }

        protected IEnumerator Inrun()
        {
            // After the push animation starts, athlete 0 slides forward each frame at the stone's
            // starting speed until Unhand sets stoneThrowed.
            Athletes.Athletes[0].GetComponent<CurlingAthlete>().Push();
            
            while (!stoneThrowed)
            {
                Athletes.Athletes[0].transform.position += Athletes.Athletes[0].transform.forward * this.InitialStoneVelocity() * Time.deltaTime;
                yield return null;
            }
            
            yield return null;
        }
        
        private IEnumerator Sweeping()
        {
            // Wakes the current stone's rigidbody, and one frame passes before the first
            // standing-still check.
            CurrentMatch.CurrentStone.GetComponent<Rigidbody>().WakeUp();
            yield return null;
            while (true)
            {
                UpdateSweepingInput();
                UpdateSweepingPhysics();
                    
                // Ends Sweeping and moves to TopView once every stone in ActiveStones reports
                // standing still.
                if (AllStonesStandingStill())
                {
                    ChangePhase(GloballySharedActiveCurlingMatchData.Phases.TopView);
                    break;
                }
                yield return null;
            }
        }

        private bool AllStonesStandingStill()
        {
            // TrueForAll returns true for an empty list, so no active stones counts as all
            // standing still.
            return GloballySharedActiveCurlingMatchData.CurrentMatch.ActiveStones.TrueForAll(x => { return x.IsStandingStill; });
        }

        private void UpdateSweepingPhysics()
        {
            // Applies the current flags each frame: the stone gets both sides, sweeper 1 follows
            // the left flag and sweeper 2 follows the right flag.
            CurlingStoneBehaviour stoneBehaviour = this.stone.GetComponent<CurlingStoneBehaviour>();
            stoneBehaviour.SweepingLeft = this.isSweepingLeft;
            stoneBehaviour.SweepingRight = this.isSweepingRight;
            
            Athletes.Athletes[1].GetComponent<CurlingAthlete>().SetSweepPosition();
            Athletes.Athletes[1].GetComponent<CurlingAthlete>().SetSweepingState(this.isSweepingLeft);
            
            Athletes.Athletes[2].GetComponent<CurlingAthlete>().SetSweepPosition();
            Athletes.Athletes[2].GetComponent<CurlingAthlete>().SetSweepingState(this.isSweepingRight);
        }

        private IEnumerator TopView()
        {
            // Waits one second before the subclass may close the top view.
            yield return new WaitForSeconds(1f);
            while (true)
            {
                if (CanCloseTopView())
                {
                    // Writes Finish directly to the match data, with the same effect as
                    // ChangePhase.
                    GloballySharedActiveCurlingMatchData.CurrentMatch.CurrentPhase = GloballySharedActiveCurlingMatchData.Phases.Finish;
                    GloballySharedActiveCurlingMatchData.CurrentMatch.ChangedPhase = true;
                    break;
                }
                yield return null;
            }
            yield return null;
        }
                
        /// <summary>
        /// Called through the thrower's OnUnhandStone event. It spawns and launches the stone
        /// before marking the throw done.
        /// </summary>
        protected void Unhand()
        {
            this.SpawnStone();
            this.stoneThrowed = true;
        }

        protected IEnumerator Throw()
        {
            CurlingAthlete throwerAthlete = Athletes.Athletes[0].GetComponent<CurlingAthlete>();
            // The listener is attached before UnhandStone is called, so the release event reaches
            // Unhand, and it is removed once the stone is out.
            throwerAthlete.OnUnhandStone.AddListener(this.Unhand);
            throwerAthlete.UnhandStone();

            while (!stoneThrowed)
            {
                yield return null;
            }
            
            throwerAthlete.OnUnhandStone.RemoveListener(this.Unhand);

            ChangePhase(GloballySharedActiveCurlingMatchData.Phases.Sweeping);
        }

        /// <summary>
        /// Forces the stone to be throwed ignoring all further player input (Inrun phase).
        /// Intended to be used if the round runs out of time, to prevent the
        /// AI (or the player) from doing stupid things ;)
        /// </summary>
        public void ForceThrow()
        {
            // Does nothing once the stone has been released.
            if (!this.stoneThrowed) StartCoroutine(this.Throw());
        }

        /// <summary>
        /// Serializable, so the stone prefab, velocity range and offsets can be set in the
        /// inspector.
        /// </summary>
        [Serializable]
        public class CurlingPlayerTweaks
        {
            [Tooltip("Curling Stone")]
            public GameObject CurlingStone;
            [Tooltip("The minimal base thrust the stone has with the lowest strength.")]
            public float StoneInitialVelocityMin = 16.7f;
            [Tooltip("The maximal base thrust the stone has with the highest strength.")]
            public float StoneInitialVelocityMax = 17.4f;
            /// <summary>
            /// Added to the stone bone's world position when the stone spawns.
            /// </summary>
            public Vector3 StoneOffset = new Vector3(0, 0, 1);
            public float AiAngleVariation = 1f;
        }
    }
}
