/*
 * Measures how fast the player alternates between two buttons and turns that into an Intensity
 * between 0 and 1. The tick loop and frequency math are the same as in single-button smashing. A
 * press counts only when it is on the other button from the previous press. Pressing the same
 * button twice drops the presses counted so far in that tick and raises WrongButtonPressed, which
 * is copied into the state at the next tick.
 */
using System;

namespace SportGamesCollection.PuzzleLogic
{
	/// <summary>
	/// The "Button smashing" game with two alternating buttons for strength based skill-checks.
	/// </summary>
	public class FrequencyButtonsSmashing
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
			public bool WrongButtonPressed;
			public double RecordedPresses;
			public double Intensity;

			public double TimeSinceLastButton;
			public double LastFrequency;
			public double PulledUpFrequency;
			public double SmoothedFrequency;
		}

		private enum Buttons
		{
			None,
			Button1,
			Button2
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

		public FrequencyButtonsSmashing(Configuration config)
		{
			this.config = config;
			currentState.TimeSinceLastButton = double.PositiveInfinity;
			// With no previous button, the first press on either button counts.
			LastButton = Buttons.None;
		}

		private double tickRemainder;

		private State currentState;

		private Configuration config;

		private bool wasWrongButtonPressed;

		Buttons LastButton;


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
		/// Registers a press of the first button; pressing the same button twice in a row resets the presses.
		/// </summary>
		public void RegisterPressButton1()
		{

			// Alternating presses add to the count. Repeating Button1 clears the count so far, so
			// a correct press earlier in the same tick is lost.
			if(LastButton != Buttons.Button1)
			{
				currentState.Presses++;
				// The wrong-press flag stays as it is until the next correct press clears it, so
				// it can carry across several ticks.
				wasWrongButtonPressed = false;
			}
			else
			{
				wasWrongButtonPressed = true;
				currentState.Presses = 0;
			}
			LastButton = Buttons.Button1;
		}

		public void RegisterPressButton2()
		{
			if(LastButton != Buttons.Button2)
			{
				currentState.Presses++;
				wasWrongButtonPressed = false;
			}
			else
			{
				wasWrongButtonPressed = true;
				currentState.Presses = 0;
			}
			LastButton = Buttons.Button2;
		}

		public void Update(TickInput input)
		{
			tickRemainder += input.DeltaTime;

			// Same fixed-step accumulator as in single-button smashing: one Tick per whole
			// TickLength, strictly greater than, and the listener gets a copy of the state after
			// each Tick.
			while(tickRemainder > config.TickLength)
			{
				tickRemainder -= config.TickLength;
				Tick(input);
				if(input.Dependable != null)
					input.Dependable.Update(config.TickLength, CurrentState);
			}
		}
		
		private void Tick(TickInput input)
		{
			currentState.TimeSinceLastButton += config.TickLength;
			// The flag is copied at every tick, so listeners see the latest press outcome even in
			// ticks with no counted press.
			currentState.WrongButtonPressed = wasWrongButtonPressed;
			if(CurrentState.Presses > 0)
			{
				// The gap is measured between ticks that had counted presses. A wrong press sets
				// the count to zero, so that tick does not reset the gap.
				currentState.LastFrequency = 1.0 / currentState.TimeSinceLastButton;
				if(currentState.LastFrequency > currentState.PulledUpFrequency)
					currentState.PulledUpFrequency = currentState.LastFrequency;
				currentState.TimeSinceLastButton = 0;
			}

			currentState.Presses = 0;

			// The peak decays toward 0 by TickLength × FrequencyPullUpDeclineFactor ×
			// ExpectedRequency per tick, and the smoothed value follows it.
			currentState.PulledUpFrequency = Math.Max(0.0, currentState.PulledUpFrequency - (config.TickLength * config.FrequencyPullUpDeclineFactor) * config.ExpectedRequency);
			currentState.SmoothedFrequency = currentState.SmoothedFrequency + (currentState.PulledUpFrequency - currentState.SmoothedFrequency) * config.TickLength * config.ExpectedRequency * config.FrequencySmoothingChangeFactor;
			// Intensity is 1 − 1/(Smoothed / ExpectedRequency × IntensityScale + 1), which is 0
			// with no alternation and rises toward 1.
			currentState.Intensity = 1.0 - 1.0 / (currentState.SmoothedFrequency / config.ExpectedRequency * config.IntensityScale + 1.0);
		}
	}
}
