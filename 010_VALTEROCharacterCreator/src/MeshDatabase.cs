using UnityEngine;
using VALTERO.Geometry;

namespace VALTERO.CharacterCreator
{
	/// <summary>
	/// Named meshes stored as sub-assets of one database file; the character creator's mesh
	/// resolver finds morph meshes here by their identifier. The twin of SoftwareMeshDatabase for
	/// engine meshes, each handed out wrapped as an IMesh.
	/// </summary>
	[CreateAssetMenu(menuName="VALTERO/CharacterCreator/MeshDatabase"), PreferBinarySerialization]
	public class MeshDatabase : SelfContainedAssetCollection<Mesh>, IMeshDatabase
	{
		/// <summary>
		/// A missing name returns null.
		/// </summary>
		IMesh IMeshDatabase.Find(string name)
		{
			Mesh mesh = Find(name);
			return mesh != null ? new Unity3dMesh(mesh) : null;
		}

		/// <summary>
		/// Names that are not found are skipped, as in SelfContainedAssetCollection.FindAll.
		/// </summary>
		IMesh[] IMeshDatabase.FindAll(string[] names)
		{
			return System.Array.ConvertAll(FindAll(names), mesh => (IMesh)new Unity3dMesh(mesh));
		}
	}
}
