/*
 * Holds an inspector-serialized scene path, which counts as valid when it is non-empty.
 */
using System;
using UnityEngine;

namespace VALTERO.Tools
{
	[Serializable]
	public struct LightweightSerializableSceneReference
	{
		[SerializeField]
		private string scenePath;

		public string ScenePath { get { return scenePath; } }
		public bool IsValid { get { return !string.IsNullOrEmpty(scenePath); } }
	}
}
