/*
 * Provides IMesh implementations and a vertex welder. Unity3dMesh adapts a UnityEngine.Mesh.
 * TransformedMesh wraps any IMesh so that positions, normals, tangents and blend-shape deltas are
 * read through a matrix and written back through its inverse. VertexOnlyMeshDecorator passes
 * positions, topology, bone data and blend-shape data through and hides the other per-vertex
 * attributes. VertexWelder finds vertices within set distances in every present attribute, builds
 * a survivor map and a running removal count, then shrinks each attribute array and rewrites each
 * submesh's triangle indices.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using VALTERO.Tools;

namespace VALTERO.Geometry
{
	/// <summary>
	/// Presents the wrapped mesh in the space given by transform. Reads convert stored data by
	/// transform, and writes convert incoming data by inverseTransform before storing it. Only
	/// vertices, normals, tangents and blend-shape deltas are converted; every other member passes
	/// through unchanged.
	/// </summary>
	public class TransformedMesh : IMesh
	{
		private IMesh mesh;
		private Matrix4x4 transform;
		/// <summary>
		/// Computed once in the constructor and reused by every setter; nothing reassigns transform
		/// afterwards, so the pair stays consistent.
		/// </summary>
		private Matrix4x4 inverseTransform;
		/// <summary>
		/// Filled lazily on first read and then returned as the same array each time until Clear, so
		/// a caller that edits the returned array edits the cache, not the wrapped mesh.
		/// </summary>
		private Vector3[] cachedVertices;
		/// <summary>
		/// Same caching rule as cachedVertices, here for normals and tangents converted as
		/// directions.
		/// </summary>
		private Vector3[] cachedNormals;
		private Vector4[] cachedTangents;

		public TransformedMesh(IMesh mesh, Matrix4x4 transform)
		{
			this.mesh = mesh;
			this.transform = transform;
			this.inverseTransform = transform.inverse;
		}

		public Matrix4x4[] bindposes { get { return mesh.bindposes; } set { mesh.bindposes = value; } }

		public int blendShapeCount { get { return mesh.blendShapeCount; } }

		/// <summary>
		/// Converts in place. Positions use MultiplyPoint, which applies the matrix's translation,
		/// while directions use MultiplyVector, which ignores it, so a normal is never shifted by
		/// the offset.
		/// </summary>
		private static void Transform(Vector3[] v, Matrix4x4 m, bool point)
		{
			if (point)
				for (int i = 0; i < v.Length; i++)
					v[i] = m.MultiplyPoint(v[i]);
			else
				for (int i = 0; i < v.Length; i++)
					v[i] = m.MultiplyVector(v[i]);
		}

		private static void Transform(Vector4[] v, Matrix4x4 m, bool point)
		{
			if (point)
			{
				for (int i = 0; i < v.Length; i++)
				{
					// The Vector3 cast drops w and the cast back sets it to 0, so w, which carries
					// a tangent's sign in Unity, is saved first and restored afterwards.
					float tw = v[i].w;
					v[i] = (Vector4)m.MultiplyPoint((Vector3)v[i]);
					v[i].w = tw;
				}
			}
			else for (int i = 0; i < v.Length; i++)
			{
				float tw = v[i].w;
				v[i] = (Vector4)m.MultiplyVector((Vector3)v[i]);
				v[i].w = tw;
			}
		}

		public BoneWeight[] boneWeights { get { return mesh.boneWeights; } set { mesh.boneWeights = value; } }

		public Bounds bounds { get { return mesh.bounds; } set { mesh.bounds = value; } }

		public Color[] colors { get { return mesh.colors; } set { mesh.colors = value; } }

		public Color32[] colors32 { get { return mesh.colors32; } set { mesh.colors32 = value; } }

		public bool isReadable { get { return mesh.isReadable; } }

		public Vector3[] normals
		{
			get
			{
				if (cachedNormals == null)
				{
					// Copied first because Transform works in place, and converting mesh.normals
					// directly could alter the array the wrapped mesh returned.
					cachedNormals = new Vector3[mesh.normals.Length];
					mesh.normals.CopyTo(cachedNormals, 0);
					Transform(cachedNormals, transform, false);
				}
				return cachedNormals;
			}
			set
			{
				// The incoming value is already in transformed space, so an existing cache takes
				// it unchanged. If no cache exists, none is made, and the next read rebuilds it
				// from the stored data.
				if (cachedNormals != null)
				{
					Array.Resize(ref cachedNormals, value.Length);
					value.CopyTo(cachedNormals, 0);
				}
				// Converted on a copy, so the caller's array and the cache keep transformed values
				// while the wrapped mesh receives local ones.
				var vals = new Vector3[value.Length];
				value.CopyTo(vals, 0);
				Transform(vals, inverseTransform, false);
				mesh.normals = vals;
			}
		}

		public int subMeshCount { get { return mesh.subMeshCount; } set { mesh.subMeshCount = value; } }

		public Vector4[] tangents
		{
			get
			{
				if (cachedTangents == null)
				{
					cachedTangents = new Vector4[mesh.tangents.Length];
					mesh.tangents.CopyTo(cachedTangents, 0);
					Transform(cachedTangents, transform, false);
				}
				return cachedTangents;
			}
			set
			{
				// Same order as the normals setter; w of each tangent survives the inverse
				// conversion through the Vector4 overload of Transform.
				if (cachedTangents != null)
				{
					Array.Resize(ref cachedTangents, value.Length);
					value.CopyTo(cachedTangents, 0);
				}
				var vals = new Vector4[value.Length];
				value.CopyTo(vals, 0);
				Transform(vals, inverseTransform, false);
				mesh.tangents = vals;
			}
		}

		public int[] triangles { get { return mesh.triangles; } set { mesh.triangles = value; } }

		public Vector2[] uv { get { return mesh.uv; } set { mesh.uv = value; } }
		public Vector2[] uv2 { get { return mesh.uv2; } set { mesh.uv2 = value; } }
		public Vector2[] uv3 { get { return mesh.uv3; } set { mesh.uv3 = value; } }
		public Vector2[] uv4 { get { return mesh.uv4; } set { mesh.uv4 = value; } }

		public int vertexCount { get { return mesh.vertexCount; } }

		public int maxSupportedVertexCount { get { return mesh.maxSupportedVertexCount; } }

		public Vector3[] vertices
		{
			get
			{
				if (cachedVertices == null)
				{
					cachedVertices = new Vector3[mesh.vertices.Length];
					mesh.vertices.CopyTo(cachedVertices, 0);
					Transform(cachedVertices, transform, true);
				}
				return cachedVertices;
			}
			set
			{
				// Example: with a transform that translates by (0, 1, 0), setting vertex (0, 1, 0)
				// stores (0, 0, 0) in the wrapped mesh and keeps (0, 1, 0) in the cache.
				if (cachedVertices != null)
				{
					Array.Resize(ref cachedVertices, value.Length);
					value.CopyTo(cachedVertices, 0);
				}
				var vals = new Vector3[value.Length];
				value.CopyTo(vals, 0);
				Transform(vals, inverseTransform, true);
				mesh.vertices = vals;
			}
		}

		/// <summary>
		/// Dropping the caches makes the next read of vertices, normals or tangents reload from the
		/// cleared mesh instead of returning stale arrays.
		/// </summary>
		public void Clear() { mesh.Clear(); cachedVertices = null; cachedNormals = null; cachedTangents = null; }

		/// <summary>
		/// Deltas are differences, so they go through the inverse as vectors, without translation.
		/// Copies keep the caller's arrays unchanged, and all three arrays are read for Length, so
		/// none may be null.
		/// </summary>
		public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			var vals = new Vector3[deltaVertices.Length];
			var vals2 = new Vector3[deltaNormals.Length];
			var vals3 = new Vector3[deltaTangents.Length];
			deltaVertices.CopyTo(vals, 0);
			deltaNormals.CopyTo(vals2, 0);
			deltaTangents.CopyTo(vals3, 0);
			Transform(vals, inverseTransform, false);
			Transform(vals2, inverseTransform, false);
			Transform(vals3, inverseTransform, false);
			mesh.AddBlendShapeFrame(shapeName, frameWeight, vals, vals2, vals3);
		}

		public void ClearBlendShapes() { mesh.ClearBlendShapes(); }

		public int GetBlendShapeFrameCount(int shapeIndex)
		{
			return mesh.GetBlendShapeFrameCount(shapeIndex);
		}

		/// <summary>
		/// Reads into temporary arrays sized like the caller's, converts them by transform, then
		/// copies them into the caller's arrays, so the caller receives deltas in transformed
		/// space.
		/// </summary>
		public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			var vals = new Vector3[deltaVertices.Length];
			var vals2 = new Vector3[deltaNormals.Length];
			var vals3 = new Vector3[deltaTangents.Length];
			mesh.GetBlendShapeFrameVertices(shapeIndex, frameIndex, vals, vals2, vals3);
			Transform(vals, transform, false);
			Transform(vals2, transform, false);
			Transform(vals3, transform, false);
			vals.CopyTo(deltaVertices, 0);
			vals2.CopyTo(deltaNormals, 0);
			vals3.CopyTo(deltaTangents, 0);
		}

		public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
		{
			return mesh.GetBlendShapeFrameWeight(shapeIndex, frameIndex);
		}

		public int GetBlendShapeIndex(string blendShapeName)
		{
			return mesh.GetBlendShapeIndex(blendShapeName);
		}

		public string GetBlendShapeName(int shapeIndex)
		{
			return mesh.GetBlendShapeName(shapeIndex);
		}

		public int[] GetTriangles(int submesh) { return mesh.GetTriangles(submesh); }

		public void SetTriangles(int[] triangles, int submesh) { mesh.SetTriangles(triangles, submesh); }
	}

	/// <summary>
	/// Adapter in which every member forwards to the wrapped UnityEngine.Mesh. InternalMesh hands
	/// out that same Mesh to code that needs the engine type.
	/// </summary>
	public class Unity3dMesh : IMesh
	{
		private Mesh mesh;

		public Unity3dMesh(Mesh mesh) { this.mesh = mesh; }

		public Mesh InternalMesh { get { return mesh; } }

		public Matrix4x4[] bindposes { get { return mesh.bindposes; } set { mesh.bindposes = value; } }
		public int blendShapeCount { get { return mesh.blendShapeCount; } }
		public BoneWeight[] boneWeights { get { return mesh.boneWeights; } set { mesh.boneWeights = value; } }
		public Bounds bounds { get { return mesh.bounds; } set { mesh.bounds = value; } }
		public Color[] colors { get { return mesh.colors; } set { mesh.colors = value; } }
		public Color32[] colors32 { get { return mesh.colors32; } set { mesh.colors32 = value; } }
		public bool isReadable { get { return mesh.isReadable; } }
		public Vector3[] normals { get { return mesh.normals; } set { mesh.normals = value; } }
		public int subMeshCount { get { return mesh.subMeshCount; } set { mesh.subMeshCount = value; } }
		public Vector4[] tangents { get { return mesh.tangents; } set { mesh.tangents = value; } }
		public int[] triangles { get { return mesh.triangles; } set { mesh.triangles = value; } }
		public Vector2[] uv { get { return mesh.uv; } set { mesh.uv = value; } }
		public Vector2[] uv2 { get { return mesh.uv2; } set { mesh.uv2 = value; } }
		public Vector2[] uv3 { get { return mesh.uv3; } set { mesh.uv3 = value; } }
		public Vector2[] uv4 { get { return mesh.uv4; } set { mesh.uv4 = value; } }
		public int vertexCount { get { return mesh.vertexCount; } }
		public Vector3[] vertices { get { return mesh.vertices; } set { mesh.vertices = value; } }
		/// <summary>
		/// Reports 65535 for a 16-bit index format and int.MaxValue for any other format.
		/// </summary>
		public int maxSupportedVertexCount { get { return (mesh.indexFormat == IndexFormat.UInt16) ? 65535 : int.MaxValue; } }

		/// <summary>
		/// Calls Mesh.Clear with keepVertexLayout set to true.
		/// </summary>
		public void Clear() { mesh.Clear(true); }

		public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			mesh.AddBlendShapeFrame(shapeName, frameWeight, deltaVertices, deltaNormals, deltaTangents);
		}

		public void ClearBlendShapes() { mesh.ClearBlendShapes(); }

		public int GetBlendShapeFrameCount(int shapeIndex)
		{
			return mesh.GetBlendShapeFrameCount(shapeIndex);
		}

		public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			mesh.GetBlendShapeFrameVertices(shapeIndex, frameIndex, deltaVertices, deltaNormals, deltaTangents);
		}

		public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
		{
			return mesh.GetBlendShapeFrameWeight(shapeIndex, frameIndex);
		}

		public int GetBlendShapeIndex(string blendShapeName)
		{
			return mesh.GetBlendShapeIndex(blendShapeName);
		}

		public string GetBlendShapeName(int shapeIndex)
		{
			return mesh.GetBlendShapeName(shapeIndex);
		}

		public int[] GetTriangles(int submesh) { return mesh.GetTriangles(submesh); }

		public void SetTriangles(int[] triangles, int submesh) { mesh.SetTriangles(triangles, submesh); }

		/// <summary>
		/// Hashes by the wrapped Mesh, or returns 0 when none was given, so two wrappers of the
		/// same Mesh give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return (mesh == null) ? 0 : mesh.GetHashCode();
		}
	}

	/// <summary>
	/// Implements IMesh explicitly, so its members are reachable only through an IMesh reference.
	/// Colors, normals, tangents and all four UV sets read as new empty arrays and throw
	/// NotSupportedException on assignment; everything else forwards to inner.
	/// </summary>
	public class VertexOnlyMeshDecorator : IMesh
	{
		private readonly IMesh inner;

		public VertexOnlyMeshDecorator(IMesh inner) { this.inner = inner; }

		Matrix4x4[] IMesh.bindposes { get { return inner.bindposes; } set { inner.bindposes = value; } }
		int IMesh.blendShapeCount { get { return inner.blendShapeCount; } }
		BoneWeight[] IMesh.boneWeights { get { return inner.boneWeights; } set { inner.boneWeights = value; } }
		Bounds IMesh.bounds { get { return inner.bounds; } set { inner.bounds = value; } }

		Color[] IMesh.colors
		{
			// A fresh zero-length array on each read. Code that compares an attribute's length
			// with the vertex count, as VertexWelder does, treats the attribute as absent.
			get { return new Color[0]; }
			set { throw new NotSupportedException("Can not modify colors"); }
		}

		Color32[] IMesh.colors32
		{
			get { return new Color32[0]; }
			set { throw new NotSupportedException("Can not modify colors"); }
		}

		bool IMesh.isReadable { get { return inner.isReadable; } }

		Vector3[] IMesh.normals
		{
			get { return new Vector3[0]; }
			set { throw new NotSupportedException("Can not modify normals"); }
		}

		int IMesh.subMeshCount { get { return inner.subMeshCount; } set { inner.subMeshCount = value; } }

		Vector4[] IMesh.tangents
		{
			get { return new Vector4[0]; }
			set { throw new NotSupportedException("Can not modify tangents"); }
		}

		int[] IMesh.triangles { get { return inner.triangles; } set { inner.triangles = value; } }

		Vector2[] IMesh.uv
		{
			get { return new Vector2[0]; }
			set { throw new NotSupportedException("Can not modify UVs"); }
		}

		Vector2[] IMesh.uv2
		{
			get { return new Vector2[0]; }
			set { throw new NotSupportedException("Can not modify UVs"); }
		}

		Vector2[] IMesh.uv3
		{
			get { return new Vector2[0]; }
			set { throw new NotSupportedException("Can not modify UVs"); }
		}

		Vector2[] IMesh.uv4
		{
			get { return new Vector2[0]; }
			set { throw new NotSupportedException("Can not modify UVs"); }
		}

		int IMesh.vertexCount { get { return inner.vertexCount; } }
		Vector3[] IMesh.vertices { get { return inner.vertices; } set { inner.vertices = value; } }
		int IMesh.maxSupportedVertexCount { get { return inner.maxSupportedVertexCount; } }

		void IMesh.AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			inner.AddBlendShapeFrame(shapeName, frameWeight, deltaVertices, deltaNormals, deltaTangents);
		}

		void IMesh.Clear() { inner.Clear(); }
		void IMesh.ClearBlendShapes() { inner.ClearBlendShapes(); }

		int IMesh.GetBlendShapeFrameCount(int shapeIndex)
		{
			return inner.GetBlendShapeFrameCount(shapeIndex);
		}

		void IMesh.GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			inner.GetBlendShapeFrameVertices(shapeIndex, frameIndex, deltaVertices, deltaNormals, deltaTangents);
		}

		float IMesh.GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
		{
			return inner.GetBlendShapeFrameWeight(shapeIndex, frameIndex);
		}

		int IMesh.GetBlendShapeIndex(string blendShapeName) { return inner.GetBlendShapeIndex(blendShapeName); }
		string IMesh.GetBlendShapeName(int shapeIndex) { return inner.GetBlendShapeName(shapeIndex); }
		int[] IMesh.GetTriangles(int submesh) { return inner.GetTriangles(submesh); }
		void IMesh.SetTriangles(int[] triangles, int submesh) { inner.SetTriangles(triangles, submesh); }
	}

	/// <summary>
	/// Merges vertices whose positions and present attributes each differ by no more than the
	/// configured distances, then removes the duplicates and points triangles at the vertex that is
	/// kept.
	/// </summary>
	public class VertexWelder
	{
		public struct Options
		{
			public float MaxDistance;
			public float MaxUVDistance;
			public float MaxNormalDistance;
			public float MaxTangentDistance;
			public float MaxColorDistance;

			/// <summary>
			/// MaxTangentDistance is not set here, so it stays 0. In single precision, 1e-45f
			/// squared underflows to 0, so every squared threshold in Default is 0 and only exact
			/// matches merge.
			/// </summary>
			public static readonly Options Default = new Options
			{
				MaxDistance = 1e-45f,
				MaxUVDistance = 1e-45f,
				MaxNormalDistance = 1e-45f,
				MaxColorDistance = 1e-45f
			};
		}

		private readonly Options originalOptions;
		/// <summary>
		/// Thresholds are squared once here so comparisons can use SqrMagnitude without a square
		/// root; for example, a distance of 0.01 becomes 0.0001.
		/// </summary>
		private readonly float maxDistanceSquared;
		private readonly float maxUVDistanceSquared;
		private readonly float maxNormalDistanceSquared;
		private readonly float maxTangentDistanceSquared;
		private readonly float maxColorDistanceSquared;

		public VertexWelder(Options options)
		{
			originalOptions = options;
			maxDistanceSquared = originalOptions.MaxDistance * originalOptions.MaxDistance;
			maxUVDistanceSquared = originalOptions.MaxUVDistance * originalOptions.MaxUVDistance;
			maxNormalDistanceSquared = originalOptions.MaxNormalDistance * originalOptions.MaxNormalDistance;
			maxTangentDistanceSquared = originalOptions.MaxTangentDistance * originalOptions.MaxTangentDistance;
			maxColorDistanceSquared = originalOptions.MaxColorDistance * originalOptions.MaxColorDistance;
		}

		public void Apply(IMesh mesh)
		{
			// Bone weights and blend-shape deltas are per-vertex too, but nothing below reduces
			// them, so such meshes are rejected before anything changes.
			if (mesh.blendShapeCount > 0)
				throw new InvalidOperationException("Can not weld vertices on meshes with blend shapes");
			if (mesh.boneWeights != null && mesh.boneWeights.Length > 0)
				throw new InvalidOperationException("Can not weld vertices on meshes with bone weights");

			// Both arrays hold one entry per vertex and are filled by FindCoincidingVertexPairs
			// before any use.
			int[] firstCoincidingVertexMap = new int[mesh.vertexCount];
			int[] removalSAT = new int[mesh.vertexCount];
			FindCoincidingVertexPairs(mesh, firstCoincidingVertexMap, removalSAT);
			var vertices = mesh.vertices;
			var normals = mesh.normals;
			var tangents = mesh.tangents;
			var uvs = mesh.uv;
			var uv2 = mesh.uv2;
			var uv3 = mesh.uv3;
			var uv4 = mesh.uv4;
			var colors = mesh.colors;
			// Every array is shrunk with the same running count, which keeps the attributes
			// aligned by index; empty attribute arrays come back unchanged.
			Reduce(ref vertices, removalSAT);
			Reduce(ref normals, removalSAT);
			Reduce(ref tangents, removalSAT);
			Reduce(ref uvs, removalSAT);
			Reduce(ref uv2, removalSAT);
			Reduce(ref uv3, removalSAT);
			Reduce(ref uv4, removalSAT);
			Reduce(ref colors, removalSAT);
			// Triangles are rewritten before the shrunken vertices are assigned. Every remapped
			// index is below the new vertex count, so the indices stay in range both before and
			// after the vertices shrink.
			for (int i = 0; i < mesh.subMeshCount; ++i)
			{
				var triangles = mesh.GetTriangles(i);
				AdjustIndices(triangles, removalSAT, firstCoincidingVertexMap);
				mesh.SetTriangles(triangles, i);
			}
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.tangents = tangents;
			mesh.uv = uvs;
			mesh.uv2 = uv2;
			mesh.uv3 = uv3;
			mesh.uv4 = uv4;
			mesh.colors = colors;
		}

		private static void AdjustIndices(int[] indices, int[] removalSAT, int[] remapTable)
		{
			// Example: with vertex 2 merged into 0 and the running count [0, 0, 1, 1], index 2
			// maps to 0 and becomes 0 - 0 = 0, while index 3 maps to itself and becomes 3 - 1 = 2.
			for (int i = 0; i < indices.Length; ++i)
			{
				int firstVertexIndex = remapTable[indices[i]];
				// The mapped target is never itself removed: FindCoincidingVertexPairs maps to the
				// survivor, and its own SAT entry did not add 1 for it.
				indices[i] = firstVertexIndex - removalSAT[firstVertexIndex];
			}
		}

		/// <summary>
		/// removalSAT[i] counts the removed vertices at or before i, so a kept element i moves to
		/// slot i - removalSAT[i], and the last entry is the total removed.
		/// </summary>
		private static void Reduce<T>(ref T[] elements, int[] removalSAT)
		{
			// An empty array means the mesh has no such attribute, and it is left empty.
			if (elements.Length == 0)
				return;
			var removedElementCount = removalSAT[removalSAT.Length - 1];
			var remainingElements = new T[elements.Length - removedElementCount];
			// Going downward, a removed element writes into the slot of the element before it, and
			// that element then overwrites it, so every slot ends with a kept element; vertex 0 is
			// never removed. Example: the count [0, 0, 1, 1] sends elements 3, 2, 1, 0 to slots 2,
			// 1, 1, 0, giving [e0, e1, e3].
			for (int i = elements.Length - 1; i >= 0; --i)
				remainingElements[i - removalSAT[i]] = elements[i];
			elements = remainingElements;
		}

		/// <summary>
		/// For each vertex, records the lowest lower index it can merge with, or itself, and then
		/// the vertex that one survives as. It flags merged vertices in removalSAT and then turns
		/// the flags into a running total. Both arrays must hold vertexCount entries.
		/// </summary>
		public void FindCoincidingVertexPairs(IMesh mesh, int[] firstCoincidingVertexMap, int[] removalSAT)
		{
			var vertices = mesh.vertices;
			var normals = mesh.normals;
			var tangents = mesh.tangents;
			var uvs = mesh.uv;
			var uv2 = mesh.uv2;
			var uv3 = mesh.uv3;
			var uv4 = mesh.uv4;
			var colors = mesh.colors;

			// Grid cells are 1/1024 of the largest bounds side, so bounds of size 10 give cells
			// about 0.0098 wide. Near-zero bounds fall back to 100, giving cells 100/1024 wide.
			var boundsSize = mesh.bounds.size;
			var largestExtent = Mathf.Max(boundsSize.x, boundsSize.y, boundsSize.z);

			if (largestExtent < float.Epsilon)
				largestExtent = 100;

			var grid = new LookupGrid3D<int>(largestExtent / 1024);
			for (var i = 0; i < mesh.vertexCount; i++)
				grid.AddObject(vertices[i], i);

			var tempList = new HashSet<int>();
			var sortedTempList = new List<int>();

			for (var i = mesh.vertexCount - 1; i >= 0; i--)
			{
				// Assume all vertices are their own reference
				var coincident = i;
				tempList.Clear();
				// Candidates arrive as an unordered set searched within twice MaxDistance; the
				// exact distances are checked below.
				grid.FindNearCandidates(vertices[i], originalOptions.MaxDistance * 2, tempList);
				if (tempList.Count > 0)
				{
					sortedTempList.Clear();
					sortedTempList.AddRange(tempList);
					// Candidates are sorted ascending, so the first one accepted is the
					// lowest-index match.
					sortedTempList.Sort();
					foreach (var sortedIndex in sortedTempList)
					{
						// Only lower indices can be merge targets, so the lowest index in any
						// group survives and index 0 is never removed.
						if (sortedIndex >= i)
							continue;
						var dv = Vector3.SqrMagnitude(vertices[i] - vertices[sortedIndex]);
						if (dv > maxDistanceSquared)
							continue;
						// Each attribute is compared only when its array has one entry per vertex,
						// so an absent or mismatched array never blocks a merge. Any attribute
						// that fails sends the search on to the next candidate.
						if (normals.Length == vertices.Length)
						{
							var dn = Vector3.SqrMagnitude(normals[i] - normals[sortedIndex]);
							if (dn > maxNormalDistanceSquared)
								continue;
						}
						if (tangents.Length == vertices.Length)
						{
							var dt = Vector4.SqrMagnitude(tangents[i] - tangents[sortedIndex]);
							if (dt > maxTangentDistanceSquared)
								continue;
						}
						if (uvs.Length == vertices.Length)
						{
							var duv = Vector2.SqrMagnitude(uvs[i] - uvs[sortedIndex]);
							if (duv > maxUVDistanceSquared)
								continue;
						}
						if (uv2.Length == vertices.Length)
						{
							var duv = Vector2.SqrMagnitude(uv2[i] - uv2[sortedIndex]);
							if (duv > maxUVDistanceSquared)
								continue;
						}
						if (uv3.Length == vertices.Length)
						{
							var duv = Vector2.SqrMagnitude(uv3[i] - uv3[sortedIndex]);
							if (duv > maxUVDistanceSquared)
								continue;
						}
						if (uv4.Length == vertices.Length)
						{
							var duv = Vector2.SqrMagnitude(uv4[i] - uv4[sortedIndex]);
							if (duv > maxUVDistanceSquared)
								continue;
						}
						if (colors.Length == vertices.Length)
						{
							// Color converts to Vector4, so this distance covers r, g, b and a
							// together.
							var dc = Vector4.SqrMagnitude(colors[i] - colors[sortedIndex]);
							if (dc > maxColorDistanceSquared)
								continue;
						}

						coincident = sortedIndex;
						break;
					}
				}
				// A flag of 1 marks vertex i for removal; the prefix sum below turns the flags
				// into counts.
				if (coincident != i)
					removalSAT[i] = 1;
				firstCoincidingVertexMap[i] = coincident;
			}

			// A vertex merged with one that is merged in turn follows it to the survivor; going up,
			// the lower one is already resolved.
			for (var i = 1; i < mesh.vertexCount; ++i)
				firstCoincidingVertexMap[i] = firstCoincidingVertexMap[firstCoincidingVertexMap[i]];

			// Calculate summed area table
			for (var i = 1; i < mesh.vertexCount; ++i)
				removalSAT[i] += removalSAT[i - 1];
		}
	}

	/// <summary>
	/// Holds one float per channel in a Unity-serialized array; the parameterless constructor
	/// starts with zero channels.
	/// </summary>
	[Serializable()]
	public class WeightKeeper : IWeightProvider
	{
		[SerializeField()]
		private float[] weights;

		public WeightKeeper(int channelCount)
		{
			this.weights = new float[channelCount];
		}

		public WeightKeeper()
			: this(0)
		{
		}

		/// <summary>
		/// Returns the live array, so writing through it changes the stored weights without calling
		/// SetWeight.
		/// </summary>
		public float[] Weights { get { return weights; } }
		public int ChannelCount { get { return weights.Length; } }

		/// <summary>
		/// Indexes the array directly, so a channel outside 0 to ChannelCount - 1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public float GetWeight(int channelIndex) { return weights[channelIndex]; }
		public void SetWeight(int channelIndex, float weight) { weights[channelIndex] = weight; }

		/// <summary>
		/// Exact comparison: the arrays must match in length and in every value under !=, so a NaN
		/// weight never compares equal. A null argument throws when its Length is read.
		/// </summary>
		public bool WeightsEqual(float[] weightsToCompare)
		{
			if (weightsToCompare.Length != weights.Length)
				return false;
			for (var i = 0; i < weights.Length; i++)
				if (weights[i] != weightsToCompare[i])
					return false;
			return true;
		}
	}
}
