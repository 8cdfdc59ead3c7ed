/*
 * Declares only contracts, with no behavior. IMesh mirrors the per-vertex arrays, submesh
 * triangles and blend-shape frames of a Unity Mesh, so wrappers can stand in for it. IMeshDatabase
 * looks meshes up by name. The remaining interfaces supply per-vertex mask flags, per-bone local
 * offsets, per-channel shape offsets and per-channel weights.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using VALTERO.Parallelism;
using VALTERO.Tools;

namespace VALTERO.Geometry
{
	public interface IMesh
	{
		Matrix4x4[] bindposes { get; set; }
		int blendShapeCount { get; }
		BoneWeight[] boneWeights { get; set; }
		Bounds bounds { get; set; }
		Color[] colors { get; set; }
		Color32[] colors32 { get; set; }
		bool isReadable { get; }
		Vector3[] normals { get; set; }
		int subMeshCount { get; set; }
		Vector4[] tangents { get; set; }
		int[] triangles { get; set; }
		Vector2[] uv { get; set; }
		Vector2[] uv2 { get; set; }
		Vector2[] uv3 { get; set; }
		Vector2[] uv4 { get; set; }
		int vertexCount { get; }
		Vector3[] vertices { get; set; }

		/// <summary>
		/// Upper limit on how many vertices the mesh can hold; each implementation decides it, for
		/// example from its index format.
		/// </summary>
		int maxSupportedVertexCount { get; }

		void Clear();
		void AddBlendShapeFrame(string shapeName, float frameWeight,
			Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents);
		void ClearBlendShapes();
		int GetBlendShapeFrameCount(int shapeIndex);
		void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex,
			Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents);
		float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex);
		int GetBlendShapeIndex(string blendShapeName);
		string GetBlendShapeName(int shapeIndex);
		void SetTriangles(int[] triangles, int submesh);
		int[] GetTriangles(int submesh);
	}

	public interface IMeshDatabase
	{
		bool Exists(string name);
		IMesh Find(string name);
		IMesh[] FindAll(string[] names);
	}

	public interface IMeshMaskSampler
	{
		bool IsMasked(int vertexIndex);
	}

	public interface IRigAdjust
	{
		/// <summary>
		/// All three transform parts are passed by ref, so callers supply starting values that the
		/// implementation adjusts in place.
		/// </summary>
		void GetLocalBoneOffset(string boneName,
			ref Vector3 position, ref Quaternion rotation, ref Vector3 scale);
	}

	public interface IShapeOffsetProvider
	{
		int ChannelCount { get; }
		/// <summary>
		/// Returns one channel's deltas as three separate lists of ranges, for vertices, normals
		/// and tangents, through out parameters.
		/// </summary>
		void GetDelta(int channelIndex, out IList<IShapeOffsetRange> vertices,
			out IList<IShapeOffsetRange> normals, out IList<IShapeOffsetRange> tangents);
	}

	public interface IShapeOffsetRange
	{
		/// <summary>
		/// Index of the element where this range's offsets start.
		/// </summary>
		int FirstIndex { get; }
		IList<Vector3> Offsets { get; }
	}

	public interface IWeightProvider
	{
		int ChannelCount { get; }
		float GetWeight(int channelIndex);
	}
}
