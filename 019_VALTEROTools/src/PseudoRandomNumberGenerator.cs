using System;

namespace VALTERO.Tools
{
	/// <summary>
	/// Seeded random source: the same seed gives the same sequence, independent of UnityEngine.Random.
	/// </summary>
	public class PseudoRandomNumberGenerator : IRandomNumberGenerator
	{
		private readonly Random random;

		public PseudoRandomNumberGenerator( int seed )
		{
			random = new Random( seed );
		}

		public int Range( int min, int max )
		{
			// Like Unity's int overload: max is exclusive, and an empty range gives min.
			return max <= min ? min : random.Next( min, max );
		}

		public float Range( float min, float max )
		{
			return min + (float)random.NextDouble() * ( max - min );
		}
	}
}
