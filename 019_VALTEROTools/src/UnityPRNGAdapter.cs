/*
 * Singleton adapter that forwards IRandomNumberGenerator calls to UnityEngine.Random's shared
 * global generator.
 */
using UnityEngine;

namespace VALTERO.Tools
{
	public class UnityPRNGAdapter : IRandomNumberGenerator
	{
		public static readonly UnityPRNGAdapter Instance = new UnityPRNGAdapter();

		private UnityPRNGAdapter()
		{
		}

		/// <summary>
		/// Unity's integer Range excludes max, while its float Range includes it.
		/// </summary>
		public int Range(int min, int max)
		{
			return Random.Range(min, max);
		}

		public float Range(float min, float max)
		{
			return Random.Range(min, max);
		}
	}
}
