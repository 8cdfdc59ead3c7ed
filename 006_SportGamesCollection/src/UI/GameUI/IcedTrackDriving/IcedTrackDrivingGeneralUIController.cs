/*
 * Drives the in-run iced track HUD: attempt counter, running timer, speed readout and bar, penalty
 * notice and split times. Awake caches the canvas animator and activates the canvas; the panels
 * are then shown and hidden by setting animator parameters. UpdateData rewrites the texts from the
 * values passed in. ShowSplitTime fills both split panels and lets a coroutine close them after
 * five seconds. Hide clears every panel flag.
 */
namespace SportGamesCollection.UI.GameUI.IcedTrackDriving {
	using SportGamesCollection.Localization;
	using UnityEngine;
	using UnityEngine.UI;
	using VALTERO.Localization;

	public class IcedTrackDrivingGeneralUIController : MonoBehaviour {
		public GameObject CanvasRoot;
		
		public TMPro.TextMeshProUGUI AttemptCounter;
		public TMPro.TextMeshProUGUI[] AttemptMinSec;
		public TMPro.TextMeshProUGUI[] AttemptHundredth;
		public TMPro.TextMeshProUGUI CurrentAttemptMinSec;
		public TMPro.TextMeshProUGUI CurrentAttemptHundredth;
		public TMPro.TextMeshProUGUI Malus;
		public TMPro.TextMeshProUGUI Speed;
		public Image SpeedBar;
		public TMPro.TextMeshProUGUI SplitFirstRank;
		public TMPro.TextMeshProUGUI SplitFirstTimeMinSec;
		public TMPro.TextMeshProUGUI SplitFirstTimeHundredth;
		public TMPro.TextMeshProUGUI SplitSecondRank;
		public TMPro.TextMeshProUGUI SplitSecondTimeMinSec;
		public TMPro.TextMeshProUGUI SplitSecondTimeHundredth;

		private Animator uiAnimator;

		
		void Awake() {
			// Passing true includes inactive children, so the animator is found even when part of
			// the canvas is disabled.
			this.uiAnimator = this.CanvasRoot.GetComponentInChildren<Animator>(true);
			CanvasRoot.SetActive(true);
		}
		
		public void UpdateData(int attempt, int totalAttempts, System.Collections.Generic.IList<float> attemptTimes, float currentTime,
			float speed, float maxSpeed) {
			// Attempt is counted from zero and shown from one; e.g. attempt 0 of 2 shows 1 and 2.
			this.AttemptCounter.text = string.Format(Localizer.Translated(Terms.UI.Game.SetCount), attempt + 1, totalAttempts);
			// 83.5 seconds gives 01:23, and the fraction 0.5 times 1000 gives 500 in the second
			// field.
			var currentMinutes = Mathf.FloorToInt(currentTime / 60f);
			var currentSeconds = Mathf.FloorToInt(currentTime - currentMinutes * 60);
			this.CurrentAttemptMinSec.text = string.Format("{0:00}:{1:00}", currentMinutes, currentSeconds);
			this.CurrentAttemptHundredth.text = string.Format("{0:00}", Mathf.FloorToInt((currentTime % 1) * 1000));
			this.Speed.text = string.Format("{0:F2}km/h", speed);
			// A speed of zero or less empties the bar; otherwise the bar fills by the speed's
			// share of maxSpeed.
			if (speed > 0) {
				this.SpeedBar.fillAmount = speed / maxSpeed;
			} else {
				this.SpeedBar.fillAmount = 0;
			}
		}

		public void ShowSpeed()
		{
			this.uiAnimator.SetBool("PanelSpeedEnabled", true);
		}
		
		public void ShowTime()
		{
			this.uiAnimator.SetBool("TimerEnabled", true);
		}

		public void Hide()
		{
			this.uiAnimator.SetBool("PanelSetsEnabled", false);
			this.uiAnimator.SetBool("PanelSpeedEnabled", false);
			this.uiAnimator.SetBool("TimerEnabled", false);
			this.uiAnimator.SetBool("SplitTimesEnabled", false);
			this.uiAnimator.SetBool("SplitTimesFirst", false);
			this.uiAnimator.SetBool("SplitTimesSecond", false);
			this.uiAnimator.SetBool("PenaltyTimeEnabled", false);
		}


		public void ShowPenaltyTime(int malus) {
			// Fires a trigger rather than setting a bool; the text shows whole seconds with a plus
			// sign.
			this.uiAnimator.SetTrigger("PenaltyTimeEnabled");
			this.Malus.text = string.Format("+{0}s", malus);
		}

		/// <summary>
		/// The sign of time marks ahead or behind. Example: -65.5 gives sign "-", minutes 1 and seconds 05,
		/// shown "-01:05".
		/// </summary>
		public void ShowSplitTime(bool isFirst, int rank, float time) {
			// Both split panels receive the same texts; isFirst only picks which panel the
			// animator shows.
			this.uiAnimator.SetBool("SplitTimesEnabled", true);
			this.uiAnimator.SetBool("SplitTimesFirst", isFirst);
			this.uiAnimator.SetBool("SplitTimesSecond", !isFirst);
			var posTime = time > 0;
			time = Mathf.Abs(time);
			var minutes = Mathf.FloorToInt(time / 60f);
			var seconds = Mathf.FloorToInt(time - minutes * 60);
			// A time of exactly zero, which is not positive, also gets no sign.
			var sign = posTime || time == 0 ? "" : "-";
			
			this.SplitFirstRank.text = string.Format("#{0}", rank);
			this.SplitFirstTimeMinSec.text = string.Format("{0}{1:00}:{2:00}", sign, minutes, seconds);
			this.SplitFirstTimeHundredth.text = string.Format("{0:00}", Mathf.Abs(Mathf.FloorToInt((time % 1) * 1000)));
			this.SplitSecondRank.text = string.Format("#{0}", rank);
			this.SplitSecondTimeMinSec.text = string.Format("{0}{1:00}:{2:00}", sign, minutes, seconds);
			this.SplitSecondTimeHundredth.text = string.Format("{0:00}", Mathf.Abs(Mathf.FloorToInt((time % 1) * 1000)));
			StartCoroutine(this.DisableSplitTime());
		}

		/// <summary>
		/// Uses scaled time and resets only SplitTimesEnabled, so a split shown within five seconds
		/// of another is hidden when the earlier coroutine ends.
		/// </summary>
		System.Collections.IEnumerator DisableSplitTime() {
			yield return new WaitForSeconds(5);
			this.uiAnimator.SetBool("SplitTimesEnabled", false);
		}
		

	}
}
