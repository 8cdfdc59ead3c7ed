/*
 * Moves a cursor between 0 and 1 and back over two units of simulated time. Time is stepped in
 * fixed ticks with a carried remainder. Rectification blends a linear triangle wave (weight 1)
 * with a smooth cosine wave (weight 0).
 */
using System;

namespace SportGamesCollection.PuzzleLogic
{
	public class PredictableTimedHit
	{
		[Serializable]
		public struct Configuration
		{
			public double TickLength;

			public double Rectification;
		}

		public struct State
		{
			public double ElapsedTime;

			public double CursorPosition;
		}

		public struct TickInput
		{
			public double DeltaTime;
		}

		private double tickRemainder;

		private State currentState;

		private readonly Configuration config;

		public State CurrentState => currentState;

		public PredictableTimedHit(Configuration config, double timeOffset)
		{
			this.config = config;
			currentState.ElapsedTime = timeOffset;
		}

		public void Update(TickInput input)
		{
			tickRemainder += input.DeltaTime;
			while (tickRemainder > config.TickLength)
			{
				tickRemainder -= config.TickLength;
				Tick(input);
			}
		}

		private static double Frac(double d)
		{
			return d % 1.0;
		}

		private void Tick(TickInput input)
		{
			currentState.ElapsedTime += config.TickLength;
			// Worked example: at t=0.5, Frac(0.25)=0.25 and min(0.25, 0.75)*2=0.5; the wave is 0
			// at even t and peaks at 1 at odd t.
			double triangleWave = Math.Min(Frac(currentState.ElapsedTime * 0.5), 0.0 - Frac(currentState.ElapsedTime * 0.5) + 1.0) * 2.0;
			// Matches the triangle at the ends, giving 0 at even t and 1 at odd t, so a
			// Rectification within [0,1] keeps the blend within [0,1].
			double cosineWave = 0.5 * (0.0 - Math.Cos(CurrentState.ElapsedTime * Math.PI)) + 0.5;
			currentState.CursorPosition = triangleWave * config.Rectification + cosineWave * (1.0 - config.Rectification);
		}
	}
}
