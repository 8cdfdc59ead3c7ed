using System.Collections.Generic;

namespace VALTERO.Tools
{
	/// <summary>
	/// Draws values by their weights from a random source.
	/// </summary>
	public class ProbabilityHelper
	{
		public class WeightedSampleList<T>
		{
			internal readonly List<float> Weights = new List<float>();
			internal readonly List<T> Values = new List<T>();
			internal float TotalWeight;

			public void Add( float weight, T value )
			{
				Weights.Add( weight );
				Values.Add( value );
				TotalWeight += weight;
			}
		}

		private readonly IRandomNumberGenerator rng;

		public ProbabilityHelper( IRandomNumberGenerator rng )
		{
			this.rng = rng;
		}

		/// <summary>
		/// A value drawn with a chance of its weight over the total; zero weights are never drawn.
		/// </summary>
		public T Sample<T>( WeightedSampleList<T> list )
		{
			float pick = rng.Range( 0f, list.TotalWeight );
			for( int i = 0; i < list.Values.Count; i++ )
			{
				if( list.Weights[i] <= 0f )
					continue;
				if( pick < list.Weights[i] )
					return list.Values[i];
				pick -= list.Weights[i];
			}
			// pick may land exactly on the total: the last drawable value.
			for( int i = list.Values.Count - 1; i >= 0; i-- )
				if( list.Weights[i] > 0f )
					return list.Values[i];
			return default( T );
		}
	}
}
