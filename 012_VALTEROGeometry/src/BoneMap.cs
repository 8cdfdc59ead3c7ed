using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Geometry
{
	public static class BoneMap
	{
		/// <summary>
		/// The bones a skinned mesh's bone weights refer to, kept by name in bone index order, so
		/// the mesh can be bound to any rig that has bones of those names.
		/// </summary>
		[Serializable]
		public class BoneMapData
		{
			/// <summary>
			/// The name of bone i of the renderer the map was computed from.
			/// </summary>
			public string[] BoneNames = new string[0];

			public void Compute(SkinnedMeshRenderer renderer)
			{
				var bones = renderer.bones;
				BoneNames = new string[bones.Length];
				for (int i = 0; i < bones.Length; i++)
				{
					// A missing bone stays missing when gathered.
					BoneNames[i] = bones[i] == null ? null : bones[i].name;
				}
			}

			/// <summary>
			/// The transforms of the rig below rootBone (itself included) named like the mapped
			/// bones, in bone index order; null where the rig has no bone of that name. Of two bones
			/// with one name the one nearer the root wins.
			/// </summary>
			public Transform[] GatherBones(Transform rootBone)
			{
				var bonesByName = new Dictionary<string, Transform>();
				var pending = new Queue<Transform>();
				pending.Enqueue(rootBone);
				while (pending.Count > 0)
				{
					var bone = pending.Dequeue();
					if (!bonesByName.ContainsKey(bone.name))
						bonesByName.Add(bone.name, bone);
					for (int i = 0; i < bone.childCount; i++)
						pending.Enqueue(bone.GetChild(i));
				}

				var gathered = new Transform[BoneNames.Length];
				for (int i = 0; i < BoneNames.Length; i++)
				{
					if (BoneNames[i] != null)
						bonesByName.TryGetValue(BoneNames[i], out gathered[i]);
				}
				return gathered;
			}
		}
	}
}
