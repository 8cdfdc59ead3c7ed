/*
 * Holds a value that jumps up at once but, after a grace period, falls toward its target at a
 * fixed rate per second.
 */
using UnityEngine;

namespace VALTERO.Tools
{
	public struct SmoothedValue
	{
		public float CurrentValue
		{
			get { return currentValue; }
			set { currentValue = value; }
		}

		public float TargetValue
		{
			get { return targetValue; }
			set
			{
				// Raising the target lifts the current value immediately and restarts the grace
				// countdown; lowering it changes neither.
				if(value > currentValue)
				{
					currentValue = value;
					gracePeriodCountdown = GracePeriodSeconds;
				}
				targetValue = value;
			}
		}

		public float GracePeriodSeconds;

		public float FallDownVelocity;

		/// <summary>
		/// With FallDownVelocity 2 and dT 0.5, an expired grace period moves 10 toward 4 by one
		/// unit per call.
		/// </summary>
		public void Integrate( float dT )
		{
			gracePeriodCountdown -= dT;
			if(gracePeriodCountdown <= 0f)
			{
				this.currentValue = Mathf.MoveTowards( currentValue, targetValue, dT * FallDownVelocity );
			}
		}

		private float currentValue;
		private float targetValue;
		private float gracePeriodCountdown;
	}
}
