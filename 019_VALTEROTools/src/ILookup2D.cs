/*
 * Contract for storing objects of type T at 2D positions, removing them, and gathering candidates
 * near a point into a caller-supplied collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Tools
{
	public interface ILookup2D<T>
	{
		void AddObject( Vector2 position, T o );
		void RemoveObject( T o );
		void Clear();

		void FindNearCandidates( Vector2 position, float radius, ICollection<T> outObjects );
	}
}
