/*
 * A reusable sample pattern. Each sample's Position is an offset within one grid cell;
 * FoliageRenderer makes each cell an element's radius divided by SampleSize wide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.MassPlacement
{
    [CreateAssetMenu(menuName = "VALTERO/MassPlacement/Placement Distribution")]
    public class PlacementDistribution : ScriptableObject
    {
        [System.Serializable]
        public struct Sample
        {
            public Vector2 Position;
            public float Probability;
        }

        public float SampleSize;

        public List<Sample> Samples = new List<Sample>();
    }
}
