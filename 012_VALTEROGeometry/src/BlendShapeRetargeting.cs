using UnityEngine;

namespace VALTERO.Geometry
{
	/// <summary>
	/// Gives a mesh with other vertices (e.g. hair or a beard) the blend shapes of a source mesh
	/// (e.g. the head's expressions): each target vertex moves like the source vertices nearest to
	/// it, blended by inverse distance. Both meshes are read in the same space.
	/// </summary>
	public class BlendShapeRetargeting
	{
		private IMesh source;
		private int neighbourCount;

		/// <param name="neighbourCount">How many of the nearest source vertices each target vertex follows.</param>
		public BlendShapeRetargeting(IMesh source, int neighbourCount)
		{
			this.source = source;
			this.neighbourCount = neighbourCount;
		}

		/// <summary>
		/// Removes the target's blend shapes and adds one retargeted frame for every frame of every
		/// source shape, with its name and weight.
		/// </summary>
		public void ReplaceBlendShapes(IMesh target)
		{
			Vector3[] sourceVertices = source.vertices;
			Vector3[] targetVertices = target.vertices;
			int count = Mathf.Min(neighbourCount, sourceVertices.Length);

			int[][] neighbours = new int[targetVertices.Length][];
			float[][] weights = new float[targetVertices.Length][];
			for (int v = 0; v < targetVertices.Length; v++)
			{
				FindNearest(sourceVertices, targetVertices[v], count, out neighbours[v], out weights[v]);
			}

			target.ClearBlendShapes();
			Vector3[] sourceDeltaVertices = new Vector3[sourceVertices.Length];
			Vector3[] sourceDeltaNormals = new Vector3[sourceVertices.Length];
			Vector3[] sourceDeltaTangents = new Vector3[sourceVertices.Length];
			for (int shape = 0; shape < source.blendShapeCount; shape++)
			{
				string name = source.GetBlendShapeName(shape);
				for (int frame = 0; frame < source.GetBlendShapeFrameCount(shape); frame++)
				{
					source.GetBlendShapeFrameVertices(shape, frame, sourceDeltaVertices, sourceDeltaNormals, sourceDeltaTangents);
					Vector3[] deltaVertices = new Vector3[targetVertices.Length];
					Vector3[] deltaNormals = new Vector3[targetVertices.Length];
					Vector3[] deltaTangents = new Vector3[targetVertices.Length];
					for (int v = 0; v < targetVertices.Length; v++)
					{
						for (int n = 0; n < neighbours[v].Length; n++)
						{
							int s = neighbours[v][n];
							float w = weights[v][n];
							deltaVertices[v] += sourceDeltaVertices[s] * w;
							deltaNormals[v] += sourceDeltaNormals[s] * w;
							deltaTangents[v] += sourceDeltaTangents[s] * w;
						}
					}
					target.AddBlendShapeFrame(name, source.GetBlendShapeFrameWeight(shape, frame), deltaVertices, deltaNormals, deltaTangents);
				}
			}
		}

		/// <summary>
		/// The count source vertices nearest to the point, with weights 1/distance summing to 1; a
		/// source vertex on the point takes the whole weight.
		/// </summary>
		private static void FindNearest(Vector3[] sourceVertices, Vector3 point, int count, out int[] nearest, out float[] weights)
		{
			nearest = new int[count];
			float[] distances = new float[count];
			int found = 0;
			for (int s = 0; s < sourceVertices.Length; s++)
			{
				float d = (sourceVertices[s] - point).sqrMagnitude;
				if (found == count && d >= distances[count - 1])
					continue;
				// Insertion into the list kept sorted by distance.
				int at = found < count ? found++ : count - 1;
				while (at > 0 && distances[at - 1] > d)
				{
					distances[at] = distances[at - 1];
					nearest[at] = nearest[at - 1];
					at--;
				}
				distances[at] = d;
				nearest[at] = s;
			}

			weights = new float[count];
			if (count == 0)
				return;
			if (distances[0] < 1e-12f)
			{
				weights[0] = 1f;
				return;
			}
			float sum = 0f;
			for (int i = 0; i < count; i++)
			{
				weights[i] = 1f / Mathf.Sqrt(distances[i]);
				sum += weights[i];
			}
			for (int i = 0; i < count; i++)
				weights[i] /= sum;
		}
	}
}
