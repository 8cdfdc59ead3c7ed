/*
 * Reads and replaces the mesh and albedo texture array held by the components on this object.
 */
using UnityEngine;

namespace VALTERO.SlopeBasedBlending {

	public class SlopeBasedBlendingPaintableMesh : MonoBehaviour {
		
		public virtual Mesh PaintedMesh {
			get {
				var mf = GetComponent<MeshFilter>();
				return mf != null ? mf.sharedMesh : null;
			}
			// Writes to both filter and collider so drawing and collision share one geometry; a
			// missing component is skipped.
			set {
				var mf = GetComponent<MeshFilter>();
				if (mf != null)
				{
					mf.sharedMesh = value;
				}
				var mc = GetComponent<MeshCollider>();
				if (mc != null)
				{
					mc.sharedMesh = value;
				}
			}
		}

		public virtual Texture2DArray AlbedoArray {
			get {
				return GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex") as Texture2DArray;
			}
		}
	}
}
