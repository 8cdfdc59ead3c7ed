using System;
using System.IO;
using UnityEngine;

namespace VALTERO.Tools
{
	/// <summary>
	/// A scene kept by its path; the name is the path's file name without extension.
	/// </summary>
	[Serializable]
	public class SerializableSceneReference
	{
		[SerializeField]
		private string scenePath;

		public string ScenePath { get { return scenePath; } }
		public string SceneName { get { return Path.GetFileNameWithoutExtension(scenePath); } }
	}
}
