/*
 * Contract for a surface whose per-vertex blend parameters are read and written by vertex index,
 * exposing the transform, vertices and world bounds needed to locate those vertices in world
 * space.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.SlopeBasedBlending {
	public interface ISlopeBlendPaintable {

		Matrix4x4 LocalToWorld { get; }
		Vector3[] Vertices { get; }
		Texture2DArray AlbedoArray { get; }
		Bounds WorldBounds { get; }

		void GetBlendParameters(IEnumerable<int> vertexIndices, ICollection<BlendParameters> outParameters);
		void SetBlendParameters(IEnumerable<int> vertexIndices, IEnumerable<BlendParameters> parameters);

		void StartPainting();
		void FinishPainting();
	}
}
