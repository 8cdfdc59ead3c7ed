/*
 * Copies geometry, skinning data, colors, submeshes and every blend-shape frame from one IMesh to
 * another. The source and target can be any two IMesh implementations. Blend-shape frames are
 * replayed one by one through AddBlendShapeFrame.
 */
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MeshTransfer
	{
		public static void Transfer<FromMeshType, ToMeshType>(FromMeshType from, ToMeshType to) where FromMeshType : IMesh where ToMeshType : IMesh
		{
			to.Clear();
			to.vertices = from.vertices;
			to.normals = from.normals;
			to.tangents = from.tangents;
			to.uv = from.uv;
			to.uv2 = from.uv2;
			to.uv3 = from.uv3;
			to.uv4 = from.uv4;
			to.triangles = from.triangles;
			to.bindposes = from.bindposes;
			to.boneWeights = from.boneWeights;
			to.colors32 = from.colors32;
			to.bounds = from.bounds;
			to.subMeshCount = from.subMeshCount;
			// Each submesh's indices are written after subMeshCount is set, one submesh at a time
			// in index order.
			for (int i = 0; i < from.subMeshCount; i++)
			{
				to.SetTriangles(from.GetTriangles(i), i);
			}
			// The target's Clear is the only reset, so the frames below are added to whatever
			// blend shapes that Clear leaves on the target.
			if (from.blendShapeCount <= 0)
			{
				return;
			}
			// These three buffers are reused for every frame, and each GetBlendShapeFrameVertices
			// call overwrites them. A SoftwareMesh target clones them in AddBlendShapeFrame, so
			// earlier frames keep their own data.
			Vector3[] deltaVertices = new Vector3[from.vertexCount];
			Vector3[] deltaNormals = new Vector3[from.vertexCount];
			Vector3[] deltaTangents = new Vector3[from.vertexCount];
			for (int j = 0; j < from.blendShapeCount; j++)
			{
				int blendShapeFrameCount = from.GetBlendShapeFrameCount(j);
				string blendShapeName = from.GetBlendShapeName(j);
				for (int k = 0; k < blendShapeFrameCount; k++)
				{
					float blendShapeFrameWeight = from.GetBlendShapeFrameWeight(j, k);
					from.GetBlendShapeFrameVertices(j, k, deltaVertices, deltaNormals, deltaTangents);
					to.AddBlendShapeFrame(blendShapeName, blendShapeFrameWeight, deltaVertices, deltaNormals, deltaTangents);
				}
			}
		}
	}
}
