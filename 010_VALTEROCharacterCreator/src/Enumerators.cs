/*
 * Adapters that let a collection or enumerator of a derived type be used where the base-type
 * interface is needed. Each holds a reference to the wrapped object and forwards calls to it,
 * converting items through object as they cross between the two types. CastCollection passes
 * writes through, ReadOnlyCastCollection rejects them with NotSupportedException, and both
 * enumerate via CastEnumerator.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace VALTERO.CharacterCreator
{
	/// <summary>
	/// Underlying class to fix http://stackoverflow.com/questions/3019806/passing-ienumerableconcreteclass-when-ienumerablebaseclass-is-needed
	/// </summary>
	internal class CastEnumerator<GenericType, ConcreteType> : IEnumerator<GenericType>
		where ConcreteType : GenericType
	{
		/// <summary>
		/// Held by reference, so advancing, resetting or disposing this wrapper acts on the
		/// caller's enumerator directly.
		/// </summary>
		private IEnumerator<ConcreteType> wrapped;

		public CastEnumerator(IEnumerator<ConcreteType> wrapped)
		{
			this.wrapped = wrapped;
		}

		/// <summary>
		/// Gets the current item, cast to the higher-level class (the abstract class that this class inherits).
		/// </summary>
		public GenericType Current
		{
			// The detour through object lets the compiler accept a conversion between two type
			// parameters; the constraint ConcreteType : GenericType means the runtime value is
			// already a GenericType.
			get { return (GenericType)(object)wrapped.Current; }
		}

		/// <summary>
		/// Gets the current item as an object.
		/// </summary>
		object IEnumerator.Current
		{
			get { return wrapped.Current; }
		}

		/// <summary>
		/// Disposes the underlying wrapped object.
		/// </summary>
		public void Dispose()
		{
			wrapped.Dispose();
		}

		/// <summary>
		/// Moves the enumerator forward by one item, if available. If not, it will return false.
		/// </summary>
		public bool MoveNext()
		{
			return wrapped.MoveNext();
		}

		/// <summary>
		/// Resets/restarts the enumerator.
		/// </summary>
		public void Reset()
		{
			wrapped.Reset();
		}
	}

	#region Collection Cast
	/// <summary>
	/// Underlying class to fix http://stackoverflow.com/questions/3019806/passing-ienumerableconcreteclass-when-ienumerablebaseclass-is-needed
	/// </summary>
	internal class CastCollection<GenericType, ConcreteType> : ICollection<GenericType>
		where ConcreteType : GenericType
	{
		private ICollection<ConcreteType> concreteCollection;

		public CastCollection(ICollection<ConcreteType> concreteCollection)
		{
			this.concreteCollection = concreteCollection;
		}

		public int Count
		{
			get { return concreteCollection.Count; }
		}

		public bool IsReadOnly
		{
			get { return concreteCollection.IsReadOnly; }
		}

		public void Add(GenericType item)
		{
			// This cast goes the other way, so an item that is a GenericType but not a
			// ConcreteType, such as a sibling subclass, throws InvalidCastException instead of
			// being added.
			concreteCollection.Add((ConcreteType)(object)item);
		}

		public void Clear()
		{
			concreteCollection.Clear();
		}

		public bool Contains(GenericType item)
		{
			// Contains casts as well, so asking about an item of another subtype throws rather
			// than returning false.
			return concreteCollection.Contains((ConcreteType)(object)item);
		}

		public void CopyTo(GenericType[] array, int arrayIndex)
		{
			// The wrapped collection can only fill an array of its own element type, so items land
			// in a temporary array first and are then converted one by one. With 3 items copied to
			// arrayIndex 8 of a 10-slot array, slots 8 and 9 are written before the third write
			// throws IndexOutOfRangeException.
			ConcreteType[] underlyingArray = new ConcreteType[concreteCollection.Count];
			concreteCollection.CopyTo(underlyingArray, 0);
			for (int i = 0; i < underlyingArray.Length; i++)
			{
				array[arrayIndex + i] = (GenericType)(object)underlyingArray[i];
			}
		}

		public IEnumerator<GenericType> GetEnumerator()
		{
			return new CastEnumerator<GenericType, ConcreteType>(concreteCollection.GetEnumerator());
		}

		public bool Remove(GenericType item)
		{
			return concreteCollection.Remove((ConcreteType)(object)item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator only exposes items as object, so no cast wrapper is
			// needed.
			return concreteCollection.GetEnumerator();
		}
	}

	/// <summary>
	/// Underlying class to fix http://stackoverflow.com/questions/3019806/passing-ienumerableconcreteclass-when-ienumerablebaseclass-is-needed
	/// </summary>
	internal class ReadOnlyCastCollection<GenericType, ConcreteType> : ICollection<GenericType>
		where ConcreteType : GenericType
	{
		private ICollection<ConcreteType> concreteCollection;

		public ReadOnlyCastCollection(ICollection<ConcreteType> concreteCollection)
		{
			this.concreteCollection = concreteCollection;
		}

		public int Count
		{
			get { return concreteCollection.Count; }
		}

		public bool IsReadOnly
		{
			// Always read-only, whatever the wrapped collection reports; reads still see changes
			// made through the wrapped collection itself.
			get { return true; }
		}

		public void Add(GenericType item)
		{
			throw new NotSupportedException("Can not add to read-only collection");
		}

		public void Clear()
		{
			throw new NotSupportedException("Can not clear read-only collection");
		}

		public bool Contains(GenericType item)
		{
			// Casts like CastCollection.Contains, so an item of another subtype throws
			// InvalidCastException.
			return concreteCollection.Contains((ConcreteType)(object)item);
		}

		public void CopyTo(GenericType[] array, int arrayIndex)
		{
			// Same two-step copy as CastCollection.CopyTo, with the same partial writes when the
			// target array is too short.
			ConcreteType[] underlyingArray = new ConcreteType[concreteCollection.Count];
			concreteCollection.CopyTo(underlyingArray, 0);
			for (int i = 0; i < underlyingArray.Length; i++)
			{
				array[arrayIndex + i] = (GenericType)(object)underlyingArray[i];
			}
		}

		public IEnumerator<GenericType> GetEnumerator()
		{
			return new CastEnumerator<GenericType, ConcreteType>(concreteCollection.GetEnumerator());
		}

		public bool Remove(GenericType item)
		{
			throw new NotSupportedException("Can not remove from read-only collection");
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return concreteCollection.GetEnumerator();
		}
	}
	#endregion
}
