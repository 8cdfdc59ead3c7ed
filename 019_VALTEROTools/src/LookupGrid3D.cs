using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Tools
{
	///
	/// https://gamedev.stackexchange.com/questions/50215/efficient-2d-spatial-grid-collision-data-structure
	///
	public class LookupGrid3D<T>
	{
		private float mCellSize = 1.0f;

		public LookupGrid3D(float cellSize)
		{
			mCellSize = cellSize;
		}

		public float CellSize { get { return mCellSize; } }

		Dictionary<T, ulong> mObjectCells = new Dictionary<T, ulong>();								// maps objects to hash-keys
		Dictionary<ulong, List<T>> mCells = new Dictionary<ulong, List<T>>();							// maps hash-keys to objects

		/// <summary>
		/// Keys combine the cell coordinates by multiply-add. Different cells could still share a
		/// key.
		/// </summary>
		ulong HashForPosition(int cellX, int cellY, int cellZ)
		{
			ulong hash = 17uL;
			hash = 16777619uL * hash + (ulong)cellX;
			hash = 16777619uL * hash + (ulong)cellY;
			hash = 16777619uL * hash + (ulong)cellZ;
			return hash;
		}

		public void AddObject(Vector3 position, T o)
		{
			// calculate the cell coords
			int cellX = (int)(position.x / mCellSize);
			int cellY = (int)(position.y / mCellSize);
			int cellZ = (int)(position.z / mCellSize);
			// calculate the hash
			ulong hash = HashForPosition(cellX, cellY, cellZ);
			// store it in the object map for fast delete
			mObjectCells.Add(o, hash);
			// store the object in the cell
			if (mCells.ContainsKey(hash))
				mCells[hash].Add(o);
			else
				mCells.Add(hash, new List<T> { o });
		}

		public void RemoveObject(T o)
		{
			// get the hash
			var hash = mObjectCells[o];
			// remove it from the object map
			mObjectCells.Remove(o);
			// remove it from the cell
			mCells[hash].Remove(o);
		}

		/// <summary>
		/// The HashSet avoids duplicates when cells share a key.
		/// </summary>
		void AppendObjectsFromCell(ulong hash, HashSet<T> outObjects)
		{
			if (mCells.ContainsKey(hash))
			{
				outObjects.UnionWith(mCells[hash]);
			}
		}

		/// <summary>
		/// Scans (2n+1)^3 cells, with n = 1 + radius/cellSize; e.g. radius 1 with cell size 1 gives
		/// 125 lookups.
		/// </summary>
		public void FindNearCandidates(Vector3 position, float radius, HashSet<T> outObjects)
		{
			// calculate the cell coords
			int centerCellX = (int)(position.x / mCellSize);
			int centerCellY = (int)(position.y / mCellSize);
			int centerCellZ = (int)(position.z / mCellSize);
			// calculate the number of cells to traverse (cells x cells -> quad around center)
			int cellCount = 1 + (int)(radius / mCellSize);
			// inefficient - alllocation, fill set
			for (int x = centerCellX - cellCount; x <= centerCellX + cellCount; ++x)
				for (int y = centerCellY - cellCount; y <= centerCellY + cellCount; ++y)
					for (int z = centerCellZ - cellCount; z <= centerCellZ + cellCount; ++z)
						AppendObjectsFromCell(HashForPosition(x, y, z), outObjects);
		}
	}
}
