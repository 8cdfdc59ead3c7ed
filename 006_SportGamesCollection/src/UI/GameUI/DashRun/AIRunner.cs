/*
 * Computer runner that fakes sprint presses. Simulation starts ButtonPressGenerator on the same
 * MonoBehaviour beside the base race loop. The generator waits for Go and then a random reaction
 * delay. It then alternates one fixed step with the button down and a random release gap, both
 * shorter at higher ComputerStrength.
 */
using System.Collections;
using static SportGamesCollection.GameLogic.BaseGameLogicModeRunning;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.DashRun
{
	public class AIRunner : Runner
	{
		private bool buttonDown;

		public AIRunner(BaseRunningPlayerState playerState) : base(playerState)
		{
		}

		public override IEnumerator Simulation(MonoBehaviour coroutineContext)
		{
			coroutineContext.StartCoroutine(ButtonPressGenerator());
			return base.Simulation(coroutineContext);
		}

		private IEnumerator ButtonPressGenerator()
		{
			var wffu = new WaitForFixedUpdate();
			// Mathf.Lerp clamps strength to 0..1. Strength 0 gives gaps of 0.15–0.25 s and
			// reactions of 0.4–0.6 s; strength 1 gives 0.08–0.125 s and 0.2–0.3 s.
			var lowRange = Mathf.Lerp(0.15f, 0.08f, PlayerState.Description.ComputerStrength);
			var highRange = lowRange + Mathf.Lerp(0.1f, 0.045f, PlayerState.Description.ComputerStrength);
			var reactionSpeedMin = Mathf.Lerp(0.4f, 0.2f, PlayerState.Description.ComputerStrength);
			var reactionSpeedMax = reactionSpeedMin + Mathf.Lerp(0.2f, 0.1f, PlayerState.Description.ComputerStrength);
			while (true)
			{
				while (!Go)
				{
					yield return wffu;
				}
				for (var waitFor = Random.Range(reactionSpeedMin, reactionSpeedMax); (waitFor -= Time.fixedDeltaTime) > 0.0f; )
				{
					yield return wffu;
				}
				while (Go)
				{
					buttonDown = true;
					yield return wffu;
					
					buttonDown = false;
					for (var releaseFor = Random.Range(lowRange, highRange); (releaseFor -= Time.fixedDeltaTime) > 0.0f;)
					{
						yield return wffu;
					}
				}
			}
		}

		protected override bool IsButtonPressed()
		{
			return Go && buttonDown;
		}
	}
}
