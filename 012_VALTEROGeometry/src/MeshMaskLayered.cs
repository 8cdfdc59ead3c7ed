namespace VALTERO.Geometry
{
	/// <summary>
	/// Several masks on one mesh as one: a vertex is masked when any layer masks it.
	/// </summary>
	public class MeshMaskLayered : IMeshMaskSampler
	{
		private IMeshMaskSampler[] layers;

		public MeshMaskLayered(IMeshMaskSampler[] layers)
		{
			this.layers = layers;
		}

		public bool IsMasked(int vertexIndex)
		{
			for (int i = 0; i < layers.Length; i++)
			{
				if (layers[i].IsMasked(vertexIndex))
					return true;
			}
			return false;
		}
	}
}
