/*
 * An asset listing foliage kinds, with the mesh, materials, slope band, scale range, allowed
 * layers and shadow mode for each, plus a default sample pattern; FoliageRenderer reads them by
 * list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace VALTERO.MassPlacement
{
    [CreateAssetMenu(menuName = "VALTERO/MassPlacement/Foliage Database")]
    public class FoliageDatabase : ScriptableObject
    {
        [System.Serializable]
        public struct Element
        {
            public string Name;
            public Mesh SharedMesh;
            public Material[] SharedMaterials;
            /// <summary>
            /// DoDistribute groups elements whose Radius values are exactly equal, and all elements
            /// in a group draw from one shared set of sample points.
            /// </summary>
            public float Radius;
            public float GroundAlignmentStrength;
            public float MinSlope;
            public float MaxSlope;
            public float MinScale;
            public float MaxScale;
            public int[] GrowsOnLayers;
            public ShadowCastingMode ShadowCasting;
        }

        public PlacementDistribution DefaultPlacementDistribution;
        public List<Element> Elements = new List<Element>();
    }
}
