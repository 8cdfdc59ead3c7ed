/*
 * Wraps one SoftwareMesh in a ScriptableObject; the getter returns the reference set by the
 * constructor or the setter.
 */
using UnityEngine;

namespace VALTERO.Geometry
{
	public class SoftwareMeshContainer : ScriptableObject
	{
		private SoftwareMesh softwareMesh;

		public SoftwareMesh SoftwareMesh
		{
			get
			{
				return softwareMesh;
			}
			set
			{
				softwareMesh = value;
			}
		}

		public SoftwareMeshContainer()
		{
		}

		public SoftwareMeshContainer(SoftwareMesh softwareMesh)
		{
			this.softwareMesh = softwareMesh;
		}
	}
}
