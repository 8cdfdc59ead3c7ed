/*
 * Bakes weighted blend-shape offsets into a static mesh. Bake starts from the vertices, normals
 * and tangents of the expression mesh passed to the constructor. It adds each channel's offset
 * ranges, scaled by that channel's weight. It then writes the result into the target, together
 * with the source's UVs, skinning and submeshes. Channel i of the IShapeOffsetProvider is paired
 * with weight i of the IWeightProvider, and the loop runs over the weight provider's ChannelCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MorphMeshBaker
	{
		private IMesh expressionMorphTargetsSourceMesh;

		public MorphMeshBaker(IMesh expressionMesh)
		{
			if (expressionMesh == null)
			{
				throw new ArgumentNullException("expressionMesh");
			}
			expressionMorphTargetsSourceMesh = expressionMesh;
		}

		public void Bake(IMesh into, IShapeOffsetProvider shapeOffsets, IWeightProvider weights)
		{
			IMesh mesh = expressionMorphTargetsSourceMesh;
			if (into == null)
			{
				throw new ArgumentNullException("into");
			}
			// A SoftwareMesh source returns clones from these getters, so accumulating offsets
			// below leaves the source mesh unchanged.
			Vector3[] vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;
			Vector4[] tangents = mesh.tangents;
			IList<IShapeOffsetRange> vertexRanges;
			IList<IShapeOffsetRange> normalRanges;
			IList<IShapeOffsetRange> tangentRanges;
			for (int i = 0; i < weights.ChannelCount; i++)
			{
				float weight = weights.GetWeight(i);
				// Channels with zero or negative weight are skipped, and their offsets are never
				// fetched.
				if (weight <= 0f)
				{
					continue;
				}
				shapeOffsets.GetDelta(i, out vertexRanges, out normalRanges, out tangentRanges);
				// Each range adds its offsets to consecutive indices starting at FirstIndex. A
				// range with FirstIndex 10 and three offsets touches vertices 10, 11 and 12, and
				// the offsets of several channels add up at the same index.
				for (int r = 0; r < vertexRanges.Count; r++)
				{
					IShapeOffsetRange range = vertexRanges[r];
					IList<Vector3> offsets = range.Offsets;
					int target = range.FirstIndex;
					int k = 0;
					while (k < range.Offsets.Count)
					{
						vertices[target] += offsets[k] * weight;
						k++;
						target++;
					}
				}
				for (int r = 0; r < normalRanges.Count; r++)
				{
					IShapeOffsetRange range = normalRanges[r];
					IList<Vector3> offsets = range.Offsets;
					int target = range.FirstIndex;
					int k = 0;
					while (k < range.Offsets.Count)
					{
						normals[target] += offsets[k] * weight;
						k++;
						target++;
					}
				}
				for (int r = 0; r < tangentRanges.Count; r++)
				{
					IShapeOffsetRange range = tangentRanges[r];
					IList<Vector3> offsets = range.Offsets;
					int target = range.FirstIndex;
					int k = 0;
					while (k < range.Offsets.Count)
					{
						Vector3 vector = offsets[k] * weight;
						// Tangent offsets have three components, so w gets zero added and keeps
						// its sign.
						tangents[target] += new Vector4(vector.x, vector.y, vector.z, 0f);
						k++;
						target++;
					}
				}
			}
			// The target is cleared first, and then only the channels listed below are written
			// from the baked arrays and the source mesh.
			into.Clear();
			into.vertices = vertices;
			into.normals = normals;
			into.tangents = tangents;
			into.uv = mesh.uv;
			into.uv2 = mesh.uv2;
			into.uv3 = mesh.uv3;
			into.uv4 = mesh.uv4;
			into.boneWeights = mesh.boneWeights;
			into.triangles = mesh.triangles;
			into.bindposes = mesh.bindposes;
			into.bounds = mesh.bounds;
			into.subMeshCount = mesh.subMeshCount;
			for (int j = 0; j < mesh.subMeshCount; j++)
			{
				into.SetTriangles(mesh.GetTriangles(j), j);
			}
		}

		/// <summary>
		/// Sums blendShapeCount over Unity meshes; an empty array gives 0.
		/// </summary>
		public static int TotalBlendShapeCount(Mesh[] meshes)
		{
			int total = 0;
			for (int i = 0; i < meshes.Length; i++)
			{
				total += meshes[i].blendShapeCount;
			}
			return total;
		}

		/// <summary>
		/// Throws on the first dependent mesh whose vertex count or triangle index count differs
		/// from the reference. Only the counts are compared, not the contents.
		/// </summary>
		private static void CheckMeshConsistency(Mesh referenceMesh, Mesh[] dependentMeshes)
		{
			for (int i = 0; i < dependentMeshes.Length; i++)
			{
				if (referenceMesh.vertexCount != dependentMeshes[i].vertexCount)
				{
					throw new Exception(string.Format("Feature morph mesh {0} has non-compatible vertex count", dependentMeshes[i].name));
				}
				if (referenceMesh.triangles.Length != dependentMeshes[i].triangles.Length)
				{
					throw new Exception(string.Format("Feature morph mesh {0} has non-compatible triangle count", dependentMeshes[i].name));
				}
			}
		}
	}
}
