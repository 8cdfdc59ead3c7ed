/*
 * Stores SoftwareMesh instances under string names in a serialized list and implements
 * IMeshDatabase lookups over it. Lookups compare names with == against each entry in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Geometry
{
	[PreferBinarySerialization]
	[CreateAssetMenu(menuName = "VALTERO/Geometry/SoftwareMeshDatabase")]
	public class SoftwareMeshDatabase : ScriptableObject, IMeshDatabase
	{
		[Serializable]
		private class SerializedMesh
		{
			public string Name;

			public SoftwareMesh Mesh;
		}

		[SerializeField]
		private List<SerializedMesh> meshes = new List<SerializedMesh>();

		public void AddOrReplaceMeshAsset(string name, IMesh mesh)
		{
			// Replacing removes the old entry and appends the new one, so list order changes. A
			// non-null mesh that is not a SoftwareMesh throws InvalidCastException at the cast
			// below.
			SerializedMesh serializedMesh = meshes.Find((SerializedMesh x) => x.Name == name);
			if (serializedMesh != null)
			{
				meshes.Remove(serializedMesh);
			}
			SoftwareMesh softwareMesh = (SoftwareMesh)mesh;
			meshes.Add(new SerializedMesh
			{
				Name = name,
				Mesh = softwareMesh
			});
		}

		public bool Exists(string name)
		{
			return meshes.Find((SerializedMesh x) => x.Name == name) != null;
		}

		/// <summary>
		/// Returns the stored object itself, not a copy, and null when no name matches.
		/// </summary>
		public IMesh Find(string name)
		{
			SerializedMesh serializedMesh = meshes.Find((SerializedMesh x) => x.Name == name);
			return serializedMesh != null ? serializedMesh.Mesh : null;
		}

		/// <summary>
		/// Names with no match are skipped, so the result can be shorter than names and positions
		/// need not line up.
		/// </summary>
		public IMesh[] FindAll(string[] names)
		{
			List<IMesh> list = new List<IMesh>();
			foreach (string name in names)
			{
				IMesh mesh = Find(name);
				if (mesh != null)
				{
					list.Add(mesh);
				}
			}
			return list.ToArray();
		}
	}
}
