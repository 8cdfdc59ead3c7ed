/*
 * Drives one curling athlete's Animator from two inputs: the role given with SetRole and the match
 * phase passed to SetPhase, which hands off to a handler for that role. SetRole should come before
 * SetPhase, because the phase handlers branch on the stored role. The Rigidbody is kept kinematic,
 * so physics never moves the athlete, and sweepers are placed in code beside the stone read from
 * the shared current match. Two UnityEvents tell listeners when the stone is released and when the
 * thrower enters the throw line trigger.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.UI.GameUI.Curling
{
  public class CurlingAthlete : MonoBehaviour
  {

    /// <summary>
    /// The job this athlete has for the current stone; each value picks its own idle animation and
    /// phase handler.
    /// </summary>
    public enum AthleteRoles
    {
      Throw,
      SweepLeft,
      SweepRight,
      StandInBack
    }

    public MeshRenderer StoneRenderer;
    public MeshRenderer StoneRendererLOD;
    private Animator animator;
    private Rigidbody rb;
    /// <summary>
    /// Holds Throw until SetRole is called, since Throw is the enum's first value.
    /// </summary>
    private AthleteRoles currentRole;

    public UnityEvent OnUnhandStone = new UnityEvent();
    public UnityEvent OnThrowTriggerEntered = new UnityEvent();

    protected GloballySharedActiveCurlingMatchData CurrentMatch
    {
      get { return GloballySharedActiveCurlingMatchData.CurrentMatch; }
    }
    
    // Use this for initialization
    void Awake ()
    {
      this.animator = GetComponent<Animator>();
      this.rb = GetComponent<Rigidbody>();

      // Kinematic, so physics forces do not move the athlete; its position is set from code
      // instead.
      this.rb.isKinematic = true;
    }


    public void SetRole(AthleteRoles role)
    {
      this.currentRole = role;

      // Each role fires an idle trigger plus StoneEnabled or StoneDisabled, and only the thrower
      // gets StoneEnabled.
      if(this.currentRole == AthleteRoles.Throw)
      {
        this.animator.SetTrigger("IdleMiddle");
        this.animator.SetTrigger("StoneEnabled");
      }
      else if(this.currentRole == AthleteRoles.SweepLeft)
      {
        this.animator.SetTrigger("IdleLeft");
        this.animator.SetTrigger("StoneDisabled");
      }
      else if (this.currentRole == AthleteRoles.SweepRight)
      {
        this.animator.SetTrigger("IdleRight");
        this.animator.SetTrigger("StoneDisabled");
      }
      else if (this.currentRole == AthleteRoles.StandInBack)
      {
        this.animator.SetTrigger("Anim");
        this.animator.SetTrigger("StoneDisabled");
      }
    }

    public void SetPhase(GloballySharedActiveCurlingMatchData.Phases phase)
    {
      // Left and right sweepers share one handler, which branches on the role only where the two
      // differ.
      switch (this.currentRole)
      {
        case AthleteRoles.Throw:
          this.ThrowerSetPhaseUpdate(phase);
          break;
        case AthleteRoles.SweepLeft:
        case AthleteRoles.SweepRight:
          this.SweeperSetPhaseUpdate(phase);
          break;
        case AthleteRoles.StandInBack:
          this.MiddleManSetPhaseUpdate(phase);
          break;
      }
    }

    public void Push()
    {
      this.animator.SetTrigger("Push");
    }

    /// <summary>
    /// Only raises OnUnhandStone; unlike UnhandStone, it changes no animator state and leaves the
    /// Rigidbody as it is.
    /// </summary>
    [UsedImplicitly]
    public void Unhand()
    {
      this.OnUnhandStone.Invoke();
    }

    public void UnhandStone()
    {
      // Release the stone, hide it, then play the unhand motion; sweepers run the same three
      // triggers when the Inrun phase begins.
      this.animator.SetTrigger("StoneUnhand");
      this.animator.SetTrigger("StoneDisabled");
      this.animator.SetTrigger("Unhand");
      this.rb.isKinematic = true;
    }

    /// <summary>
    /// Phases other than Start and Aiming leave the thrower's animator untouched.
    /// </summary>
    void ThrowerSetPhaseUpdate(GloballySharedActiveCurlingMatchData.Phases currentPhase)
    {
      switch (currentPhase)
      {
        case GloballySharedActiveCurlingMatchData.Phases.Start:
          this.animator.SetTrigger("IdleMiddle");
          this.animator.SetTrigger("StoneEnabled");
          break;
        case GloballySharedActiveCurlingMatchData.Phases.Aiming:
          this.animator.SetTrigger("StartAiming");
          break;
      }
    }

    public void SetSweepingState(bool isSweeping)
    {
      this.animator.SetBool("Sweep", isSweeping);
    }

    public void SetSweepPosition()
    {
      // Skipped once the stone is out of the game, so the athlete keeps its last position.
      if (!this.CurrentMatch.CurrentStone.OutOfGame)
      {
        if(this.currentRole == AthleteRoles.SweepLeft)
        {
          // The left sweeper goes 1.9 units to the stone's left and 2.4 ahead on z; any other role
          // gets the right-side offset of 1.9 and 1.2.
          transform.position = this.CurrentMatch.CurrentStone.transform.position + new Vector3(-1.9f, 0.0f, 2.4f);
        }
        else
        {
          transform.position = this.CurrentMatch.CurrentStone.transform.position + new Vector3(1.9f, 0.0f, 1.2f);
        }
      }
    }

    void SweeperSetPhaseUpdate(GloballySharedActiveCurlingMatchData.Phases currentPhase)
    {
      switch (currentPhase)
      {
        case GloballySharedActiveCurlingMatchData.Phases.Start:
          if(this.currentRole == AthleteRoles.SweepLeft)
          {
            this.animator.SetTrigger("IdleLeft");
            this.animator.SetTrigger("StoneDisabled");
          }
          else
          {
            this.animator.SetTrigger("IdleRight");
            this.animator.SetTrigger("StoneDisabled");
          }
          break;

        case GloballySharedActiveCurlingMatchData.Phases.Inrun:
          this.animator.SetTrigger("StoneUnhand");
          this.animator.SetTrigger("StoneDisabled");
          this.animator.SetTrigger("Unhand");
          this.rb.isKinematic = true;
          break;

        case GloballySharedActiveCurlingMatchData.Phases.Sweeping:
          this.animator.SetTrigger("Slide");
          // Places the sweeper beside the stone once, when sliding starts; this handler does not
          // repeat it every frame.
          SetSweepPosition();
          break;

        case GloballySharedActiveCurlingMatchData.Phases.TopView:
          this.animator.SetTrigger("Stop");
          // Also clears the Sweep bool that SetSweepingState sets, so sweeping does not carry over
          // to the next stone.
          this.animator.SetBool("Sweep", false);
          break;
      }
    }
    
    void MiddleManSetPhaseUpdate(GloballySharedActiveCurlingMatchData.Phases currentPhase)
    {
      switch (currentPhase)
      {
        case GloballySharedActiveCurlingMatchData.Phases.Start:
          this.animator.SetTrigger("Anim");
          this.animator.SetTrigger("StoneDisabled");
          break;
      }
    }

    public void OnTriggerEnter(Collider col)
    {
      // Matched by the collider's object name, and only the thrower reacts; sweepers entering the
      // same trigger raise nothing.
      if(col.name == "ThrowLineTrigger" && this.currentRole == AthleteRoles.Throw)
      {
        this.OnThrowTriggerEntered.Invoke();
      }
    }
  }
}
