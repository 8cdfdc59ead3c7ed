/*
 * Drives a computer-controlled relay runner by faking sprint presses. Simulation starts a
 * press-generating coroutine on the given context, then hands over to the shared runner loop.
 * IsButtonPressed reports the generated presses to that loop's input handling. Press gaps and the
 * start reaction both shorten as the player's ComputerStrength rises.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.GameLogicModeRunningRelay;
using System;
using System.Collections.Generic;
using SportGamesCollection.PuzzleLogic;
using VALTERO.Logging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.RelayRun
{
	public class AIRunner : Runner
	{
		private bool buttonDown;
		
		public AIRunner(RunningRelayPlayerState playerState) : base(playerState)
		{
		}

		public override IEnumerator Simulation(MonoBehaviour coroutineContext)
		{
			coroutineContext.StartCoroutine(ButtonPressGenerator());
			coroutineContext.StartCoroutine(ButtonSecondaryPressGenerator());
			return base.Simulation(coroutineContext);
		}
		
		IEnumerator ButtonPressGenerator()
		{
			var wff = new WaitForFixedUpdate();

			// Mathf.Lerp clamps strength to 0..1. At strength 0 the gap between presses is
			// 0.225–0.375 s, and at strength 1 it is 0.1–0.15 s.
			var lowRange = Mathf.Lerp(0.225f, 0.1f, PlayerState.Description.ComputerStrength);
			var highRange = lowRange + Mathf.Lerp(0.15f, 0.05f, PlayerState.Description.ComputerStrength);
			
			// Reaction delay after Go is 0.4–0.6 s at strength 0 and 0.2–0.3 s at strength 1.
			var reactionSpeedMin = Mathf.Lerp(0.4f, 0.2f, PlayerState.Description.ComputerStrength);
			var reactionSpeedMax = reactionSpeedMin + Mathf.Lerp(0.2f, 0.1f, PlayerState.Description.ComputerStrength);

			for (;;)
			{
				while (!Go)
					yield return null;

				for (var waitFor = Random.Range(reactionSpeedMin, reactionSpeedMax); (waitFor -= Time.fixedDeltaTime) > 0f;)
					yield return wff;

				while (Go)
				{
					// The press lasts exactly one fixed step, so the input routine sees it as a
					// single button-down edge.
					buttonDown = true;
					yield return wff;
					buttonDown = false;
					
					for (var waitFor = Random.Range(lowRange, highRange); (waitFor -= Time.fixedDeltaTime) > 0f;)
						yield return wff;
				}
			}
		}
		
		IEnumerator ButtonSecondaryPressGenerator()
		{
			var wff = new WaitForFixedUpdate();

			for (;;)
			{
				while (!Go)
					yield return wff;

				while (Go)
				{
					yield return wff;
				}
			}
		}

		protected override bool IsButtonPressed()
		{
			return Go && buttonDown;
		}
		
		protected override bool IsSecondaryButtonPressed()
		{
			// With no secondary press, a handover goes ahead once the base StartQTE ends, and for
			// this class that always grades OK after one fixed step.
			return false;
		}
	}

}
