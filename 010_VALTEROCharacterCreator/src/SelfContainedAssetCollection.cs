/*
 * Stores Unity assets under string names in two serialized lists where assetNames[i] names
 * assets[i]. Every add or removal changes both lists at the same index, which keeps them aligned.
 * Derived ScriptableObjects persist the collection, preferring binary serialization.
 */
using System;
using System.Collections.Generic;
using VALTERO.Geometry;
using UnityEngine;
using UnityEngine.Assertions;


namespace VALTERO.CharacterCreator
{
    [PreferBinarySerialization]
    public abstract class SelfContainedAssetCollection<T> : ScriptableObject where T : UnityEngine.Object
    {
        #region Data

        [SerializeField]
        private List<T> assets = new List<T>();

        [SerializeField]
        private List<string> assetNames = new List<string>();

        #endregion


        #region Public interface

        /// <summary>
        /// An existing entry with this name is destroyed permanently, assets included, and removed
        /// from both lists. The new pair is appended, so a replaced name moves to the end.
        /// </summary>
        public void AddOrReplaceAsset(string name, T asset)
        {
            var index = assetNames.IndexOf(name);
            if (index >= 0)
            {
                DestroyImmediate(assets[index], true);
                assets.RemoveAt(index);
                assetNames.RemoveAt(index);
            }

            assets.Add(asset);
            assetNames.Add(name);
        }


        public bool Exists(string name)
        {
            return assetNames.Contains(name);
        }


        public T Find(string name)
        {
            var index = assetNames.IndexOf(name);
            if (index >= 0) return assets[index];
            return null;
        }


        /// <summary>
        /// Skips missing names, so the result can be shorter than the input; for example, [a, x, b]
        /// with no x gives [a, b].
        /// </summary>
        public T[] FindAll(string[] names)
        {
            var result = new List<T>();

            foreach (var name in names)
            {
                var asset = Find(name);
                if (asset != null) result.Add(asset);
            }

            return result.ToArray();
        }
        #endregion
    }
}
