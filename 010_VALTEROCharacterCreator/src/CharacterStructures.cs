/*
 * Defines a resource reference that carries its content inline, and a serializable mask stored as
 * an array of 64-bit words.
 */
using UnityEngine;
using VALTERO.Geometry;
using VALTERO.CharacterCreator.Utilities;


namespace VALTERO.CharacterCreator
{
	internal class WrappedResource<T> : IResourceReference<T>
	{
		public WrappedResource(string identifier)
		{
			this.Identifier = identifier;
		}

		public string Identifier { get; private set; }
		public T Content { get; set; }
	}

	[System.Serializable]
	public struct BakedMeshMask
	{
		public long[] vertexFlagBitMask;
	}
}
