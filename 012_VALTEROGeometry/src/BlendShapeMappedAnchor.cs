using System;
using UnityEngine;

namespace VALTERO.Geometry
{
	/// <summary>
	/// A point on a morphable mesh (e.g. where an eye sits in the head) that moves with the mesh's
	/// morph channels: for each channel, how far the point moves at full weight.
	/// </summary>
	[Serializable]
	public class BlendShapeMappedAnchor
	{
		public Vector3[] ChannelDeltas = new Vector3[0];

		/// <summary>
		/// How far the point has moved under the weights, baked like MorphMeshBaker bakes the mesh:
		/// the deltas of the channels with positive weight, each scaled by its weight.
		/// </summary>
		public Vector3 ComputeAnchorDelta(IWeightProvider weights)
		{
			Vector3 delta = Vector3.zero;
			for (int i = 0; i < weights.ChannelCount; i++)
			{
				float weight = weights.GetWeight(i);
				// As in MorphMeshBaker, zero and negative weights leave the mesh unchanged.
				if (weight <= 0f)
					continue;
				delta += ChannelDeltas[i] * weight;
			}
			return delta;
		}
	}
}
