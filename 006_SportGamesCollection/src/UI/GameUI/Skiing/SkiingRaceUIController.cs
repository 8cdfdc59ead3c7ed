/*
 * Shows the in-race HUD: speed, running time, gate counts, start comments, and the penalty and
 * fail panels. It reads and clears event flags on SkiingCharReset.Skier.CurrentSkier, so each gate
 * event or start comment is shown once. The race timer lives here: Show resets it when the logic
 * fires OnCountdownAtGO, UpdateTimer adds to it, AddTwoSeconds adds a penalty, and the skiing UI
 * controller uses the returned total as the race time.
 */
using UnityEngine;
using SportGamesCollection.GameLogic;
using TMPro;


using VALTERO.Localization;

namespace SportGamesCollection.UI.GameUI.Skiing
{
public class SkiingRaceUIController : MonoBehaviour
{

	[Tooltip("GeneralUICanvas")]
	public GameObject CanvasRoot;
	[Tooltip("FailCanvas")]
	public GameObject FailCanvasRoot;
	[Tooltip("RatingCommentCanvas")]
	public GameObject CommentCanvasRoot;
	public GameObject CommentPerfectRoot;
	public GameObject CommentGoodRoot;
	public GameObject CommentOkayRoot;
	public GameObject CommentPoorRoot;

	public SkiingGeneralUIController GeneralUI;
	public BaseGameLogicModeSkiing GameLogic;

	public TextMeshProUGUI CurrentSpeed;
	public TextMeshProUGUI CurrentTimeMinNSec;
	public TextMeshProUGUI CurrentTimeHundredth;
	public TextMeshProUGUI PassedGates;
	public TextMeshProUGUI MaxGates;

	/// <summary>
	/// Running race time in seconds; the three fields below hold its minute, second and hundredth
	/// parts from the last UpdateTimer call.
	/// </summary>
	private float currentTimer;
	private int currentMin;
	private int currentSec;
	private int currentHundredth;
	
	private void Start()
	{
		currentTimer = 0.0f;
		currentMin = 0;
		currentSec = 0;
		currentHundredth = 0;

		// Show runs when the countdown reaches GO.
		GameLogic.OnCountdownAtGO.AddListener(Show);
	}

	public void StartComment()
	{
        // All four comment panels are hidden first, so only the matching one is left on.
        CommentCanvasRoot.SetActive(true);
        CommentPerfectRoot.SetActive(false);
        CommentGoodRoot.SetActive(false);
        CommentOkayRoot.SetActive(false);
        CommentPoorRoot.SetActive(false);

        if (SkiingCharReset.Skier.CurrentSkier.CurrentStartComment == SkiingCharReset.Skier.StartComment.Perfect)
        {
            CommentPerfectRoot.SetActive(true);
            CommentPerfectRoot.GetComponent<Animator>().SetTrigger("Enable");
        }
        else if (SkiingCharReset.Skier.CurrentSkier.CurrentStartComment == SkiingCharReset.Skier.StartComment.Good)
        {
            CommentGoodRoot.SetActive(true);
            CommentGoodRoot.GetComponent<Animator>().SetTrigger("Enable");
        }
        else if (SkiingCharReset.Skier.CurrentSkier.CurrentStartComment == SkiingCharReset.Skier.StartComment.Okay)
        {
            CommentOkayRoot.SetActive(true);
            CommentOkayRoot.GetComponent<Animator>().SetTrigger("Enable");
        }
        else if (SkiingCharReset.Skier.CurrentSkier.CurrentStartComment == SkiingCharReset.Skier.StartComment.Poor)
        {
            CommentPoorRoot.SetActive(true);
            CommentPoorRoot.GetComponent<Animator>().SetTrigger("Enable");
        }

        // Reset to None so the same comment is not shown again on the next call.
        SkiingCharReset.Skier.CurrentSkier.CurrentStartComment = SkiingCharReset.Skier.StartComment.None;
    }

    public void GateMissed()
    {
        CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("PenaltyTime");
    }

    public void UpdateGates()
    {
        // The pass animation plays and the count updates for any gate event; all flags are then
        // cleared, so the next call reacts only to new events.
        if (SkiingCharReset.Skier.CurrentSkier.GateHit || SkiingCharReset.Skier.CurrentSkier.GatePassed || SkiingCharReset.Skier.CurrentSkier.GateMissed || SkiingCharReset.Skier.CurrentSkier.GateHitAndPassed)
        {
            CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("PassGate");
            PassedGates.text = string.Format("{0}", SkiingCharReset.Skier.CurrentSkier.PassedGates);
        }

        SkiingCharReset.Skier.CurrentSkier.GateHit = false;
        SkiingCharReset.Skier.CurrentSkier.GateHitLeft = false;
        SkiingCharReset.Skier.CurrentSkier.GateHitRight = false;
        SkiingCharReset.Skier.CurrentSkier.GateHitAndPassed = false;
        SkiingCharReset.Skier.CurrentSkier.GatePassed = false;
        SkiingCharReset.Skier.CurrentSkier.GateMissed = false;
    }

    public void GetMaxGates()
    {
        MaxGates.text = string.Format("{0}", SkiingCharReset.Skier.CurrentSkier.MaxGates);
        PassedGates.text = string.Format("{0}", SkiingCharReset.Skier.CurrentSkier.PassedGates);
    }

    public void AddTwoSeconds()
    {
        // The penalty is three seconds in the slalom mode and two in any other mode.
        if (GameLogic is GameLogicModeSlalomSkiing)
            currentTimer += 3;
        else
            currentTimer += 2;
    }

    public void UpdateSpeed(float speed)
    {
        // The speed is truncated, so 57.9 shows as 57 km/h.
        CurrentSpeed.text = string.Format($"{(int)speed} km/h");
    }

    public void GotFoul()
    {
        FailCanvasRoot.SetActive(true);
        FailCanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
    }

    public float UpdateTimer(float time)
    {
        // Adds the given seconds and splits the total: 83.47 gives 1:23 and 47 hundredths, though
        // float rounding can show one hundredth less.
        currentTimer += time;
        currentMin = (int)(currentTimer / 60);
        currentSec = (int)(currentTimer % 60);
        currentHundredth = (int)((currentTimer - (currentMin*60) - currentSec) * 100);

        CurrentTimeMinNSec.text = string.Format("{0}:{1}", currentMin, currentSec.ToString("00"));
        CurrentTimeHundredth.text = currentHundredth.ToString("00");

        return currentTimer;
    }

	public void Show()
	{
		StartCoroutine(GeneralUI.Show());
        
        if (GameLogic is SportGamesCollection.GameLogic.GameLogicModeSlalomSkiing)
            GeneralUI.ShowSlalomControls();

        // The timer is zeroed before the zero-second update, so the display starts at 0:00 and 00.
        currentTimer = 0.0f;

        UpdateSpeed(0.0f);
        UpdateTimer(0.0f);
        GetMaxGates();

		CanvasRoot.SetActive(true);

		CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Enable");
        // Clears the skier's Go flag once the HUD is shown.
        SkiingCharReset.Skier.CurrentSkier.Go = false;
    }

    public void BeginButtonSmashing()
    {
        CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("ButtonSmashing");
    }

    public void Hide()
	{
		CanvasRoot.SetActive(false);
	}

}

}
