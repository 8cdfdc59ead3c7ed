/*
 * Static helpers for Unity hierarchies: they build readable or index-based paths for objects,
 * apply a layer or hide flags to a whole subtree, and search for children and components. They
 * also filter objects by layer mask, compute combined bounds and list structural differences
 * between two hierarchies. Most methods either walk Transform parents upward or recurse through
 * children.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace VALTERO.Tools
{
    public static class GameObjectHelper
    {
		public static string GetHierarchyPath(this UnityEngine.Object self)
		{
			return GetGameObjectPath(self);
		}

        /// <summary>
        /// Builds the path from the object up to its root and prefixes the scene name when the
        /// scene is valid, for example "Main:/Root/Arm:BoxCollider" for a component. Objects that
        /// are neither GameObjects nor Components, such as assets, get name#instanceID instead.
        /// </summary>
        public static string GetGameObjectPath(UnityEngine.Object obj)
        {
            // Unity's overloaded equality makes destroyed objects yield "(null)" here as well.
            if (obj == null)
                return "(null)";

            string path = string.Empty;
            GameObject gameObject = null;

            if (obj is GameObject || obj is Component)
            {
                if (obj is GameObject)
                {
                    gameObject = obj as GameObject;
                    path = "/" + gameObject.name;
                } 
                else 
                {
                    gameObject = (obj as Component).gameObject;
                    path = "/" + gameObject.name + ":" + (obj as Component).GetType().Name;
                }

                while (gameObject.transform.parent != null)
                {
                    gameObject = gameObject.transform.parent.gameObject;
                    path = "/" + gameObject.name + path;
                }
                if(gameObject.scene.IsValid())  
                {
                    path = gameObject.scene.name + ":" + path;
                }
            }
            else 
            {
                path = obj.name + "#" + obj.GetInstanceID();
            }
            return path;
        }

        /// <summary>
        /// Encodes each level as the object's sibling index under its parent, placed after the root
        /// name. A child at index 2 of the child at index 0 under root "World" gives "World-0-2".
        /// </summary>
        public static string GetGameObjectChildIndexPath(GameObject go)
        {
            string path = string.Empty;
            while (go.transform.parent != null)
            {
                int i = 0;
                for (i = 0; i < go.transform.parent.childCount; ++i)
                {
                    if (go.transform.parent.GetChild(i) == go.transform)
                        break;
                }
                go = go.transform.parent.gameObject;
                path = "-" + i + path;
            }
            path = go.name + path;
            return path;
        }

        /// <summary>
        /// Walks the subtree depth-first. A null or destroyed object is skipped through Unity's
        /// bool conversion, which also ends the recursion at that point.
        /// </summary>
        public static void AssignLayerRecursively(GameObject obj, int layer)
        {
            if (obj)
            {
                obj.gameObject.layer = layer;

                GameObject child;

                for (int i = 0; i < obj.transform.childCount; ++i)
                {
                    child = obj.transform.GetChild(i).gameObject;

                    AssignLayerRecursively(child, layer);
                }
            }
        }

        public static void AssignHideFlagsRecursively(GameObject obj, HideFlags flags)
        {
            if (obj)
            {
                obj.gameObject.hideFlags = flags;

                GameObject child;

                for (int i = 0; i < obj.transform.childCount; ++i)
                {
                    child = obj.transform.GetChild(i).gameObject;

                    AssignHideFlagsRecursively(child, flags);
                }
            }
        }

		/// <summary>
		/// The search includes the parent itself and inactive descendants. The first name match in
		/// GetComponentsInChildren order wins, and the result is null when nothing matches or when
		/// parent is null.
		/// </summary>
		public static Transform FindChildDeepInHierarchy(Transform parent, string name)
		{
			return parent == null ? null : (parent.GetComponentsInChildren<Transform>(true).Where(
				delegate(Transform x) {
					return x.name == name;
				}
			).FirstOrDefault());
		}

		public static T[] GetComponentsOnlyInChildren<T>(Component co) where T : Component
		{
			return GetComponentsOnlyInChildren<T>(co.gameObject);
		}

		/// <summary>
		/// Starting from each direct child leaves out the components on the GameObject itself.
		/// GetComponentsInChildren without arguments skips inactive objects.
		/// </summary>
		public static T[] GetComponentsOnlyInChildren<T>(GameObject go) where T : Component
		{
			List<T> components = new List<T>();

			foreach (Transform t in go.transform)
			{
				components.AddRange(t.GetComponentsInChildren<T>());
			}

			return components.ToArray();
		}

		/// <summary>
		/// Lazily yields the direct children only, not deeper descendants.
		/// </summary>
		public static IEnumerable<Transform> ChildsOf(Transform t)
		{
			foreach (Transform c in t)
				yield return c;
		}

		public static GameObject[] GetImmediateChildren(GameObject go)
		{
			GameObject[] g = new GameObject[go.transform.childCount];

			for (var i = 0; i < go.transform.childCount; ++i)
			{
				g[i] = go.transform.GetChild(i).gameObject;
			}

			return g;
		}
			
		public static GameObject SafeGameObjectParent(Component component)
		{
			return component == null ? null : component.gameObject;
		}

		public static GameObject[] FindAllGameObjectsInLayer(LayerMask layers)
		{
			GameObject[] go = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
			// An object passes when its layer's bit is set in the mask; for example, layer 8 tests
			// the bit with value 256.
			return (Array.FindAll<GameObject>(go, x => (((1 << x.layer) & layers.value) != 0)));
		}

		/// <summary>
		/// Walks parents upward from go, so the result is true when go is the root itself or any
		/// descendant of it.
		/// </summary>
		public static bool IsGameObjectPartOfHierarchy(Transform go, Transform hierarchyRoot)
		{
			for (Transform t = go; t != null; t = t.parent)
			{
				if (t == hierarchyRoot)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the first source that exists, including inactive objects: collider bounds,
		/// otherwise MeshRenderer bounds, otherwise a 1-unit box around every transform position.
		/// Starting from the first element's bounds avoids growing from the origin, which a default
		/// Bounds would include.
		/// </summary>
		public static Bounds ComputeBounds(GameObject rootObject)
		{
			// try if we can find any colliders
			var colliders = rootObject.GetComponentsInChildren<Collider>(true);
			if (colliders.Length > 0)
			{
				Bounds result = colliders[0].bounds;
				foreach (Collider col in colliders)
				{
					result.Encapsulate(col.bounds);
				}
				return result;
			}

			// try if we can find any mesh renderers
			var renderers = rootObject.GetComponentsInChildren<MeshRenderer>(true);
			if (renderers.Length > 0)
			{
				Bounds result = renderers[0].bounds;
				foreach (var renderer in renderers)
				{
					result.Encapsulate(renderer.bounds);
				}
				return result;
			}

			// no bounds at all... just a dummy bound
			var transforms = rootObject.GetComponentsInChildren<Transform>(true);
			if (transforms.Length > 0)
			{
				Bounds result = new Bounds(transforms[0].transform.position, Vector3.one);
				foreach (var t in transforms)
				{
					result.Encapsulate(new Bounds(t.transform.position, Vector3.one));
				}
				return result;
			}
				
			return new Bounds(rootObject.transform.position, Vector3.one);
		}

		/// <summary>
		/// Compares children by sibling index and records the paths of missing or renamed nodes in
		/// differences. An inserted child shifts every later pair, so later siblings can be
		/// reported as conflicts.
		/// </summary>
		public static void CompareHierarchies(Transform left, Transform right, List<string> differences)
		{
			if (left == null && right != null)
			{
				differences.Add(string.Format("{0} is missing in left", GetGameObjectPath(right.gameObject)));
			}
			else if (left != null && right == null)
			{
				differences.Add(string.Format("{0} is missing in right", GetGameObjectPath(left.gameObject)));
			}
			else
			{
				if (left.name != right.name)
					differences.Add(string.Format("{0} conflicts {1}", GetGameObjectPath(left.gameObject), GetGameObjectPath(right.gameObject)));
				for (int i = 0; i < Mathf.Max(left.childCount, right.childCount); ++i)
				{
					Transform lefChild = (i < left.childCount) ? left.GetChild(i) : null;
					Transform rightChild = (i < right.childCount) ? right.GetChild(i) : null;
					CompareHierarchies(lefChild, rightChild, differences);
				}
			}
		}
    }
}
