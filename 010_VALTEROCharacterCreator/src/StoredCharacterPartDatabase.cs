/*
 * A ScriptableObject that answers part queries by forwarding them to a flat database and hands out
 * a set of resolvers for resource references. Texture, material and baked-mask resolvers succeed
 * only for references that already carry their content inline. Mesh and shape-offset resolvers try
 * that first, then fall back to a lookup by Identifier in the mesh or shape-offset database.
 * ChainedResolver does the fallback by passing the next attempt to each resolver as its failure
 * callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALTERO.Geometry;
using VALTERO.CharacterCreator.Utilities;

namespace VALTERO.CharacterCreator
{

	public class StoredCharacterPartDatabase : ScriptableObject, ICharacterPartDatabase
	{

		public class ResourceResolver : ICharacterCreatorResourceResolver
		{
			/// <summary>
			/// Wraps already-available content so it can be handed to callers that expect a strong
			/// reference.
			/// </summary>
			private class PointlessStrongReference<T> : IStrongResourceReference<T>
			{
				public T Content { get; set; }
			}
			private class GenericWrappedResolve<T> : IResourceResolver<T>
			{
				public void Resolve(IResourceReference<T> reference, Action<IStrongResourceReference<T>> onResolved, Action onFailed)
				{
					// Only inline-content references resolve here. Their Content is passed on as
					// it is, so an unset Content is still reported as resolved.
					if (reference is WrappedResource<T>)
					{
						onResolved(new PointlessStrongReference<T>() {Content = (reference as WrappedResource<T>).Content});
					}
					else
					{
						onFailed();
					}
				}
			}
			private class MeshResolverFromDatabase : IResourceResolver<IMesh>
			{
				private IMeshDatabase database;

				public MeshResolverFromDatabase(IMeshDatabase database)
				{
					this.database = database;
				}

				public void Resolve(IResourceReference<IMesh> reference, Action<IStrongResourceReference<IMesh>> onResolved, Action onFailed)
				{
					// A null result from the identifier lookup is the only failure case.
					IMesh resolved = database.Find(reference.Identifier);
					if (resolved == null)
					{
						onFailed();
					}
					else
					{
						onResolved(new PointlessStrongReference<IMesh>() {Content = resolved});
					}
				}
			}
			private class ShapeOffsetsResolverFromDatabase : IResourceResolver<IShapeOffsetProvider>
			{
				ShapeOffsetStorage.ShapeOffsetsDatabase database;

				public ShapeOffsetsResolverFromDatabase(ShapeOffsetStorage.ShapeOffsetsDatabase database)
				{
					this.database = database;
				}

				public void Resolve(IResourceReference<IShapeOffsetProvider> reference, Action<IStrongResourceReference<IShapeOffsetProvider>> onResolved, Action onFailed)
				{
					ShapeOffsetStorage.ShapeOffsetsAsset result = this.database.Find(reference.Identifier);
					if (result == null)
					{
						onFailed();
					}
					else
					{
						// The callback receives the asset's ShapeOffsets, not the asset itself.
						onResolved(new PointlessStrongReference<IShapeOffsetProvider>() {Content = result.ShapeOffsets});
					}
				}
			}

			/// <summary>
			/// Tries its resolvers in the order given, and stops at the first one that calls
			/// onResolved.
			/// </summary>
			private class ChainedResolver<T> : IResourceResolver<T>
			{
				List<IResourceResolver<T>> resolverChain = new List<IResourceResolver<T>>();

				public ChainedResolver(params IResourceResolver<T>[] args)
				{
					resolverChain.AddRange(args);
				}

				public void Resolve(IResourceReference<T> reference, Action<IStrongResourceReference<T>> onResolved, Action onFailed)
				{
					// n is local to each Resolve call, so separate resolves never share progress.
					// nextTry is handed to each resolver as onFailed, so a failure moves on to the
					// next entry. With two resolvers: n=1 tries entry 0; if it fails, n=2 tries
					// entry 1; if that fails, n=3 exceeds Count 2 and onFailed runs. An empty
					// chain fails at once.
					int n = 0;

					// Have no other way to specify lambda's type as Action
					Action nextTry = null;
					nextTry = () =>
					{
						n++;
						if (resolverChain.Count < n)
						{
							onFailed();
							return;
						}

						resolverChain[n - 1].Resolve(reference, onResolved, nextTry);
					};

					nextTry();
				}
			}

			/// <summary>
			/// Reads db.MeshDatabase and db.ShapeOffsetsDatabase once, here. Fields reassigned
			/// later are not seen by this instance.
			/// </summary>
			public ResourceResolver(StoredCharacterPartDatabase db)
			{
				TextureResolver = new GenericWrappedResolve<Texture2D>();
				MaterialResolver = new GenericWrappedResolve<Material>();
				BakedMeshMaskResolver = new GenericWrappedResolve<BakedMeshMask>();

				MeshResolver = new ChainedResolver<IMesh>(
					new GenericWrappedResolve<IMesh>(),
					new MeshResolverFromDatabase(db.MeshDatabase));

				ShapeOffsetsResolver = new ChainedResolver<IShapeOffsetProvider>(
					new GenericWrappedResolve<IShapeOffsetProvider>(),
					new ShapeOffsetsResolverFromDatabase(db.ShapeOffsetsDatabase));
			}

			public IResourceResolver<IMesh> MeshResolver { get; private set; }

			public IResourceResolver<Texture2D> TextureResolver { get; private set; }

			public IResourceResolver<Material> MaterialResolver { get; private set; }

			public IResourceResolver<BakedMeshMask> BakedMeshMaskResolver { get; private set; }

			public IResourceResolver<IShapeOffsetProvider> ShapeOffsetsResolver { get; private set; }
		}

		/// <summary>
		/// Every part query and collection below is answered by this object. The collections are
		/// read through the ICharacterPartDatabase interface.
		/// </summary>
		public FlatCharacterPartDatabase Database;
		public MeshDatabase Meshes;
		public ShapeOffsetStorage.ShapeOffsetsDatabase ShapeOffsetsDatabase;

		public RuntimeAnimatorController AnimatorController
		{
			get
			{
				return Database.AnimatorController;
			}
		}

		public Material[] EyeMaterials
		{
			get
			{
				return Database.EyeMaterials;
			}
		}

		public ICollection<IGarment> Garments
		{
			get
			{
				return ((ICharacterPartDatabase)Database).Garments;
			}
		}

		public ICollection<IHeadgear> Headgears
		{
			get
			{
				return ((ICharacterPartDatabase)Database).Headgears;
			}
		}

		public ICollection<IBody> Bodies
		{
			get
			{
				return ((ICharacterPartDatabase)Database).Bodies;
			}
		}

		public IMeshDatabase MeshDatabase
		{
			get
			{
				return Meshes;
			}
		}

		public IBody FindBody(BodyDescription.BodyType @for)
		{
			return Database.FindBody(@for);
		}

		public IGarment FindGarment(GarmentType type, string idName, BodyDescription @for)
		{
			return Database.FindGarment(type, idName, @for);
		}

		public IHeadgear FindHeadgear(HeadgearType type, string idName, BodyDescription @for)
		{
			return Database.FindHeadgear(type, idName, @for);
		}

		/// <summary>
		/// Each read builds a new ResourceResolver, which captures the database fields as they are
		/// at that moment.
		/// </summary>
		public ICharacterCreatorResourceResolver UsedResourceResolver
		{
			get
			{
				return new ResourceResolver(this);
			}
		}
	}

}
