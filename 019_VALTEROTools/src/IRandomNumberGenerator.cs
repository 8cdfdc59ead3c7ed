/*
 * Abstracts a random source that returns integers or floats within a range.
 */
using System;

namespace VALTERO.Tools
{
	public interface IRandomNumberGenerator
	{
		int Range( int min, int max );
		float Range( float min, float max );
	}
}
