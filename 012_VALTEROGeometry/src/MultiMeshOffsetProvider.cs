/*
 * Exposes the blend shapes of several meshes as one flat list of channels. Channel numbers run
 * through the first mesh's shapes, then the second's, and so on, and ChannelCount is their total,
 * counted in the constructor. For each channel, GetDelta reads only frame 0 of the matching shape
 * and returns one full-length range starting at index 0 for vertices, normals and tangents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Geometry
{
	public class MultiMeshOffsetProvider : IShapeOffsetProvider
	{
		private class ShapeOffsetRange : IShapeOffsetRange
		{
			public int FirstIndex { get; private set; }

			public IList<Vector3> Offsets { get; private set; }

			public static ShapeOffsetRange Make(int firstIndex, IList<Vector3> offsets)
			{
				return new ShapeOffsetRange
				{
					FirstIndex = firstIndex,
					Offsets = offsets
				};
			}
		}

		private IList<IMesh> meshes;

		/// <summary>
		/// Fixed at construction, so shapes added to the meshes later are not counted.
		/// </summary>
		private int totalBlendShapes;

		public int ChannelCount
		{
			get
			{
				return totalBlendShapes;
			}
		}

		public MultiMeshOffsetProvider(IList<IMesh> meshes)
		{
			this.meshes = meshes;
			for (int i = 0; i < meshes.Count; i++)
			{
				totalBlendShapes += meshes[i].blendShapeCount;
			}
		}

		public void GetDelta(int channelIndex, out IList<IShapeOffsetRange> vertices, out IList<IShapeOffsetRange> normals, out IList<IShapeOffsetRange> tangents)
		{
			int firstChannelOfMesh = 0;
			for (int i = 0; i < meshes.Count; i++)
			{
				IMesh mesh = meshes[i];
				// With meshes holding 3 and 2 shapes, channel 4 fails the test for mesh 0 (4 < 3
				// is false) and passes for mesh 1 (4 < 5), so it reads shape 4 - 3 = 1 of mesh 1.
				if (channelIndex < mesh.blendShapeCount + firstChannelOfMesh)
				{
					// The buffers are sized from the first mesh's vertex count, whichever mesh
					// matched, so all meshes are expected to share that count.
					Vector3[] deltaVertices = new Vector3[meshes[0].vertexCount];
					Vector3[] deltaNormals = new Vector3[meshes[0].vertexCount];
					Vector3[] deltaTangents = new Vector3[meshes[0].vertexCount];
					mesh.GetBlendShapeFrameVertices(channelIndex - firstChannelOfMesh, 0, deltaVertices, deltaNormals, deltaTangents);
					vertices = new ShapeOffsetRange[1] { ShapeOffsetRange.Make(0, deltaVertices) };
					normals = new ShapeOffsetRange[1] { ShapeOffsetRange.Make(0, deltaNormals) };
					tangents = new ShapeOffsetRange[1] { ShapeOffsetRange.Make(0, deltaTangents) };
					return;
				}
				firstChannelOfMesh += mesh.blendShapeCount;
			}
			// Reached when channelIndex is at or beyond the total shape count.
			throw new IndexOutOfRangeException(string.Format("index {0} is out of range for blend shapes (Total: {1} in {2} meshes)", channelIndex, totalBlendShapes, meshes.Count));
		}
	}
}
