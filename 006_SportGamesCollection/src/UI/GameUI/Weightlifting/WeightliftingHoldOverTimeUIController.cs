/*
 * Shows the hold-over-time gauges as rotating indicators, one per side, with animator cues for
 * showing, hiding and failing.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingHoldOverTimeUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;
		public RectTransform[] Indicators;
		public float MinAngle;
		public float MaxAngle;
		
		public void UpdateFill( int side, float fill)
		{
			// Rotates around Z between MinAngle and MaxAngle; Mathf.Lerp clamps fill to 0–1, e.g.
			// angles -90 to 90 with fill 0.25 give -45.
			Indicators[side].localEulerAngles = new Vector3( 0, 0, Mathf.Lerp( MinAngle, MaxAngle, fill));
		}

		private Animator animator;
		
		private void Awake()
		{
			CanvasRoot.SetActive( true);
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void Show()
		{
			// Every indicator is reset to MinAngle before the panel appears.
			for( int i = 0; i < Indicators.Length; i++)
				UpdateFill( i, 0);
			
			animator.SetBool( "Enabled", true);
		}

		public void Fail()
		{
			animator.SetTrigger( "Fail");
		}

		public void Hide()
		{
			animator.SetBool( "Enabled", false);
		}
	}
}
