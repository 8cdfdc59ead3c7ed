/*
 * Road whose shape data is edited by hand: named attachments that reference transforms, with
 * optional terrain on each side, plus per-side lists of extrusion points. SideCount is the number
 * of TerrainSides entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALTERO.NodeBasedLevelEditing
{
public class ManualRoad : Road
{
	[System.Serializable]
	public struct RoadAttachment
	{
		public string Name;
		public Transform ReferencePoint;
		public RoadSideTerrain LeftTerrain, RightTerrain;
		public bool LeftTerrainStartingAtAttachment;
		public bool RightTerrainStartingAtAttachment;
	}
	public List<RoadAttachment> RoadAttachments = new List<RoadAttachment>();

	[System.Serializable]
	public struct ExtrusionPoint
	{
		public Vector3 ExtrusionVertex;
		public Vector3 ExtrusionOppositeDirectionVertex;

		/// <summary>
		/// Horizontal vector from the opposite vertex to the extrusion vertex; y is zeroed and the
		/// length is kept, not normalised.
		/// </summary>
		public Vector3 Direction
		{ 
			get
			{
				var v = ExtrusionVertex - ExtrusionOppositeDirectionVertex;
				v.y = 0;
				return v;
			}
		}
	}

	[System.Serializable]
	public class TerrainSide
	{
		public List<ExtrusionPoint> ExtrusionPoints = new List<ExtrusionPoint>();
	}

	public List<TerrainSide> TerrainSides = new List<TerrainSide>();
	public override int SideCount { get { return TerrainSides.Count; } }
}
}
