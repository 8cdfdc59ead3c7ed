/*
 * Keeps the most recent N items added and overwrites the oldest once full. The items are exposed
 * oldest-first through an indexer and through an enumerator that walks that indexer up to Count.
 */
using System;
using System.Collections.Generic;

namespace VALTERO.Tools
{
	public class DuplicateItemException : Exception {
		public DuplicateItemException(string message) : base(message) {}
	}

	public class FixedCircularBuffer <T> : IEnumerable<T>
	{
		public void Add(T item)
		{
			// Once the array is full, each write replaces the oldest item, which sits at the
			// cursor, and Count stops growing at the array length.
			mValues[mInsertCursor] = item;
			mItemCount = System.Math.Min(mItemCount + 1, mValues.Length);
			mInsertCursor++;

			if (mInsertCursor >= mValues.Length)
				mInsertCursor = 0;
		}

		public void Clear()
		{
			mItemCount = mInsertCursor = 0;
		}

		#region implemented abstract members of IEnumerable

		/// <summary>
		/// The struct enumerator starts at -1 so the first MoveNext lands on index 0, and Current
		/// reads through the buffer's indexer.
		/// </summary>
		struct FixedCircularBufferEnumerator : IEnumerator <T>
		{
			public int Index;
			public FixedCircularBuffer<T> Buffer;
			public T Current 
			{
				get	{ return Buffer[Index]; }
			}
			object System.Collections.IEnumerator.Current {
				get { return Current; }
			}

			public void Dispose ()
			{
			}
	
			public bool MoveNext ()
			{
				++Index;
				return Index < Buffer.Count;
			}

			public void Reset ()
			{
				Index = -1;
			}
		}

		public IEnumerator<T> GetEnumerator ()
		{
			return new FixedCircularBufferEnumerator
			{
				Buffer = this,
				Index = -1
			};
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return GetEnumerator();
		}

		#endregion

		public int Count
		{
			get
			{
				return mItemCount;
			}
		}

		/// <summary>
		/// When the buffer is full, the oldest item is at the insert cursor. Example with size 3
		/// after adding A, B, C, D: the array is [D, B, C] and the cursor is 1, so index 0 gives B
		/// and index 2 gives D.
		/// </summary>
		public T this[int i]
		{
			get
			{
				// the first entries are stored sequentially
				if (mItemCount < mValues.Length)
					return mValues[i];

				// the following entries are stored circularly
				return mValues[(mInsertCursor + mValues.Length + i) % mValues.Length];
			}
		}

		public FixedCircularBuffer(int size)
		{
			mValues = new T[size];
		}

		#region internal data
		T[] mValues;
		int mItemCount;
		int mInsertCursor;
		#endregion
	}
}
