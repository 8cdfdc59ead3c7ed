/*
 * Drives a hurdles runner with generated input instead of a controller. Simulation starts two
 * generator coroutines on the caller's MonoBehaviour and then hands over to the base round loop.
 * The generators write three private flags, which the overridden input queries report back to the
 * base routines. One generator holds ready until Go and waits a reaction delay. It then holds
 * sprint until stamina falls to a random point and releases it until stamina recovers. The other
 * generator taps jump after a short delay whenever the player state allows a jump. Delays shrink
 * as ComputerStrength rises.
 */
using UnityEngine;
using static SportGamesCollection.GameLogic.GameLogicModeRunningHurdles;
using System.Collections;

namespace SportGamesCollection.UI.GameUI.HurdlesRun
{

	public class AIRunner : Runner
	{
		private bool buttonDown;
		private bool readyHeld;
		private bool jump;

		public AIRunner(RunningHurdlesPlayerState playerState) : base(playerState)
		{
		}
        public override IEnumerator Simulation(MonoBehaviour coroutineContext)
        {
            // Both generators loop forever and are not stopped here, so they keep following Go
            // across rounds.
            coroutineContext.StartCoroutine(ButtonPressGenerator());
            coroutineContext.StartCoroutine(ButtonSecondaryPressGenerator());
            return base.Simulation(coroutineContext);
        }

        IEnumerator ButtonPressGenerator()
		{
			WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

			// Lerp clamps strength to 0..1. Strength 0 gives a reaction window of 0.4–0.6 s, and
			// strength 1 gives 0.2–0.3 s.
			float reactionSpeedMin = Mathf.Lerp(0.4f, 0.2f, PlayerState.Description.ComputerStrength);
			float reactionSpeedMax = reactionSpeedMin + Mathf.Lerp(0.2f, 0.1f, PlayerState.Description.ComputerStrength);

			while(true)
			{
				Log.I("AI is waiting for start...");
				readyHeld = true;
				while(!Go)
				{
					yield return waitForFixedUpdate;
				}

				float waitFor = Random.Range(reactionSpeedMin, reactionSpeedMax);
				// Counts the delay down in fixed steps. With a 0.02 s step, a 0.3 s wait yields
				// about 15 times.
				while((waitFor -= Time.fixedDeltaTime) > 0)
				{
					yield return waitForFixedUpdate;
				}
				readyHeld = false;

				while(Go)
				{
					// Random.value never exceeds 1, so above strength 0.8 total depletion is never
					// chosen. Otherwise about one cycle in five drains stamina to zero.
					bool depleteTotally = Random.value > (PlayerState.Description.ComputerStrength > 0.8f ? 1.0f : 0.8f);
					float depletionPoint = depleteTotally ? 0.0f : Random.Range(0.05f, 0.15f);
					buttonDown = true;
					while(PlayerState.Stamina > depletionPoint)
					{
						// Both inner loops also exit when Go drops, so the outer Go loop ends and
						// the generator returns to holding ready for the next round.
						if(!Go)
							break;
						yield return waitForFixedUpdate;
					}

					// Example: depletion point 0.1 plus a random 0.5 gives 0.6, so sprint is
					// released until stamina climbs back to 0.6.
					float replenishPoint = Mathf.Clamp(depletionPoint + Random.Range(0.3f, 0.8f), 0.1f, 0.95f);
					buttonDown = false;
					while(PlayerState.Stamina < replenishPoint)
					{
						if(!Go)
							break;
						yield return waitForFixedUpdate;
					}
				}
			}
		}

        IEnumerator ButtonSecondaryPressGenerator()
        {
            // Strength 0 gives a 0.2–0.3 s jump delay, and strength 1 gives 0.1–0.15 s.
            float reactionSpeedMin = Mathf.Lerp(0.2f, 0.1f, PlayerState.Description.ComputerStrength);
            float reactionSpeedMax = reactionSpeedMin + Mathf.Lerp(0.1f, 0.05f, PlayerState.Description.ComputerStrength);
            while (true)
            {
                while(!Go)
                {
                    yield return null;
                }
                while (Go)
                {


                    if (PlayerState.CanJump)
                    {
    
                        //Jump after random amount
                        yield return new WaitForSeconds(Random.Range(reactionSpeedMin,reactionSpeedMax));
                        jump = true;
    
                    }

                    // Jump stays true for one frame, then false for at least one more frame before
                    // CanJump is checked again.
                    yield return null;
                    jump = false;
                    yield return null;
                }
            }
        }


        protected override bool IsButtonPressed()
		{
			// Gated by Go so a held buttonDown left over from a previous race reads as released
			// between rounds.
			return Go && buttonDown;
		}

		protected override bool IsReadyHeld()
		{
			return readyHeld;
		}

        protected override bool IsSecondaryButtonPressed()
        {
            return Go && jump;
        }

    }

}
