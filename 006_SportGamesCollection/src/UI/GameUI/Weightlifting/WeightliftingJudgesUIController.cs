/*
 * Controls the judges' panel, showing or hiding it and switching on a chosen number of judge
 * lights.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Weightlifting
{
	public class WeightliftingJudgesUIController : MonoBehaviour
	{
		public GameObject CanvasRoot;

		public Animator[] Lights;
		
		private Animator animator;
		
		private void Awake()
		{
			CanvasRoot.SetActive( true);
			animator = CanvasRoot.GetComponentInChildren<Animator>();
		}

		public void EnableLights( int numberOfLights)
		{
			// Lights turn on in array order: with three lights, 2 turns on the first two. A count
			// of zero or less turns all off, and any count above the length turns all on.
			for( int i = 0; i < Lights.Length; i++)
				Lights[i].SetBool( "Enabled", i < numberOfLights);
		}
		
		public void Show()
		{
			// All lights start off each time the panel is shown.
			EnableLights( 0);
			animator.SetBool( "Enabled", true);
		}

		public void Hide()
		{
			animator.SetBool( "Enabled", false);
		}
	}
}
