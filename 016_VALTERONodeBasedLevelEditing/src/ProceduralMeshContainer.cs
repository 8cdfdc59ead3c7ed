/*
 * Keeps references to procedurally generated meshes in a per-scene component, so that each scene
 * lists the meshes that belong to it. Every container is in the static ExistingContainers list
 * from Awake until OnDestroy. ProceduralMeshContainerUtility searches that list by scene path and
 * creates a hidden container when none matches.
 */
using UnityEngine;
using System.Collections.Generic;
using VALTERO.Logging;
using UnityEngine.SceneManagement;

namespace VALTERO.NodeBasedLevelEditing
{
[ExecuteInEditMode]
public class ProceduralMeshContainer : MonoBehaviour
{
	[System.Serializable]
	public struct ReferencedMesh
	{
		public bool IsGPUOnly;
		public Mesh Mesh;
	}
	[SerializeField]
	List<ReferencedMesh> meshes = new List<ReferencedMesh>();
	//only when containers are in the same scene as the mesh-producing-object

	public static List<ProceduralMeshContainer> ExistingContainers = new List<ProceduralMeshContainer>();

	void OnValidate()
	{
		//nullref meshes shouldn't happen. but if the might, we should delete them
		meshes.RemoveAll(x => x.Mesh == null);
	}

	void Awake()
	{
		ExistingContainers.Add(this);

		for(int i = 0; i < meshes.Count; i++)
		{
			// For readable meshes marked GPU-only, UploadMeshData(true) sends the data to the GPU
			// and marks the mesh no longer readable, dropping its CPU-side copy.
			if (meshes[i].Mesh.isReadable)
			{
				if (meshes[i].IsGPUOnly)
				{
					Log.W("Mesh {0} is marked as readable and potentially using up RAM, uploading it", meshes[i].Mesh.name);
					meshes[i].Mesh.UploadMeshData(true);
				}
			}
		}
	}

	void OnDestroy()
	{
		ExistingContainers.Remove(this);
	}

	public bool Contains(Mesh m)
	{
		return meshes.Exists(x => x.Mesh == m);
	}

	public void Add(Mesh m, bool isGPUOnly)
	{
		if (m == null)
			return;

		// Adding a mesh that is already listed only updates its GPU-only flag, so Add never lists
		// it twice; null is ignored.
		var idx = meshes.FindIndex(x => x.Mesh == m);
		if (idx == -1)
		{
			meshes.Add(new ReferencedMesh
			{
				Mesh = m,
				IsGPUOnly = isGPUOnly
			});
		}
		else
		{
			var curX = meshes[idx];
			curX.IsGPUOnly = isGPUOnly;
			meshes[idx] = curX;
		}

	}

	public List<ReferencedMesh> Meshes
	{
		get
		{
			return meshes;
		}
	}
}

public static class ProceduralMeshContainerUtility
{
	public static ProceduralMeshContainer GetContainerForScene(Scene scene)
	{
		foreach(var x in ProceduralMeshContainer.ExistingContainers)
		{
			if (x.gameObject.scene.path == scene.path)
			{
				return x;
			}
		}

		var go = new GameObject("ProceduralMeshContainerForThisScene", typeof(ProceduralMeshContainer));
		SceneManager.MoveGameObjectToScene(go, scene);
		// The new container is hidden from the hierarchy and inspector and is not saved by the
		// editor with the scene.
		go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor;

		return go.GetComponent<ProceduralMeshContainer>();
	}

	public static ProceduralMeshContainer GetContainerRelatedToGameObject(GameObject go)
	{
		return GetContainerForScene(go.scene);
	}
}
}
