/*
 * Waits one frame, then waits until Unity's splash screen has finished and LoadingScreen.IsLoading
 * is false, then fires the animator's "Start" trigger once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace SportGamesCollection.UI
{
	public class SplashscreenController : MonoBehaviour
	{
		#region Fields

		public Animator SplashscreenStateMachine;

		#endregion

		#region Instance methods

		private IEnumerator Start()
		{
			yield return null;

			while (!SplashScreen.isFinished || LoadingScreen.IsLoading) yield return null;

			SplashscreenStateMachine.SetTrigger("Start");
		}

		#endregion
	}
}
