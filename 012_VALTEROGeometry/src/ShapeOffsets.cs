/*
 * Stores offset ranges per channel in serializable form and serves them directly as an
 * IShapeOffsetProvider. Each list entry is one channel with separate range arrays for vertices,
 * normals and tangents. ChannelCount is the list length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Geometry
{
	[Serializable]
	public class ShapeOffsets : IShapeOffsetProvider
	{
		[Serializable]
		public class ShapeOffsetRange : IShapeOffsetRange
		{
			public int FirstIndex;

			public Vector3[] Offsets;

			/// <summary>
			/// The public fields are what gets serialized; these explicit members present them
			/// through IShapeOffsetRange.
			/// </summary>
			int IShapeOffsetRange.FirstIndex
			{
				get
				{
					return FirstIndex;
				}
			}

			IList<Vector3> IShapeOffsetRange.Offsets
			{
				get
				{
					return Offsets;
				}
			}
		}

		[Serializable]
		public class ShapeOffset
		{
			public ShapeOffsetRange[] Vertices;

			public ShapeOffsetRange[] Normals;

			public ShapeOffsetRange[] Tangents;
		}

		public List<ShapeOffset> shapeOffsets = new List<ShapeOffset>();

		public int ChannelCount
		{
			get
			{
				return shapeOffsets.Count;
			}
		}

		public void GetDelta(int channelIndex, out IList<IShapeOffsetRange> vertices, out IList<IShapeOffsetRange> normals, out IList<IShapeOffsetRange> tangents)
		{
			// An out-of-range channelIndex throws from the list indexer. The stored arrays are
			// handed out without copying, so changing them changes this object.
			vertices = shapeOffsets[channelIndex].Vertices;
			normals = shapeOffsets[channelIndex].Normals;
			tangents = shapeOffsets[channelIndex].Tangents;
		}
	}
}
