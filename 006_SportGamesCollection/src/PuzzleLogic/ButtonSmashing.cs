/*
 * Turns button presses into a strength value between 0 and 1 using a fixed-timestep simulation.
 * Update adds up frame time and runs one Tick for each whole TickLength. It then passes a copy of
 * the state to an optional listener. Tick measures the time between ticks that had presses, keeps
 * a peak frequency that decays slowly, smooths it, and maps it onto Intensity.
 */
using System;

namespace SportGamesCollection.PuzzleLogic
{
	/// <summary>
	/// The "Button smashing" game for strength based skill-checks.
	/// </summary>
	public class ButtonSmashing
	{
		/// <summary>
		/// Describes the configuration for the button smashing.
		/// </summary>
		[Serializable]
		public struct Configuration
		{
			public double TickLength;
			public double ExpectedRequency;
			public double IntensityScale;
			public double FrequencyPullUpDeclineFactor;
			public double FrequencySmoothingChangeFactor;
		}

		[Serializable]
		public struct State
		{
			public int Presses;
			public double RecordedPresses;
			public double Intensity;

			public double TimeSinceLastButton;
			public double LastFrequency;
			public double PulledUpFrequency;
			public double SmoothedFrequency;
		}

		public interface IDependable
		{
			void Update(double tick, State state);
		}

		public struct TickInput
		{
			public double DeltaTime;
			public IDependable Dependable;
		}

		public ButtonSmashing(Configuration config)
		{
			this.config = config;
			// An infinite gap makes the first press give a frequency of 1/∞ = 0, so one press
			// alone adds no strength.
			currentState.TimeSinceLastButton = double.PositiveInfinity;
		}

		private double tickRemainder;

		private State currentState;

		private Configuration config;

		public State CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				currentState = value;
			}
		}

		public Configuration Config
		{
			get
			{
				return config;
			}
			set
			{
				config = value;
			}
		}

		/// <summary>
		/// Increases the button presses since the last tick.
		/// </summary>
		public void RegisterPress()
		{
			currentState.Presses ++;
		}

		public void Update(TickInput input)
		{
			tickRemainder += input.DeltaTime;

			// The comparison is strictly greater, so an exact TickLength of leftover time waits
			// for the next Update. Several ticks can run in one call after a long frame.
			while(tickRemainder > config.TickLength)
			{
				tickRemainder -= config.TickLength;
				Tick(input);
				// The listener gets a copy of the struct, so changes it makes do not reach this
				// object.
				if(input.Dependable != null)
					input.Dependable.Update(config.TickLength, CurrentState);
			}
		}

		private static double Frac(double d)
		{
			return d % 1.0;
		}

		private void Tick(TickInput input)
		{
			currentState.TimeSinceLastButton += config.TickLength;
			if(CurrentState.Presses > 0)
			{
				// Presses counted within one tick are treated as a single event. With TickLength
				// 0.05 and a press every tick, the gap is 0.05, which gives 20.
				currentState.LastFrequency = 1.0 / currentState.TimeSinceLastButton;
				if(currentState.LastFrequency > currentState.PulledUpFrequency)
					currentState.PulledUpFrequency = currentState.LastFrequency;
				currentState.TimeSinceLastButton = 0;
			}

			currentState.Presses = 0;

			// The peak drops linearly by TickLength × FrequencyPullUpDeclineFactor ×
			// ExpectedRequency each tick and never below 0. For example, 0.05 × 1 × 5 = 0.25 per
			// tick.
			currentState.PulledUpFrequency = Math.Max(0.0, currentState.PulledUpFrequency - (config.TickLength * config.FrequencyPullUpDeclineFactor) * config.ExpectedRequency);
			// Moves the smoothed value toward the peak by the fraction TickLength ×
			// ExpectedRequency × FrequencySmoothingChangeFactor each tick.
			currentState.SmoothedFrequency = currentState.SmoothedFrequency + (currentState.PulledUpFrequency - currentState.SmoothedFrequency) * config.TickLength * config.ExpectedRequency * config.FrequencySmoothingChangeFactor;
			// Maps x = Smoothed / ExpectedRequency × IntensityScale onto 1 − 1/(x + 1). This gives
			// 0 at rest and 0.5 when x = 1, and it approaches 1 without reaching it.
			currentState.Intensity = 1.0 - 1.0 / (currentState.SmoothedFrequency / config.ExpectedRequency * config.IntensityScale + 1.0);
		}
	}
}
