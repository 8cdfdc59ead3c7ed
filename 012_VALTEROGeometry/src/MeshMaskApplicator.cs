namespace VALTERO.Geometry
{
	/// <summary>
	/// Hides the masked part of a mesh, e.g. the body under a garment, by dropping its triangles.
	/// </summary>
	public class MeshMaskApplicator
	{
		private IMeshMaskSampler mask;

		public MeshMaskApplicator(IMeshMaskSampler mask)
		{
			this.mask = mask;
		}

		/// <summary>
		/// Removes, in every submesh, the triangles whose three vertices are all masked; a triangle
		/// on the mask's border stays, so no gap opens at a garment's edge. Vertices are kept, so
		/// skinning and blend shapes still line up.
		/// </summary>
		public void Apply(IMesh mesh)
		{
			int subMeshCount = mesh.subMeshCount;
			for (int submesh = 0; submesh < subMeshCount; submesh++)
			{
				int[] triangles = mesh.GetTriangles(submesh);
				int[] kept = new int[triangles.Length];
				int keptCount = 0;
				for (int i = 0; i + 2 < triangles.Length; i += 3)
				{
					if (mask.IsMasked(triangles[i]) && mask.IsMasked(triangles[i + 1]) && mask.IsMasked(triangles[i + 2]))
						continue;
					kept[keptCount++] = triangles[i];
					kept[keptCount++] = triangles[i + 1];
					kept[keptCount++] = triangles[i + 2];
				}
				System.Array.Resize(ref kept, keptCount);
				mesh.SetTriangles(kept, submesh);
			}
		}
	}
}
