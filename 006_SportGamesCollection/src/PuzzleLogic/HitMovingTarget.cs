/*
 * Simulates a cursor that drifts on two axes as a sum of sine layers while player force pushes it
 * through a smoothed offset. The simulation advances only in fixed steps of TickLength. Update
 * adds real delta time to a remainder and runs one Tick per whole step. Each Tick rebuilds the
 * position from noise plus offset, clamped to ±CursorLimit. It then eases the smoothed force
 * toward the input, and the offset toward that smoothed force. Callers read the result through
 * CurrentState.
 */
using System;
using UnityEngine;

namespace SportGamesCollection.PuzzleLogic
{
	public class HitMovingTarget
	{
		[Serializable]
		public struct Configuration
		{
			[Serializable]
			public struct NoiseLayer
			{
				public float TimeScale;

				public float TimeOffsetUnscaled;

				public float Amplitude;
			}

			public NoiseLayer[] HorizontalNoise;

			public NoiseLayer[] VerticalNoise;

			public double CursorLimit;

			public double TickLength;
		}

		public struct State
		{
			public double ElapsedTime;

			public double CursorPositionX;

			public double CursorPositionY;

			public double CursorOffsetX;

			public double CursorOffsetY;

			public double CursorForceSmoothX;

			public double CursorForceSmoothY;
		}

		public struct TickInput
		{
			public double DeltaTime;

			public double CursorForceHorizontal;

			public double CursorForceVertical;
		}

		private double tickRemainder;

		private State currentState;

		private readonly Configuration config;

		public State CurrentState => currentState;

		public HitMovingTarget(Configuration config, double timeOffset)
		{
			this.config = config;
			currentState.ElapsedTime = timeOffset;
		}

		public void Update(TickInput input)
		{
			tickRemainder += input.DeltaTime;
			// Strict > leaves an exact final step pending, and TickLength must be positive or this
			// loop never ends; e.g. TickLength 0.02 with DeltaTime 0.05 runs two ticks, both with
			// the same input, and keeps 0.01.
			while (tickRemainder > config.TickLength)
			{
				tickRemainder -= config.TickLength;
				Tick(input);
			}
		}

		private static double Lerp(double a, double b, double t)
		{
			// Clamps t to [0,1] first, so a rate above 1 (TickLength*5 > 1) snaps straight to b
			// instead of overshooting it.
			return a + (b - a) * ((!(t > 1.0)) ? ((t < 0.0) ? 0.0 : t) : 1.0);
		}

		private void Tick(TickInput input)
		{
			currentState.ElapsedTime += config.TickLength;
			// Uses the offset from the previous tick, because the offset is only updated further
			// down.
			currentState.CursorPositionX = Math.Max(0.0 - config.CursorLimit, Math.Min(config.CursorLimit, EvaluateNoise(currentState.ElapsedTime, config.HorizontalNoise) + currentState.CursorOffsetX));
			currentState.CursorPositionY = Math.Max(0.0 - config.CursorLimit, Math.Min(config.CursorLimit, EvaluateNoise(currentState.ElapsedTime, config.VerticalNoise) + currentState.CursorOffsetY));
			// This is two-stage smoothing: with TickLength 0.02 the force moves 10% toward the
			// input each tick, and the offset then moves 2% toward that force.
			currentState.CursorForceSmoothX = Lerp(currentState.CursorForceSmoothX, input.CursorForceHorizontal, config.TickLength * 5.0);
			currentState.CursorForceSmoothY = Lerp(currentState.CursorForceSmoothY, input.CursorForceVertical, config.TickLength * 5.0);
			currentState.CursorOffsetX = Lerp(currentState.CursorOffsetX, currentState.CursorForceSmoothX, config.TickLength);
			currentState.CursorOffsetY = Lerp(currentState.CursorOffsetY, currentState.CursorForceSmoothY, config.TickLength);
		}

		private double EvaluateNoise(double t, Configuration.NoiseLayer[] noiseLayers)
		{
			double sum = 0.0;
			for (int i = 0; i < noiseLayers.Length; i++)
			{
				Configuration.NoiseLayer noiseLayer = noiseLayers[i];
				// Each layer adds Amplitude*sin(t*TimeScale+TimeOffsetUnscaled); an empty array
				// gives 0, so the position is then just the clamped offset.
				sum += Math.Sin(t * (double)noiseLayer.TimeScale + (double)noiseLayer.TimeOffsetUnscaled) * (double)noiseLayer.Amplitude;
			}
			return sum;
		}
	}
}
