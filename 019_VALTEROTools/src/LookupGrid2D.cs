using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Tools
{
	///
	/// https://gamedev.stackexchange.com/questions/50215/efficient-2d-spatial-grid-collision-data-structure
	///
	public class LookupGrid2D <T> : ILookup2D <T>
	{
		private float mCellSize = 1.0f;
		private List<List<T>> listPool = new List<List<T>>();						// pool of lists

		/// <summary>
		/// The cell size must be nonzero; positions are divided by it.
		/// </summary>
		public LookupGrid2D(float cellSize)
		{
			mCellSize = cellSize;
		}

		public float CellSize { get { return mCellSize; } }

		/// <summary>
		/// Reuses the cell lists released by Clear to avoid allocations.
		/// </summary>
		List<T> AllocList()
		{
			if (listPool.Count == 0)
				return new List<T>();
			List<T> rval = listPool[listPool.Count - 1];											// get last
			listPool.RemoveAt(listPool.Count - 1);
			return rval;
		}

		void FreeList(List<T> list)
		{
			list.Clear();
			listPool.Add(list);
		}

		Dictionary<T, uint> mObjectCells = new Dictionary<T, uint>();								// maps objects to hash-keys
		Dictionary<uint, List<T>> mCells = new Dictionary<uint, List<T>>();							// maps hash-keys to objects

		/// <summary>
		/// Packs X into the upper 16 bits and Y into the lower 16 bits. Coordinates beyond 16 bits
		/// wrap, so distinct cells can share a key.
		/// </summary>
		uint HashForPosition(int cellX, int cellY)
		{
			return (uint)((cellX << 16) | (cellY & 0xFFFF));
		}

		public void AddObject(Vector2 position, T o)
		{
			// calculate the cell coords
			int cellX = (int)(position.x / mCellSize);
			// The cast truncates toward zero, so -0.5 and 0.5 both map to cell 0 and cell 0 covers
			// twice the width.
			int cellY = (int)(position.y / mCellSize);
			// calculate the hash
			uint hash = HashForPosition(cellX, cellY);
			// store it in the object map for fast delete
			mObjectCells.Add(o, hash);
			// store the object in the cell
			if (!mCells.ContainsKey(hash))
				mCells.Add(hash, AllocList());
			// Adding the same object twice throws in the object map before it reaches a cell.
			mCells[hash].Add(o);
		}

		/// <summary>
		/// Throws KeyNotFoundException for unknown objects. An empty cell list stays in the map.
		/// </summary>
		public void RemoveObject(T o)
		{
			// get the hash
			var hash = mObjectCells[o];
			// remove it from the object map
			mObjectCells.Remove(o);
			// remove it from the cell
			mCells[hash].Remove(o);
		}

		void AppendObjectsFromCell(uint hash, ICollection<T> outObjects)
		{
			if (mCells.ContainsKey(hash))
			{
				var cell = mCells[hash];
				for (int i = 0; i < cell.Count; ++i)
					outObjects.Add(cell[i]);
			}
		}

		public void Clear()
		{
			mObjectCells.Clear();
			foreach (var kvp in mCells)
				FreeList(kvp.Value);
			mCells.Clear();
		}

		#region ILookup2D implementation
		/// <summary>
		/// Returns candidates from a square of cells, not an exact radius; e.g. radius 2.5 with
		/// cell size 1 scans 3 cells each way, 7x7 in total.
		/// </summary>
		public void FindNearCandidates(Vector2 position, float radius, ICollection<T> outObjects)
		{
			// calculate the cell coords
			int centerCellX = (int)(position.x / mCellSize);
			int centerCellY = (int)(position.y / mCellSize);
			// calculate the number of cells to traverse (cells x cells -> quad around center)
			int cellCount = 1 + (int)(radius / mCellSize);
			// inefficient - alllocation, fill set
			for (int x = centerCellX - cellCount; x <= centerCellX + cellCount; ++x)
				for (int y = centerCellY - cellCount; y <= centerCellY + cellCount; ++y)
					AppendObjectsFromCell(HashForPosition(x, y), outObjects);
		}
		#endregion
	}
}
