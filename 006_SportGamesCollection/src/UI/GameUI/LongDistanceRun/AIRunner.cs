/*
 * Plays a long-distance runner for a computer player by faking button input for the base Runner. A
 * coroutine beside the base simulation holds ready until Go, then waits a random reaction time.
 * After that it alternates between holding the run button until stamina falls to a depletion point
 * and releasing it until stamina recovers. ComputerStrength shifts every range toward faster
 * reactions and steadier stamina use.
 */
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.LongDistanceRun
{
	public class AIRunner : Runner
	{
		bool buttonDown = false;
		bool readyHeld = false;

		public AIRunner(GameLogicModeRunningLongDistance.LongDistancePlayerState playerState)
			: base(playerState)
		{
		}

		public override System.Collections.IEnumerator Simulation(MonoBehaviour coroutineContext)
		{
			coroutineContext.StartCoroutine(ButtonPressGenerator());
			return base.Simulation(coroutineContext);
		}

		private System.Collections.IEnumerator ButtonPressGenerator()
		{
			float computerStrength = PlayerState.Description.ComputerStrength;

			// At strength 0, reactions take 0.4–0.6 s; at strength 1, 0.15–0.25 s. Replenish
			// points go from 0.1–0.6 to 0.65–0.75, and depletion points from 0.1–0.4 to 0.02–0.08.
			float reactionSpeedMin = Mathf.Lerp(0.4f, 0.15f, computerStrength);
			float reactionSpeedMax = reactionSpeedMin + Mathf.Lerp(0.2f, 0.1f, computerStrength);

			float replenishPointMax = Mathf.Lerp(0.6f, 0.75f, computerStrength);
			float replenishPointMin = Mathf.Lerp(0.1f, 0.65f, computerStrength);

			float depletionPointMax = Mathf.Lerp(0.4f, 0.08f, computerStrength);
			float depletionPointMin = Mathf.Lerp(0.1f, 0.02f, computerStrength);

			WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

			while (true)
			{
				Log.I("AI is waiting for start...");

				readyHeld = true;
				while (!Go)
				{
					yield return waitForFixedUpdate;
				}
				for (float waitFor = UnityEngine.Random.Range(reactionSpeedMin, reactionSpeedMax) - Time.fixedDeltaTime; waitFor > 0; waitFor -= Time.fixedDeltaTime)
				{
					yield return waitForFixedUpdate;
				}
				readyHeld = false;

				while (Go)
				{
					// Random.value never exceeds 1, so above strength 0.8 the AI never drains to
					// zero; weaker AIs do so about one time in five.
					bool depleteTotally = UnityEngine.Random.value > (computerStrength > 0.8f ? 1.0f : 0.8f);
					float depletionPoint = depleteTotally ? 0.0f : UnityEngine.Random.Range(depletionPointMin, depletionPointMax);
					buttonDown = true;
					while (PlayerState.Stamina > depletionPoint)
					{
						if (!Go)
						{
							break;
						}
						yield return waitForFixedUpdate;
					}
					float replenishPoint = Mathf.Clamp(UnityEngine.Random.Range(replenishPointMin, replenishPointMax), 0.1f, 0.99f);
					buttonDown = false;
					// Within 50 of the finish, the recovery target drops to 15 percent, so presses
					// resume sooner. Both waits end when Go clears, returning to wait for the next
					// start.
					while (PlayerState.Stamina < replenishPoint * (IsOnFinishLine ? 0.15f : 1.0f))
					{
						if (!Go)
						{
							break;
						}
						yield return waitForFixedUpdate;
					}
				}
			}
		}

		bool IsOnFinishLine
		{
			get { return Parameters.GameLogic.DistanceToCover - PlayerState.Distance < 50; }
		}

		protected override bool IsButtonPressed()
		{
			return Go ? buttonDown : false;
		}

		protected override bool IsReadyHeld()
		{
			return readyHeld;
		}
	}
}
