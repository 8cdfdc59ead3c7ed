using UnityEngine;
using VALTERO.Geometry;
using VALTERO.CharacterCreator.Utilities;
using System.Collections;
using System.Collections.Generic;

namespace VALTERO.CharacterCreator
{
	public interface IResourceReference
	{
		string Identifier { get; }
	}

	public interface IResourceReference<T> : IResourceReference
	{
	}

	/// <summary>
	/// Holds the loaded content. The resolvers here build one around whatever content they found.
	/// </summary>
	public interface IStrongResourceReference<T> : IStrongResourceReference
	{
		T Content { get; }
	}

	/// <summary>
	/// Results arrive only through the callbacks. A chained resolver moves on to its next entry
	/// only when onFailed is called, so an implementation must call one of the two.
	/// </summary>
	public interface IResourceResolver<T>
	{
		/// <param name="reference">A strong or weak reference to the data you want. A weak reference can later be made strong by resolving it.</param>
		/// <param name="onResolved">A continuation delegate called if the resource was resolved.</param>
		/// <param name="onFailed">A delegate called if the resource could not be resolved.</param>
		void Resolve(IResourceReference<T> reference, System.Action<IStrongResourceReference<T>> onResolved, System.Action onFailed);
	}

	public interface ICharacterCreatorResourceResolver
	{
		IResourceResolver<Texture2D> TextureResolver { get; }
		IResourceResolver<IMesh> MeshResolver { get; }
		IResourceResolver<Material> MaterialResolver { get; }
		IResourceResolver<BakedMeshMask> BakedMeshMaskResolver { get; }
		IResourceResolver<IShapeOffsetProvider> ShapeOffsetsResolver { get; }
	}


	public interface IComponentBuilder
	{
		IBuildOp Adjust(BuiltCharacter livingCharacter, IBody b, BodyDescription description);
	}

	public interface IBuildOp
	{
		IEnumerator AsyncPrepareRoutine();
		IEnumerator SyncApplyRoutine();
	}

}
