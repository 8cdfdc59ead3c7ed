using System;
using UnityEngine;

namespace VALTERO.Geometry
{
	/// <summary>
	/// Puts the blend shapes of a mesh onto another mesh with the same vertices, e.g. the
	/// expression shapes onto a head baked from that mesh.
	/// </summary>
	public class BlendShapeTransfer
	{
		private IMesh source;

		public BlendShapeTransfer(IMesh source)
		{
			this.source = source;
		}

		/// <summary>
		/// Removes the target's blend shapes and adds every frame of every shape of the source, in
		/// order, with its name and weight.
		/// </summary>
		public void ReplaceBlendShapes(IMesh target)
		{
			int vertexCount = source.vertexCount;
			if (target.vertexCount != vertexCount)
				throw new ArgumentException(string.Format("The target has {0} vertices, the blend shapes are made for {1}", target.vertexCount, vertexCount), "target");

			target.ClearBlendShapes();
			// One set of buffers serves every frame; the target keeps copies of what it gets.
			Vector3[] deltaVertices = new Vector3[vertexCount];
			Vector3[] deltaNormals = new Vector3[vertexCount];
			Vector3[] deltaTangents = new Vector3[vertexCount];
			for (int shape = 0; shape < source.blendShapeCount; shape++)
			{
				string name = source.GetBlendShapeName(shape);
				for (int frame = 0; frame < source.GetBlendShapeFrameCount(shape); frame++)
				{
					source.GetBlendShapeFrameVertices(shape, frame, deltaVertices, deltaNormals, deltaTangents);
					target.AddBlendShapeFrame(name, source.GetBlendShapeFrameWeight(shape, frame), deltaVertices, deltaNormals, deltaTangents);
				}
			}
		}
	}
}
