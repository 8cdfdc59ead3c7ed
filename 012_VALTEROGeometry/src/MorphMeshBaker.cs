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

		/// <summary>
		/// Adds each channel's offsets, scaled by a positive weight, onto copies of the source
		/// vertices, normals and tangents, then writes the result into the target. The source mesh
		/// stays unchanged only as long as its getters return copies.
		/// </summary>
		public void Bake(IMesh into, IShapeOffsetProvider shapeOffsets, IWeightProvider weights)
		{
			IMesh mesh = expressionMorphTargetsSourceMesh;
			if (into == null)
			{
				throw new ArgumentNullException("into");
			}
			Vector3[] vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;
			Vector4[] tangents = mesh.tangents;
			IList<IShapeOffsetRange> vertices2;
			IList<IShapeOffsetRange> normals2;
			IList<IShapeOffsetRange> tangents2;
			for (int i = 0; i < weights.ChannelCount; i++)
			{
				float weight = weights.GetWeight(i);
				// Zero and negative weights are skipped, so nothing here ever subtracts a shape.
				if (weight <= 0f)
				{
					continue;
				}
				shapeOffsets.GetDelta(i, out vertices2, out normals2, out tangents2);
				for (int num = 0; num < vertices2.Count; num++)
				{
					IShapeOffsetRange shapeOffsetRange = vertices2[num];
					IList<Vector3> offsets = shapeOffsetRange.Offsets;
					int num2 = shapeOffsetRange.FirstIndex;
					int num3 = 0;
					while (num3 < shapeOffsetRange.Offsets.Count)
					{
						vertices[num2] += offsets[num3] * weight;
						num3++;
						num2++;
					}
				}
				for (int num4 = 0; num4 < normals2.Count; num4++)
				{
					IShapeOffsetRange shapeOffsetRange2 = normals2[num4];
					IList<Vector3> offsets2 = shapeOffsetRange2.Offsets;
					int num5 = shapeOffsetRange2.FirstIndex;
					int num6 = 0;
					while (num6 < shapeOffsetRange2.Offsets.Count)
					{
						normals[num5] += offsets2[num6] * weight;
						num6++;
						num5++;
					}
				}
				for (int num7 = 0; num7 < tangents2.Count; num7++)
				{
					IShapeOffsetRange shapeOffsetRange3 = tangents2[num7];
					IList<Vector3> offsets3 = shapeOffsetRange3.Offsets;
					int num8 = shapeOffsetRange3.FirstIndex;
					int num9 = 0;
					while (num9 < shapeOffsetRange3.Offsets.Count)
					{
						Vector3 vector = offsets3[num9] * weight;
						// Tangent w holds handedness, so only xyz are offset and w is kept.
						tangents[num8] += new Vector4(vector.x, vector.y, vector.z, 0f);
						num9++;
						num8++;
					}
				}
			}
			// The target gets no blend shapes or colors from this step, because the offsets are
			// already baked into the geometry.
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

		public static int TotalBlendShapeCount(Mesh[] meshes)
		{
			int num = 0;
			for (int i = 0; i < meshes.Length; i++)
			{
				num += meshes[i].blendShapeCount;
			}
			return num;
		}

		/// <summary>
		/// Throws on the first mesh whose vertex or triangle index count differs from the reference
		/// mesh.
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
