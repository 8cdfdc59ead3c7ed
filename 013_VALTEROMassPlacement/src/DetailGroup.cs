/*
 * A ScriptableObject asset that holds a serializable list of prefab placements, each with its own
 * position, rotation and scale, created from the VALTERO asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.MassPlacement
{
    [CreateAssetMenu(menuName = "VALTERO/MassPlacement/Detail Group")]
    public class DetailGroup : ScriptableObject
    {
        [System.Serializable]
        public struct Element
        {
            public GameObject Prefab;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }

        public List<Element> Elements = new List<Element>();
    }
}
